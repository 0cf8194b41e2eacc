/*
 * Holds a fixed mapping of field names to other field names, with a reverse lookup that finds the
 * key for a given value.
 */
using System;
using System.Collections.Generic;

namespace Zaldatec.Catalog.HelperClasses.Config
{
    public class NotesFieldConsts
    {
        private Dictionary<string, string> _notesFields;
        public Dictionary<string, string> NotesFields
        {
            get
            {
                // The dictionary is rebuilt on every get, so changes a caller makes to the
                // returned dictionary do not carry over to the next read.
                _notesFields = new Dictionary<string, string>();

                _notesFields.Add("FirstName", "FirstName");
                _notesFields.Add("MiddleInitial", "MiddleName");
                _notesFields.Add("LastName", "LastName");
                _notesFields.Add("Assistant", "Agent");
                _notesFields.Add("JobTitle", "JobTitle");
                _notesFields.Add("AltFullName", "Nickname");
                _notesFields.Add("CompanyName", "Organization");
                _notesFields.Add("Department", "OrganizationalUnit");
                _notesFields.Add("Title", "Title");

                return _notesFields;
            }
        }

        /// <summary>
        /// Scans the pairs in order and returns the first key whose value equals the argument, so
        /// "Agent" gives "Assistant"; an unmatched or null value gives an empty string.
        /// </summary>
        public string GetDictionaryKeyFromValue(Dictionary<string, string> dictionary, string value)
        {
            var result = "";
            foreach(KeyValuePair<string, string> item in dictionary) 
            {
                if(item.Value.Equals(value)) 
                {
                    result = item.Key;
                    break;
                }
                    
            }
            return result;
        }
    }
}
