namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
	public struct RecipeExclusionsStruct
    {
        public int ProductID { get; set; }
        public bool Exclude { get; set; }
        public bool Credit { get; set; }
        public string Product { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal CostPrice { get; set; }
    }
}
