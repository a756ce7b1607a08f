/*
 * Stores invoice layout settings for conference, accommodation, non-accommodation and payment or
 * expense lines, along with PDF display options. Its initializers give a full default setup. Two
 * read-only flags are derived from the package summarise-by numbers.
 */
namespace Infrastructure.Common.Models
{
    public class ConfInvoiceSetupClassModel
    {
        /// <summary>
        /// SetupID starts at -1, unlike the other numeric defaults.
        /// </summary>
        public int SetupID { get; set; } = -1;
        public bool ConfDetailedDesc { get; set; } = true;
        public bool AccomDetailedDesc { get; set; } = true;
        public bool SummarisePOSTrans { get; set; } = true;
        public int ConfSummariseBy { get; set; } = 2;
        public int ConfDisplayInvoiceLineAs { get; set; } = 2;
        public string ConfCustomDescription { get; set; } = "Venue Hire";
        public int AccomSummariseBy { get; set; } = 2;
        public int AccomDisplayInvoiceLineAs { get; set; } = 2;
        public string AccomCustomDescription { get; set; } = "Accommodation";
        public int NonAccomSummariseBy { get; set; } = 2;
        public string NonAccomCustomDescription { get; set; } = "Extras";
        public int PayExpSummariseBy { get; set; } = 2;
        public int PayExpDisplayInvoiceLineAs { get; set; } = 1;
        public bool PDFShowSummary { get; set; } = true;
        public int ConfPackagesSummariseBy { get; set; } = 0;
        public bool ConfPackagesExclLevy { get; set; } = false;
        public int AccomPackagesSummariseBy { get; set; } = 0;
        public bool AccomPackagesExclLevy { get; set; } = false;
        /// <summary>
        /// Bool properties without an initializer start as false.
        /// </summary>
        public bool ConfShowRateNameIfPackage { get; set; }
        public bool AccomShowRateNameIfPackage { get; set; }
        public int NonAccomDisplayInvoiceLineAs { get; set; } = 0;
        public bool NonAccomShowRateNameIfPackage { get; set; }
        public bool PDFShowSubTotal { get; set; }
        public bool PDFShowCustomHeader { get; set; }
        public bool ConfInvoicePerNight { get; set; }
        public bool AccInvoicePerNight { get; set; }
        public bool ConfInvoicePerPerson { get; set; }
        public bool AccInvoicePerPerson { get; set; }
        public bool ConfInvoiceGuestName { get; set; }
        public bool AccInvoiceGuestName { get; set; }
        public bool ConfInvoiceShowRateNameAcc { get; set; }
        public bool AccInvoiceShowRateNameAcc { get; set; }
        public bool ConfInvoiceArrivalDepartDateCheck { get; set; }
        public bool AccInvoiceArrivalDepartDateCheck { get; set; }

        /// <summary>
        /// The value is derived, not stored. It reads true whenever ConfPackagesSummariseBy is 0 or
        /// more, so it is true with the default of 0 and becomes false only for a negative value
        /// such as -1.
        /// </summary>
        public bool ConfSummarisePackages
        {
            get
            {
                return ConfPackagesSummariseBy >= 0;
            }
            // The empty setter discards every assignment, so a serializer or caller writing false
            // leaves the value unchanged. Change ConfPackagesSummariseBy instead.
            set { }
        }

        /// <summary>
        /// Follows the same rule as ConfSummarisePackages, reading AccomPackagesSummariseBy &gt;=
        /// 0. Its setter also ignores writes.
        /// </summary>
        public bool AccomSummarisePackages
        {
            get
            {
                return AccomPackagesSummariseBy >= 0;
            }
            set { }
        }

        public bool Saved { get; set; }
    }
}
