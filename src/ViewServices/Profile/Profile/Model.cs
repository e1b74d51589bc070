/*
 * Holds one profile's fields and checks them before a create or edit. The controller calls
 * IsValid(false) for a new profile, which has no id yet, and IsValid(true) for an edit, which must
 * carry a positive id.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;
using MELSAVEL.Util;


namespace MELSAVEL.Profile
{
    public class Model
    {
        public int ProfileId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime DateCreated { get; set; }
        public bool ResetNeeded { get; set; }

        #region helper methods
        /// <summary>
        /// A null part still yields a string, because string concatenation treats null as empty;
        /// for example "Ann" and null give "Ann ".
        /// </summary>
        public string Name { get { return FirstName + ' ' + LastName; } }
       
        public bool IsValid(bool checkId) 
        { 
            if (checkId && ProfileId <= 0) return false;
            if (string.IsNullOrWhiteSpace(FirstName)) return false;
            if (string.IsNullOrWhiteSpace(LastName)) return false;
            if (!Helpers.ValidEmail(Email)) return false;
            return true;
        }
        #endregion
    }
}
