using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// class for transaction engine calls to products, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ImportedProductsStruct
    {
        public List<SdhProductModel> AddedProducts { get; set; }
        public List<SdhProductModel> ExistingProducts { get; set; }
    }
}
