/*
 * Records, for one reservation, whether a deposit invoice, a confirmation, an eGuest and an
 * auto-cancel warning were sent, and whether the eGuest came back, each beside a date. Every date
 * starts at Methods.GetCurrentDate when the object is built, even while its flag is false, so a
 * date alone does not show that a document was sent.
 */
using System;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class ReservationDocumentsModel
    {
        public int ReservationDocumentsID { get; set; } = -1;

        public int ReservationID { get; set; } = -1;

        public bool DepositInvoiceSent { get; set; }

        public DateTime DepositInvoiceDateSent { get; set; } = Methods.GetCurrentDate();

        public bool ConfirmationSent { get; set; }

        public DateTime ConfirmationDateSent { get; set; } = Methods.GetCurrentDate();

        public bool eGuestSent { get; set; }

        public DateTime eGuestDateSent { get; set; } = Methods.GetCurrentDate();

        public bool eGuestReceived { get; set; }

        public DateTime eGuestDateRecieved { get; set; } = Methods.GetCurrentDate();
        
        public bool AutoCancelWarningSent { get; set; }

        public DateTime AutoCancelWarningDateSent { get; set; } = Methods.GetCurrentDate();

        public bool Saved { get; set; }
    }
}
