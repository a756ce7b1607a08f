using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace LiveData.POS
{
    /// <summary>
    /// The payments (not voided) taken in POS at a terminal (SdTransactions.POSTerminalIDs keeps its number); without a
    /// terminal number, at every terminal.
    /// </summary>
    public class POSPaymentTable
    {
        public string TerminalNo { get; private set; }
        public List<SdhTransactionModel> Rows { get; private set; }

        public POSPaymentTable(string pTerminalNo) : this(pTerminalNo, "SdTransactions.PaymentTypeID IS NOT NULL")
        {
        }

        protected POSPaymentTable(string pTerminalNo, string pFilter)
        {
            TerminalNo = pTerminalNo;
            Rows = load(pFilter).GetAwaiter().GetResult();
        }

        private async Task<List<SdhTransactionModel>> load(string pFilter)
        {
            string where = "WHERE SdTransactions.PosTabID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND " + pFilter;
            List<DBParam> parms = new List<DBParam>();
            if (!string.IsNullOrEmpty(TerminalNo))
            {
                where += " AND SdTransactions.POSTerminalIDs=@TerminalNo";
                parms.Add(new DBParam { Name = "@TerminalNo", DBType = DbType.String, Value = TerminalNo });
            }

            return await SdhTransaction.LoadTransactions(where, parms) ?? new List<SdhTransactionModel>();
        }
    }

    /// <summary>
    /// The levy transactions (not voided) raised in POS at a terminal; without a terminal number, at every terminal.
    /// </summary>
    public class POSPaymentLevyTable : POSPaymentTable
    {
        public POSPaymentLevyTable(string pTerminalNo) : base(pTerminalNo, "SdTransactions.LevyID IS NOT NULL")
        {
        }
    }
}
