/*
 * Holds an integrator's identity, API name, commencement date and commission terms. It also has
 * postal, physical, admin and technical sections whose property names and defaults match
 * OnlineChannelModel's exactly, so those values can be copied between the two field by field.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineIntegratorModel
    {
        public int IntegratorID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string APIName { get; set; } = string.Empty;
        /// <summary>
        /// Read at construction, so the default is that day's date with a midnight time.
        /// </summary>
        public DateTime CommencementDate { get; set; } = DateTime.Today;

        //integration
        public float CommPerc { get; set; }
        /// <summary>
        /// The commission percentage is a float and the amount a decimal, as in OnlineChannelModel.
        /// CommCurrency is an int that starts at 0.
        /// </summary>
        public decimal CommAmount { get; set; }
        public int CommCurrency { get; set; }


        //postal address
        public string PostalAddress { get; set; } = string.Empty;
        public string PostalProv { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string PostalCity { get; set; } = string.Empty;
        /// <summary>
        /// Both address country IDs start at 223, matching OnlineChannelModel.
        /// </summary>
        public int PostalCountryID { get; set; } = 223;

        //physical address
        public string PhysicalAddress { get; set; } = string.Empty;
        public string PhysicalProv { get; set; } = string.Empty;
        public string PhysicalCode { get; set; } = string.Empty;
        public string PhysicalCity { get; set; } = string.Empty;
        public int PhysicalCountryID { get; set; } = 223;

        //admin
        public string AdminLastname { get; set; } = string.Empty;
        public string AdminFirstname { get; set; } = string.Empty;
        public string AdminCell { get; set; } = string.Empty;
        public string AdminTell { get; set; } = string.Empty;
        public string AdminFax { get; set; } = string.Empty;
        public string AdminEmail { get; set; } = string.Empty;

        //technical
        public string TechicalLastname { get; set; } = string.Empty;
        public string TechicalFirstname { get; set; } = string.Empty;
        public string TechicalCell { get; set; } = string.Empty;
        public string TechicalTell { get; set; } = string.Empty;
        public string TechicalFax { get; set; } = string.Empty;
        public string TechicalEmail { get; set; } = string.Empty;
        /// <summary>
        /// Saved starts false, and nothing in this class changes it.
        /// </summary>
        public bool Saved { get; set; }
    }
}
