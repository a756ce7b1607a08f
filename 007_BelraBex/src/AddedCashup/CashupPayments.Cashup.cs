using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Messages;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class CashupPayments
    {
        /// <summary>
        /// The category the cash-up lines of an expense paid out of the till carry
        /// </summary>
        public const string ExpensePaymentCategory = "Payment";

        /// <summary>
        /// The payments of the cash-ups per department and payment type, refunds apart: each total's Type is
        /// "&lt;department&gt; Payments" or "&lt;department&gt; Refunds". With pIncludeExpenses pFinalTotal holds the
        /// cash-ups' expenses (TotalExpense, and ExpenseTotal as the slip prints it). With pConsolidated the IDs are
        /// consolidated cash-up numbers (SxConsCashup) and their cash-ups are loaded.
        /// </summary>
        public static List<CashupFinalTotalPaymentAndExpensesModel> LoadPayments(bool pIncludeExpenses, List<int> pCashupIDs, out DisplayFinalTotal pFinalTotal, bool pConsolidated)
        {
            List<CashupFinalTotalPaymentAndExpensesModel> payments = new List<CashupFinalTotalPaymentAndExpensesModel>();
            pFinalTotal = new DisplayFinalTotal();

            string cashupIDs = getCashupIDsStr(pCashupIDs, pConsolidated);
            if (string.IsNullOrEmpty(cashupIDs))
                return payments;

            string sql = "SELECT T.Category, T.PaymentTypeID, PT.Name, PT.ShowRefund, SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) " +
                         "INNER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = T.PaymentTypeID " +
                         "WHERE T.PaymentTypeID IS NOT NULL AND T.CashUpNumber IN (" + cashupIDs + ") " +
                         "GROUP BY T.Category, T.PaymentTypeID, PT.Name, PT.ShowRefund ORDER BY T.Category, T.PaymentTypeID";
            foreach (DataRow dr in getTable(sql).Rows)
            {
                bool isRefund = DBUtils.SQLGetObjectBoolean(dr[3]);
                payments.Add(new CashupFinalTotalPaymentAndExpensesModel
                {
                    Type = departmentName(dr[0]) + " " + (isRefund ? ReportMessages.RefundsText : ReportMessages.PaymentsText),
                    PaymentTypeID = DBUtils.SQLObjectGetId(dr[1]),
                    PaymentTypeName = DBUtils.SQLObjectGetString(dr[2]).Trim(),
                    ShowAsRefund = isRefund,
                    TotalAmount = DBUtils.SQLObjectGetDecimal(dr[4])
                });
            }

            if (pIncludeExpenses)
            {
                DataTable expenses = getTable("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() +
                                              " AND CashUpNumber IN (" + cashupIDs + ")");
                pFinalTotal.TotalExpense = expenses.Rows.Count > 0 ? DBUtils.SQLObjectGetDecimal(expenses.Rows[0][0]) : 0;
                pFinalTotal.ExpenseTotal = string.Format("{0,8}", pFinalTotal.TotalExpense);
            }

            return payments;
        }

        /// <summary>
        /// The transactions of the cash-ups as cash-up lines: a charge's category is "&lt;department&gt; Revenue", a
        /// payment's "&lt;department&gt; Payments", an expense paid out of the till's "Payment"; Source names the
        /// product, levy, expense type or payment type, Type is the transaction's type description.
        /// pCashDiff is the cash the users counted (cash and payouts) less the cash the system took (over/short).
        /// </summary>
        public static List<TransCashupItem> LoadTransactionsCashup(out decimal pCashDiff, List<int> pCashupIDs)
        {
            List<TransCashupItem> items = new List<TransCashupItem>();
            pCashDiff = 0;

            string cashupIDs = getCashupIDsStr(pCashupIDs, false);
            if (string.IsNullOrEmpty(cashupIDs))
                return items;

            string sql = "SELECT T.TransactionID, T.Amount, T.Category, T.TypeDesc, T.ProductID, T.ExpenseTypeID, T.PaymentTypeID, P.Name, L.Name, E.Name, PT.Name " +
                         "FROM SdTransactions T WITH (NOLOCK) " +
                         "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                         "LEFT JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID = T.LevyID " +
                         "LEFT JOIN SdlExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = T.ExpenseTypeID " +
                         "LEFT JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = T.PaymentTypeID " +
                         "WHERE T.CashUpNumber IN (" + cashupIDs + ") AND T.Cancel_TransactionID IS NULL ORDER BY T.TransactionID";
            foreach (DataRow dr in getTable(sql).Rows)
            {
                string department = departmentName(dr[2]);
                TransCashupItem item = new TransCashupItem
                {
                    TransactionID = DBUtils.SQLObjectGetId(dr[0]),
                    Amount = DBUtils.SQLObjectGetDecimal(dr[1]),
                    Type = DBUtils.SQLObjectGetString(dr[3])
                };
                if (DBUtils.SQLObjectGetId(dr[5]) > 0)
                {
                    item.Category = ExpensePaymentCategory;
                    item.Source = DBUtils.SQLObjectGetString(dr[9]);
                }
                else if (DBUtils.SQLObjectGetId(dr[6]) > 0)
                {
                    item.Category = department + " " + ReportMessages.PaymentsText;
                    item.Source = DBUtils.SQLObjectGetString(dr[10]);
                }
                else
                {
                    item.Category = department + " " + ReportMessages.RevenueText;
                    item.Source = DBUtils.SQLObjectGetString(DBUtils.SQLObjectGetId(dr[4]) > 0 ? dr[7] : dr[8]);
                }
                items.Add(item);
            }

            List<UserCashupPayments> userPayments = LoadUserCashPayments(pCashupIDs).Result;
            decimal userCash = userPayments.Where(p => p.PaymentTypeID == (int)PaymentTypes.Cash || p.PaymentTypeID == (int)PaymentTypes.Payout).Sum(p => p.Amount);
            DataTable systemCash = getTable("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID IN (" + ((int)PaymentTypes.Cash).ToString() + "," + ((int)PaymentTypes.Payout).ToString() + ")" +
                                            " AND CashUpNumber IN (" + cashupIDs + ")");
            decimal computerCash = systemCash.Rows.Count > 0 ? DBUtils.SQLObjectGetDecimal(systemCash.Rows[0][0]) : 0;
            pCashDiff = Math.Abs(userCash) - Math.Abs(computerCash);

            return items;
        }

        // the cash-up department a transaction's Category (1 or 2) names
        private static string departmentName(object pCategory)
        {
            return DBUtils.SQLObjectGetId(pCategory) == 2 ? CashUpMessages.Dept2 : CashUpMessages.Dept1;
        }

        // the cash-up numbers for an IN (...) list: those of the consolidated cash-ups when pConsolidated
        private static string getCashupIDsStr(List<int> pCashupIDs, bool pConsolidated)
        {
            if (pCashupIDs == null || pCashupIDs.Count == 0)
                return "";

            string ids = string.Join(",", pCashupIDs.Select(x => x.ToString()));
            if (!pConsolidated)
                return ids;

            return string.Join(",", getTable("SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber IN (" + ids + ")").Rows
                                        .Cast<DataRow>().Select(dr => DBUtils.SQLObjectGetId(dr[0]).ToString()));
        }

        private static DataTable getTable(string pSQLstr)
        {
            DataSet dataSet = SdlCache.GetDataSet(pSQLstr).Result;
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }
    }
}
