using Infrastructure.Common.Structs;
using System.Collections.Generic;
using Infrastructure.Common.IntegrationsAPI.Models;

namespace Infrastructure.Common.OnlinePortal.Models
{
    public class VenueDetailsModel
    {
        /// <summary>
        /// Gets or sets the venue identifier.
        /// </summary>
        /// <value>
        /// The venue identifier.
        /// </value>
        public int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description short.
        /// </summary>
        /// <value>
        /// The description short.
        /// </value>
        public string DescriptionShort { get; set; }

        /// <summary>
        /// Gets or sets the terms and conditions.
        /// </summary>
        /// <value>
        /// The terms and conditions.
        /// </value>
        public string TermsAndConditions { get; set; }

        /// <summary>
        /// Gets or sets the time arrive.
        /// </summary>
        /// <value>
        /// The time arrive.
        /// </value>
        public string TimeArrive { get; set; }

        /// <summary>
        /// Gets or sets the time depart.
        /// </summary>
        /// <value>
        /// The time depart.
        /// </value>
        public string TimeDepart { get; set; }

        /// <summary>
        /// Gets or sets the contact details.
        /// </summary>
        /// <value>
        /// The contact details.
        /// </value>
        public VenueContactDetailsModel ContactDetails { get; set; }

        /// <summary>
        /// Gets or sets the postal address.
        /// </summary>
        /// <value>
        /// The postal address.
        /// </value>
        public VenueAddressModel PostalAddress { get; set; }

        /// <summary>
        /// Gets or sets the physical address.
        /// </summary>
        /// <value>
        /// The physical address.
        /// </value>
        public VenueAddressModel PhysicalAddress { get; set; }

        /// <summary>
        /// Gets or sets the child texts.
        /// </summary>
        /// <value>
        /// The child texts.
        /// </value>
        public ChildTexts ChildTexts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has facilities.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has facilities; otherwise, <c>false</c>.
        /// </value>
        public bool HasFacilities { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has gallery.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has gallery; otherwise, <c>false</c>.
        /// </value>
        public bool HasGallery { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has languages.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has languages; otherwise, <c>false</c>.
        /// </value>
        public bool HasLanguages { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has event activities.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has event activities; otherwise, <c>false</c>.
        /// </value>
        public bool HasEventActivities { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should show availability.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should show availability; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAvailability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should show pay later.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should show pay later; otherwise, <c>false</c>.
        /// </value>
        public bool AllowPayLater { get; set; }

        /// <summary>
        /// Gets or sets the Google maps pin.
        /// </summary>
        /// <value>
        /// The Google maps pin.
        /// </value>
        public string GoogleMapsPin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should display units left.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should display units left; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayUnitsLeft { get; set; }

        /// <summary>
        /// Gets or sets the website URL.
        /// </summary>
        /// <value>
        /// The website URL.
        /// </value>
        public string WebsiteURL { get; set; }

        /// <summary>
        /// Gets or sets the deposit percentage.
        /// </summary>
        /// <value>
        /// The deposit percentage.
        /// </value>
        public float DepositPercentage { get; set; }

        /// <summary>
        /// Gets or sets the deposit due days.
        /// </summary>
        /// <value>
        /// The deposit due days.
        /// </value>
        public int DepositDueDays { get; set; }

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        /// <value>
        /// The currency symbol.
        /// </value>
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets the facilities provided.
        /// </summary>
        /// <value>
        /// The facilities provided.
        /// </value>
        public List<string> FacilitiesProvided { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should use tax.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should use tax; otherwise, <c>false</c>.
        /// </value>
        public bool UseTax { get; set; }

        /// <summary>
        /// Gets or sets the tax percentage.
        /// </summary>
        /// <value>
        /// The tax percentage.
        /// </value>
        public float TaxPercentage { get; set; }
    }
}
