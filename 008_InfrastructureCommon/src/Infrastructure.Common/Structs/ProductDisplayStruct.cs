namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ProductDisplayStruct
    {
        public string Name { get; set; }
        public int StorageAreaID { get; set; }
        public bool IsStockItem { get; set; }
        public decimal StockOnHand { get; set; }
        public string PriceText { get; set; }
        public string Barcode { get; set; }
    }
}
