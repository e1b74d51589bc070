// Stand-in for the DDay.iCal library (not served by any package registry): the serializer that
// TeamController.iCal calls, writing the calendar as RFC 5545 text.
using System;
using System.Linq;
using System.Text;

namespace DDay.iCal.Serialization
{
    public class SerializationContext
    {
    }

    public interface IStringSerializer
    {
        string SerializeToString(object obj);
    }
}

namespace DDay.iCal.Serialization.iCalendar
{
    public class SerializerFactory
    {
        public IStringSerializer Build(Type objectType, SerializationContext ctx)
        {
            // In this stub only the iCalendar type gets a serializer, any other type gives null,
            // and the context is ignored. DDay.iCal's factory also builds serializers for its
            // other component and property types.
            return objectType == typeof(DDay.iCal.iCalendar) ? new iCalendarSerializer() : null;
        }
    }

    public class iCalendarSerializer : IStringSerializer
    {
        private StringBuilder text;

        public string SerializeToString(object obj)
        {
            var cal = (DDay.iCal.iCalendar)obj;
            text = new StringBuilder();
            line("BEGIN:VCALENDAR");
            line("VERSION:2.0");
            line("PRODID:" + escape(cal.ProductID));
            foreach (var p in cal.Properties) line(p.Key + ":" + escape(p.Value));
            if (cal.TimeZone != null) timeZone(cal.TimeZone);

            string stamp = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'");
            foreach (var e in cal.Events)
            {
                line("BEGIN:VEVENT");
                line("UID:" + escape(e.UID));
                line("DTSTAMP:" + stamp);
                line("DTSTART" + time(cal, e.Start));
                if (e.End != null) line("DTEND" + time(cal, e.End));
                if (e.Summary != null) line("SUMMARY:" + escape(e.Summary));
                if (e.Location != null) line("LOCATION:" + escape(e.Location));
                line("END:VEVENT");
            }
            line("END:VCALENDAR");
            return text.ToString();
        }

        private static string time(DDay.iCal.iCalendar cal, iCalDateTime t)
        {
            return (cal.TimeZone != null ? ";TZID=" + cal.TimeZone.Id : "") + ":" + t.Value.ToString("yyyyMMdd'T'HHmmss");
        }

        /// <summary>A VTIMEZONE with the zone's standard offset and, where it has one, its current daylight saving rule.</summary>
        private void timeZone(TimeZoneInfo zone)
        {
            var rule = zone.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= DateTime.Today && r.DateEnd >= DateTime.Today);
            TimeSpan standard = zone.BaseUtcOffset, daylight = rule == null ? standard : standard + rule.DaylightDelta;

            line("BEGIN:VTIMEZONE");
            line("TZID:" + zone.Id);
            observance("STANDARD", daylight, standard, rule?.DaylightTransitionEnd);
            if (rule != null) observance("DAYLIGHT", standard, daylight, rule.DaylightTransitionStart);
            line("END:VTIMEZONE");
        }

        private void observance(string name, TimeSpan from, TimeSpan to, TimeZoneInfo.TransitionTime? change)
        {
            line("BEGIN:" + name);
            line("DTSTART:1970" + (change.HasValue ? change.Value.Month.ToString("00") + "01" : "0101") + "T" + (change.HasValue ? change.Value.TimeOfDay : DateTime.MinValue).ToString("HHmmss"));
            line("TZOFFSETFROM:" + offset(from));
            line("TZOFFSETTO:" + offset(to));
            if (change.HasValue)
            {
                var c = change.Value;
                line("RRULE:FREQ=YEARLY;BYMONTH=" + c.Month + (c.IsFixedDateRule ? ";BYMONTHDAY=" + c.Day
                    : ";BYDAY=" + (c.Week == 5 ? "-1" : c.Week.ToString()) + c.DayOfWeek.ToString().Substring(0, 2).ToUpper()));
            }
            line("END:" + name);
        }

        private static string offset(TimeSpan o)
        {
            return (o < TimeSpan.Zero ? "-" : "+") + o.Duration().ToString("hhmm");
        }

        private static string escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>Writes a content line, folded at 75 octets, ended by CRLF.</summary>
        private void line(string content)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            int start = 0, limit = 75;
            while (bytes.Length - start > limit)
            {
                int end = start + limit;
                while ((bytes[end] & 0xC0) == 0x80) end--; // not inside a UTF-8 character
                text.Append(Encoding.UTF8.GetString(bytes, start, end - start)).Append("\r\n ");
                start = end;
                limit = 74; // the leading space counts
            }
            text.Append(Encoding.UTF8.GetString(bytes, start, bytes.Length - start)).Append("\r\n");
        }
    }
}
