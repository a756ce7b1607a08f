/*
 * Holds one terminal's online ordering setup. It covers notification targets, customer messages,
 * delivery and collection options with a fee, payment methods, images and supported areas.
 * Initializers give a usable default: active, collection only, tip shown, with the stock messages.
 */
namespace Infrastructure.Common.Models
{
    public class OnlineOrderingSetupModel
    {
        /// <summary>
        /// OnlineOrderingSetupID starts at 0, while the other IDs start at -1.
        /// </summary>
        public int OnlineOrderingSetupID { get; set; }
        public int TerminalID { get; set; } = -1;
        public int RateNameID { get; set; } = -1;
        public int ResponsibleEmpID { get; set; } = -1;
        public string SMSNotificationNumber { get; set; } = string.Empty;
        public string EmailNotificationAddress { get; set; } = string.Empty;
        public bool OnlineOrderingActive { get; set; } = true;
        public string DeliveryOrderMessage { get; set; } = "Your order has been received";
        public string CollectionOrderMessage { get; set; } = "Your order has been received";
        public string VenueClosedMessage { get; set; } = "Venue is currently closed";
        /// <summary>
        /// SupportsDelivery starts false and SupportsCollection starts true.
        /// </summary>
        public bool SupportsDelivery { get; set; }
        public bool SupportsCollection { get; set; } = true;
        public decimal DeliveryFee { get; set; }
        public int GroupID { get; set; } = -1;
        public bool SMSNotificationDetailed { get; set; }
        public bool DisplayTip { get; set; } = true;
        public int ImageID { get; set; } = -1;
        public int BackGroundImageID { get; set; } = -1;
        public bool OnlinePayment { get; set; }
        public bool CardOnDelivery { get; set; }
        public bool CashOnDelivery { get; set; }
        public bool PaymentOnCollection { get; set; }
        public string DisplayName { get; set; }
        public bool Other { get; set; }
        public bool MainScreenOption { get; set; } = true;
        /// <summary>
        /// SupportedAreas starts as a new instance, so it is non-null unless a caller assigns null.
        /// </summary>
        public OnlineOrderingSupportedAreasModel SupportedAreas { get; set; } = new OnlineOrderingSupportedAreasModel();
        public bool CustomerDetailsOption { get; set; }
        public bool Saved { get; set; } = false;
    }
}
