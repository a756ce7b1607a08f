/*
 * Defines the JSON shape of a venue's online-ordering setup. It covers which fulfilment modes and
 * payment methods are enabled; the terminal, rate, fee and staff member it uses; notification
 * targets; customer-facing messages; display options; and image IDs. The using static directive
 * brings in the nested types of StructsCollection, so SupportedAreas can name its type
 * unqualified. Every key equals its property name.
 */
using static Infrastructure.Common.IntegrationsAPI.StructsCollection;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OnlineOrderingIntegrationSetupModel
    {
        [JsonProperty("OnlineOrderingSetupID")]
        public int OnlineOrderingSetupID { get; set; }
        [JsonProperty("SupportsDelivery")]
        public bool SupportsDelivery { get; set; }
        [JsonProperty("SupportsCollection")]
        public bool SupportsCollection { get; set; }
        [JsonProperty("TerminalID")]
        public int TerminalID { get; set; }
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("DeliveryFee")]
        public decimal DeliveryFee { get; set; }
        [JsonProperty("ResponsibleEmpID")]
        public int ResponsibleEmpID { get; set; }
        [JsonProperty("SMSNotificationNumber")]
        public string SMSNotificationNumber { get; set; }
        [JsonProperty("EmailNotificationAddress")]
        public string EmailNotificationAddress { get; set; }
        [JsonProperty("OnlineOrderingActive")]
        public bool OnlineOrderingActive { get; set; }
        [JsonProperty("OnlinePayment")]
        public bool OnlinePayment { get; set; }
        [JsonProperty("CardOnDelivery")]
        public bool CardOnDelivery { get; set; }
        [JsonProperty("CashOnDelivery")]
        public bool CashOnDelivery { get; set; }
        /// <summary>
        /// Payment choices are separate flags, so any combination, including none, can be sent. The
        /// model itself does not tie them to SupportsDelivery or SupportsCollection.
        /// </summary>
        [JsonProperty("PaymentOnCollection")]
        public bool PaymentOnCollection { get; set; }
        [JsonProperty("DeliveryOrderMessage")]
        public string DeliveryOrderMessage { get; set; }
        [JsonProperty("CollectionOrderMessage")]
        public string CollectionOrderMessage { get; set; }
        [JsonProperty("VenueClosedMessage")]
        public string VenueClosedMessage { get; set; }
        [JsonProperty("SupportedAreas")]
        public OnlineOrderingSupportedAreasStruct SupportedAreas { get; set; }
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }
        [JsonProperty("GroupID")]
        public int GroupID { get; set; }
        [JsonProperty("DisplayTip")]
        public bool DisplayTip { get; set; }
        [JsonProperty("Other")]
        public bool Other { get; set; }
        [JsonProperty("MainScreenOption")]
        public bool MainScreenOption { get; set; }
        [JsonProperty("CustomerDetailsOption")]
        public bool CustomerDetailsOption { get; set; }
        /// <summary>
        /// ImageID and BackGroundImageID are integers here, while the online-ordering product model
        /// carries its ImageID as a string.
        /// </summary>
        [JsonProperty("ImageID")]
        public int ImageID { get; set; }
        [JsonProperty("BackGroundImageID")]
        public int BackGroundImageID { get; set; }
        [JsonProperty("Saved")]
        public bool Saved { get; set; }
    }
}
