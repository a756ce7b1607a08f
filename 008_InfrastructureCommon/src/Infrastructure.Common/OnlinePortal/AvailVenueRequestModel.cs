using System;
using System.Collections.Generic;

namespace Infrastructure.Common.OnlinePortal.Models
{
    /// <summary>
    /// Model responsible to handle the Available Venue Search Request Params
    /// </summary>
    public class AvailVenueRequestModel
    {
        /// <summary>
        /// Gets or sets the date arrival.
        /// </summary>
        /// <value>
        /// The date arrival.
        /// </value>
        public DateTime DateArrival { get; set; }

        /// <summary>
        /// Gets or sets the date depart.
        /// </summary>
        /// <value>
        /// The date depart.
        /// </value>
        public DateTime DateDepart { get; set; }

        /// <summary>
        /// Gets or sets the nights.
        /// </summary>
        /// <value>
        /// The nights.
        /// </value>
        public int Nights { get; set; }

        /// <summary>
        /// Gets or sets the adults.
        /// </summary>
        /// <value>
        /// The adults.
        /// </value>
        public int Adults { get; set; }

        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public int Children { get; set; }

        public string VenueName { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>
        /// The country.
        /// </value>
        public string Country { get; set; }

        public string ProvinceState { get; set; }

        public string CityTown { get; set; }

        public List<int> SelectedVenues  { get; set; }

        public bool Uncontracted  { get; set; }

        public bool SearchAvail  { get; set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        public string GroupName { get; set; }
    }
}
