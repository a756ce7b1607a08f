/*
 * One contact search result: contact ID, title, names, an ID string, phone, surveys made, red
 * flag, last visit and visit count.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct SearchFormResultData
    {
        public int ContactID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// A string, separate from the int ContactID.
        /// </summary>
        public string ID { get; set; }
        public string TellNumber { get; set; }
        public int SurveysMade { get; set; }
        public bool RedFlag { get; set; }
        public DateTime LastVisit { get; set; }
        public int Visits { get; set; }
    }
}
