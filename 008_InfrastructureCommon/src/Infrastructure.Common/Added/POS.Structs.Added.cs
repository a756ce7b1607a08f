namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A POS sale line offered for swopping to another product (POS ProductsController.LoadPosSwopProducts /
    /// SwopPosProducts)
    /// </summary>
    public struct PosSwopDetails
    {
        public int TransactionID { get; set; }
        public int ProductID { get; set; }
        public string Name { get; set; }
        public int Qty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// What the POS delivery contact search looks for: any contact matching one of the filled fields
    /// </summary>
    public class ContactSearchCriteria
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CellNumber { get; set; }
        public string TelNumber { get; set; }
        public string EmailAddress { get; set; }
        // the home address fields searched on (PosDelivery: SdContacts.AddressHomeAddress/City/Prov/Code)
        public ContactSearchAddress Address { get; set; } = new ContactSearchAddress();
    }

    /// <summary>
    /// The address parts of a POS delivery contact search
    /// </summary>
    public class ContactSearchAddress
    {
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Code { get; set; }
    }
}
