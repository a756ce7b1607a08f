namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A modifier charged with a POS product
    /// </summary>
    public struct ModifierDetailsStruct
    {
        public int ProductID { get; set; }

        public decimal Price { get; set; }
    }
}
