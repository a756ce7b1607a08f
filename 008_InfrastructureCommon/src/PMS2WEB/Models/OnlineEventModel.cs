/*
 * Describes an event for a venue and product over a date range, with display colours held as
 * strings and one flag for each weekday.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineEventModel
    {
        public int EventId { get; set; }
        public int VenueId { get; set; }
        public int ProductId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string InfoText { get; set; }
        /// <summary>
        /// These colours are plain strings rather than System.Drawing.Color as in
        /// OnlineChannelModel, so no hex conversion is applied to them.
        /// </summary>
        public string BackColor { get; set; }
        public string FrontColor { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// All seven day flags start false, so a new event selects no weekdays until some are set.
        /// </summary>
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        public bool Saved { get; set; }
    }
}
