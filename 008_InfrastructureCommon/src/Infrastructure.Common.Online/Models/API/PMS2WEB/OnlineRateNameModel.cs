/*
 * Describes one online rate name with its channel, venue, web GUID and flags for activity,
 * package, internet, month rate and change state.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineRateNameModel
    {
        public int Row_RateNameID { get; set; }

        public int ChannelID { get; set; }

        public bool ConfOnlyRate { get; set; }
        
        public int RateNameID { get; set; }

        public int VenueID { get; set; }

        public System.Guid WebGUID { get; set; }

        public bool IsActive { get; set; }

        public bool IsPackage { get; set; }

        public bool IsInternet { get; set; }

        public bool HasChanged { get; set; }

        public bool IsMonthRate { get; set; }

        public DateTime LastDate { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsPackageInclusive{ get; set; }

        public bool Saved { get; set; }

        /// <summary>
        /// Returns Name, so anything that shows the object as text shows the rate name; a null Name
        /// yields null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
