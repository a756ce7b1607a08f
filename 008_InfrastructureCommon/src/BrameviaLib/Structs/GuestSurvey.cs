/*
 * One guest survey or review row: completion date, reservation, three text results, reply, and
 * positive and negative text.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct GuestSurveyList
    {
        public string Guest { get; set; }
        public DateTime CompletedDate { get; set; }
        public int ReservationID { get; set; }
        public string ReservationIDStr { get; set; }
        public string Result1 { get; set; }
        public string Result2 { get; set; }
        public string Result3 { get; set; }
        public string Link { get; set; }
        public string BDCReviewID { get; set; }
        public string Source { get; set; }
        public string Reply { get; set; }
        public string Positive { get; set; }
        public string Negative { get; set; }
        /// <summary>
        /// The four colour flags are separate bools, so several can be true at once, or none.
        /// </summary>
        public bool Black { get; set; }
        public bool Red { get; set; }
        public bool Orange { get; set; }
        public bool Green { get; set; }
    }
}
