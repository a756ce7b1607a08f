namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Extra data that is required when creating the beginning details of the Invoice etc.
    /// </summary>
    public struct PrintedLinesStruct
    {
        public bool Header;
        public bool Columns;
        public bool QRCode;

        // ESD Details 
        public bool ESDQRCode;
        public bool ESDInvoiceNumber;
        public bool ESDInvoiceCode;
        public bool ESDFiscalDay;
        public bool ESDRegID;

        public bool ZapperBanner;
        public TotalSectionStruct TotalSection;
        public FooterSectionStruct FooterSection;
        public BuyerDetailsSectionStruct BuyerDetailsSection;
        public ReturnDetailsSectionStruct ReturnDetailsSection;
    }
}
