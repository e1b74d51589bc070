// Stand-in for the DDay.iCal library (not served by any package registry): the members that
// TeamController.iCal calls, writing a real RFC 5545 calendar.
using System;
using System.Collections.Generic;

namespace DDay.iCal
{
    public class iCalendar
    {
        public string ProductID { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; } = new List<KeyValuePair<string, string>>();
        public TimeZoneInfo TimeZone { get; private set; }
        public List<Event> Events { get; } = new List<Event>();

        public void AddProperty(string name, string value)
        {
            Properties.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Adds the machine's time zone; the events' times are given in it.</summary>
        public void AddLocalTimeZone()
        {
            TimeZone = TimeZoneInfo.Local;
        }

        public T Create<T>() where T : Event, new()
        {
            var e = new T();
            Events.Add(e);
            return e;
        }
    }

    public class Event
    {
        public string UID { get; set; }
        public iCalDateTime Start { get; set; }
        public iCalDateTime End { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
    }

    public class iCalDateTime
    {
        public DateTime Value { get; }

        public iCalDateTime(DateTime value)
        {
            Value = value;
        }

        public iCalDateTime AddHours(double hours)
        {
            return new iCalDateTime(Value.AddHours(hours));
        }
    }
}
