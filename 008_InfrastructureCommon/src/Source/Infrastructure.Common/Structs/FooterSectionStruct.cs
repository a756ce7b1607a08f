namespace Infrastructure.Common.Structs
{
    public struct FooterSectionStruct
    {
        public bool Footer;
        public bool GratuityWaiter;
        public bool GratuityKitchen;
        public bool Gratuity;
        public bool Total;
        public bool NameAndSurname;
        public bool GuestName;
        public bool RoomNumber;
        // the user's name on the slip's footer (the JS report templates set it)
        public bool Username;
        public bool Signature;
        public bool InvoiceMsg;
        public bool ProFormaMsg;
        public bool DeliverySpecialRequirements;
    }
}
