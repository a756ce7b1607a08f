using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// The ledger sections of a transaction (AccountingTransStruct.Section, as the ledger reports return them: LedgerSection).
        /// A transaction transferred from the deposit ledger is one whose deposit was applied.
        /// </summary>
        private enum enumSections
        {
            DepositsLedger = LedgerSection.DepApplied,
            Sales = LedgerSection.Sales,
            Expenses = LedgerSection.Expenses,
            Payments = LedgerSection.Payments,
            Refunds = LedgerSection.Refunds
        }

        /// <summary>
        /// System products (SdlProducts.ProductID) the ledger reports single out: the cancellation fee (product 3), the
        /// taxed source of the levies refunded in-house (its OrigTranAmount holds the amount it cancelled).
        /// </summary>
        private enum enumProduct
        {
            VAT = 3
        }
    }
}
