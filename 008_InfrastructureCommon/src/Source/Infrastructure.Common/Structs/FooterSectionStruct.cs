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
        public bool Signature;
        public bool InvoiceMsg;
        public bool ProFormaMsg;
        public bool DeliverySpecialRequirements;
    }
}
