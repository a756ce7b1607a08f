/*
 * Holds an expense type with its tax link, its refund and stock-variance flags, and a block of ESD
 * fields. A new instance starts with ExpenseTypeID and TaxID at -1, and every string from Name
 * down to ESDName starts empty.
 */
namespace Infrastructure.Common.Models
{
    public class SdlExpenseTypeModel
    {
        public int ExpenseTypeID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// IsCredit, IsActive, RepByEffDate and TransExist all default to true, while IsTaxable and
        /// the flags below it default to false.
        /// </summary>
        public bool IsCredit { get; set; } = true;
        public bool IsActive { get; set; } = true;
        public bool RepByEffDate { get; set; } = true;
        public bool TransExist { get; set; } = true;
        public int TaxID { get; set; } = -1;
        public bool IsTaxable { get; set; }
        public bool ShowAsRefund { get; set; }
        public bool DisplayForStockVariance { get; set; }
        public string ESDGoodsCode { get; set; }=string.Empty;
        public string ESDCategoryCode { get; set; } = string.Empty;
        public string ESDMeasureUnit { get; set; } = string.Empty;
        public string ESDName { get; set; } = string.Empty;
        public bool ESDIsService { get; set; }
        public bool ESDInsurance { get; set; }
        /// <summary>
        /// From here down, the ESD strings have no initializer, so they start null while the ESD
        /// strings above start empty; code reading them must handle both.
        /// </summary>
        public string ESDVATCategoryCode { get; set; }
        public string ESDIPLCategoryCode { get; set; }
        public string ESDTLCategoryCode { get; set; }
        public string ESDExciseCategoryCode { get; set; }
        public string ESDClassCode { get; set; }
        public string ESDOrigin { get; set; }
        public string ESDPackageUnit { get; set; }
        public bool Saved { get; set; }
        public SdlExpenseTypeModel()
        { 
        }
    }
}
