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
        public string Address { get; set; }
    }
}
