/*
 * Builds the SQL text for each section of a cash-up view (charges, expenses, gratuities and staff
 * meal vouchers, employee commissions, and payments) and passes it through cashupDetails to
 * cashupMainDetails, which returns a DataModel. Each section gets a base condition from
 * getCashupStrInclAltered, limited by cash-up IDs, users, revenue centre and terminals. It then
 * adds a posted or unposted split, which depends on whether the transaction or its POS tab is
 * linked to a reservation or an account, adds a type filter, and appends GROUP BY and ORDER BY
 * clauses as plain text. All methods are static and share no state. createTempEmployeeCommissions
 * builds one commission row in memory instead of running a query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using Newtonsoft.Json;
using BelraBex;
using Infrastructure.Common;
using System.Data.SqlClient;
using System.Linq;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Constants;

namespace BelraBex
{
    public partial class Cashup
    {
        #region CashUpView

        /// <summary>
        /// Get Charge Data for CashUp View
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <param name="pCashUpIDs"></param>
        /// <param name="pPosted"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        static async private Task<DataModel> getChargeDataForCashUpView(List<int> pUserIDs, List<int> pCashUpIDs, bool pPosted, int pRevenueCentreID, List<string> pTerminalNos)
        {
            // Extra select column, with a leading comma so it can follow other select columns,
            // that resolves a display category name per transaction. If CategoryID is null, it
            // takes an active product type linked to the product through ProductTypeID or
            // CategoryID2 to CategoryID5. If CategoryID is set and ProductTypeType equals
            // SalesTypes, it takes the active sales product type with that ID. Otherwise it takes
            // the active linked product type whose ID equals CategoryID. When several active types
            // match, TOP 1 without ORDER BY may return any one of them.
            string CatID = ",(Select CASE WHEN SdTransactions.CategoryID IS NULL THEN (Select Top 1 PT.Name From "
                + "GarletorProductTypes PT WITH (NOLOCK) INNER JOIN GarletorProducts P WITH (NOLOCK) "
                + "ON (PT.ProductTypeID = P.ProductTypeID OR  PT.ProductTypeID = P.CategoryID2 OR PT.ProductTypeID"
                + " = P.CategoryID3 OR PT.ProductTypeID = P.CategoryID4 OR PT.ProductTypeID = P.CategoryID5 ) WHERE"
                + " SdTransactions.ProductID = P.ProductID AND PT.IsActive = " + DatabaseHandler.SQLBoolean(true) + ")"
                + " WHEN SdTransactions.CategoryID IS NOT NULL AND SdTransactions.ProductTypeType = "
                + ((int)TransTagStruct.ProductTypeTypes.SalesTypes) + " THEN (Select ST.Name From GarletorSalesProductTypes ST"
                + " WITH (NOLOCK) INNER JOIN GarletorProducts P WITH (NOLOCK) ON"
                + " (SdTransactions.ProductID = P.ProductID) WHERE (SdTransactions.ProductID = P.ProductID AND "
                + "SdTransactions.CategoryID = ST.SalesProductTypeID) AND ST.IsActive = " + DatabaseHandler.SQLBoolean(true) + ") "
                + "ELSE (Select Top 1 PT.Name From GarletorProductTypes PT WITH (NOLOCK) INNER JOIN GarletorProducts P WITH (NOLOCK) "
                + "ON (PT.ProductTypeID = P.ProductTypeID OR  PT.ProductTypeID = P.CategoryID2 OR PT.ProductTypeID"
                + " = P.CategoryID3 OR PT.ProductTypeID = P.CategoryID4 OR PT.ProductTypeID = P.CategoryID5 ) "
                + "WHERE (SdTransactions.ProductID = P.ProductID AND SdTransactions.CategoryID = PT.ProductTypeID ) AND "
                + "PT.IsActive = " + DatabaseHandler.SQLBoolean(true) + ")" + "  END) AS CategoryID";

            // Charges are the only section in this file that asks for the category column; the
            // other sections pass false.
            bool AddChargesCategorySQL = true;
            // Unlike the expense, gratuity and payment builders, this code does not put " AND " in
            // front of the fragment: the fragment opens the condition, and the filters below are
            // joined straight after it.
            var CashupStr = getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos);
            // Both branches keep rows that are not returned (ReturnedDate null or the 1753-01-01
            // minimum) and that have a product or levy. Unposted rows must have no tab paired with
            // a reservation or an account, and no external IDs on their tab. Posted rows need a
            // tab plus any link: an external ID on the tab, a reservation or an account. For
            // example, a tab row whose tab has an ExternalAccountID is posted, and is excluded
            // from the unposted result.
            if (pPosted == false)
                return await cashupCharges(CashupStr + "AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND (SdTransactions.PosTabID IS NULL OR SdTransactions.ReservationID IS NULL) AND (SdTransactions.PosTabID IS NULL OR SdTransactions.AccountID IS NULL) AND((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL)", pPosted,CatID,AddChargesCategorySQL);
            else
                return await cashupCharges(CashupStr + "AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)))", pPosted,CatID,AddChargesCategorySQL);

        }

        /// <summary>
        /// Turns the charge condition into a complete grouped and ordered clause and adds the
        /// AccProduct column.
        /// </summary>
        static async private Task<DataModel> cashupCharges(string pCashupWhereStr, bool pPosted, string pChargesCategoryString, bool pAddChargesCategorySQL)
        {
            string SelectStr = "";
            // Shows the product as "Name - Description". With SQL Server's default null
            // concatenation, a null name or description makes the whole value null. The trailing
            // comma lets further select columns follow.
            string AccProduct = " (SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID "
                + "= SdTransactions.ProductID) AS AccProduct , ";

            SelectStr = pCashupWhereStr;
            // TransactionID is one of the grouped columns, so two transactions never merge into
            // one row even when every other grouped column matches.
            SelectStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ProductID,"
                + " SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID"
                + ",SdTransactions.ChargedByUserID,SdTransactions.CategoryID,SdTransactions.ProductTypeType"
                + ",SdTransactions.LevyID,SdTransactions.Modifier_TransactionID";
            // Rows come back ordered by user, then by product within each user.
            SelectStr += " ORDER BY SdTransactions.UserID,SdTransactions.ProductID";

            // Charges have no bank date or payment columns, so those two snippets are passed as
            // empty strings.
            return await cashupDetails(AccProduct, SelectStr, "", "", pChargesCategoryString, pAddChargesCategorySQL);
        }

        /// <summary>
        /// Get Expense Data for CashUp View
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <param name="pCashUpIDs"></param>
        /// <param name="pPosted"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        static async private Task<DataModel> getExpenseDataForCashUpView(List<int> pUserIDs, List<int> pCashUpIDs, bool pPosted, int pRevenueCentreID, List<string> pTerminalNos)
        {
            // " AND " goes in front here because cashupExpenses puts its own expense-type test at
            // the start of the condition and appends this fragment after it.
            string CashupStr = " AND " + getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos);
            // Unposted expenses are rows with no tab, or rows whose tab has no external
            // reservation or account and whose transaction has no reservation or account. The
            // false argument makes cashupExpenses skip its posted filter.
            if (pPosted == false)
                return await cashupExpenses(CashupStr + " AND (SdTransactions.PosTabID IS NULL OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND SdTransactions.AccountID IS NULL)))",false);
            // For posted expenses only the base fragment is passed, because cashupExpenses adds
            // the posted tab and link filter itself when pPosted is true.
            return await cashupExpenses(CashupStr,pPosted);
        }

        /// <summary>
        /// Builds the general expense condition. The caller's fragment must start with AND, because
        /// it is appended after the type test.
        /// </summary>
        static async private Task<DataModel> cashupExpenses(string pCashupWhereStr, bool pPosted)
        {
            string SelectStr = "";
            string ExpenseStr = "";
            // Resolves the expense type name for display as the Expense column.
            SelectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)" +
                        " As Expense, ";
            // Leaves out transfer, commission, gratuity and staff meal voucher types. Gratuities
            // and staff meal vouchers are reported by getGratuitiesDataForCashUpView, commissions
            // by getEmployeeCommissionsDataForCashUpView, and the Transfer expense type by the
            // Transfer filter of cashupPaymentsForOnHandScreen, so none of them is counted twice
            // here. The posted branch also requires a tab and a reservation or account link.
            if (pPosted == false)
                ExpenseStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN ("
                    + ((int)ExpenseTypeConsts.Transfer) + "," + ((int)ExpenseTypeConsts.CommissionEarned_CC) + ","
                    + ((int)ExpenseTypeConsts.CommissionRedeemed) + "," + ((int)ExpenseTypeConsts.CommissionEarned_POS) + ","
                    + ((int)ExpenseTypeConsts.Gratuity_CC) + "," + ((int)ExpenseTypeConsts.Gratuity_Card) + "," + ((int)ExpenseTypeConsts.Gratuity_Cash)
                    +"," + ((int)ExpenseTypeConsts.StaffMealVoucher) + ")" + pCashupWhereStr;
            else
                ExpenseStr = "SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN (" + 
                    ((int)ExpenseTypeConsts.Transfer) + "," + ((int)ExpenseTypeConsts.CommissionEarned_CC) + ","
                    + ((int)ExpenseTypeConsts.CommissionRedeemed) + "," + ((int)ExpenseTypeConsts.CommissionEarned_POS) + ","
                    + ((int)ExpenseTypeConsts.Gratuity_CC) + "," + ((int)ExpenseTypeConsts.Gratuity_Card) + "," + ((int)ExpenseTypeConsts.Gratuity_Cash)
                    + "," + ((int)ExpenseTypeConsts.StaffMealVoucher) + ") AND SdTransactions.PosTabID IS NOT NULL AND"
                    + " (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)"
                    + " IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR"
                    + " (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)))" + pCashupWhereStr;
            // Same grouping as charges, with ExpenseTypeID in place of the product, category and
            // levy columns.
            ExpenseStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID,"
                + " SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID"
                + ",SdTransactions.ChargedByUserID";
            // Results are ordered by user, then by expense type.
            ExpenseStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

            // No bank date, payment or category columns for expenses.
            return await cashupDetails(SelectStr, ExpenseStr, "", "", "", false);
        }

        /// <summary>
        /// Get gratuities data
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <param name="pCashUpIDs"></param>
        /// <param name="pPosted"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        static async private Task<DataModel> getGratuitiesDataForCashUpView(List<int> pUserIDs, List<int> pCashUpIDs, bool pPosted, int pRevenueCentreID, List<string> pTerminalNos)
        {
            // The fragment gets " AND " in front because the inner overload starts the condition
            // with its own expense-type test.
            string CashupStr = " AND " + getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos);
            // Same unposted split as the expense section: no tab, or a tab with no reservation,
            // account or external IDs.
            if (pPosted == false)
                return await getGratuitiesDataForCashUpView(CashupStr + " AND (SdTransactions.PosTabID IS NULL OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND SdTransactions.AccountID IS NULL)))");
            // Posted gratuities need a tab and a reservation or account link. This overload adds
            // that filter itself, while the expense section leaves it to cashupExpenses.
            return await getGratuitiesDataForCashUpView(CashupStr + " AND SdTransactions.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)))");
        }

        /// <summary>
        /// Overload that takes a finished posted or unposted fragment and builds the gratuity query
        /// from it.
        /// </summary>
        static async private Task<DataModel> getGratuitiesDataForCashUpView(string pCashupWhereStr)
        {
            string SelectStr = "";
            string ExpenseStr = "";
            SelectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)" +
                        " As Expense, ";

            // Keeps only the three gratuity types and staff meal vouchers, which are four of the
            // eight types that cashupExpenses leaves out.
            ExpenseStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND ((SdTransactions.ExpenseTypeID IN ("
                + ((int)ExpenseTypeConsts.Gratuity_CC) + "," + ((int)ExpenseTypeConsts.Gratuity_Card) + "," + ((int)ExpenseTypeConsts.Gratuity_Cash)
                + "," + ((int)ExpenseTypeConsts.StaffMealVoucher) + ")))" + pCashupWhereStr;

            // Grouping and ordering match the expense section, so both results have the same
            // columns.
            ExpenseStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID,"
                + " SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID"
                + ",SdTransactions.ChargedByUserID";
            ExpenseStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

            return await cashupDetails(SelectStr, ExpenseStr, "", "", "", false);
        }

        /// <summary>
        /// Create temporary employee commissions for TransID=-1
        /// </summary>
        /// <param name="pUser"></param>
        /// <param name="pExpenseType"></param>
        /// <returns></returns>
        static private DataModel createTempEmployeeCommissions(SdlUserModel pUser, ExpenseTypeConsts pExpenseType)
        {
            // TotalAmount starts at zero, so a user with no commission due gets a model with a
            // zero total and no item set.
            DataModel DataModel = new DataModel();
            TransCashupItem TransCashupItem = new TransCashupItem();
            DataModel.TotalAmount = 0;

            // The struct is filled through the out parameter by getEmployeeCommissions, which is
            // called with transaction ID -1 and the CommissionEarned_CC type.
            EmployeeCommStruct empCommStruct = new EmployeeCommStruct();
            //Get temporary employeeCommissions
            getEmployeeCommissions(-1, pUser, ExpenseTypeConsts.CommissionEarned_CC, out empCommStruct);

            // A row is built only when a positive commission is due. Zero or a negative value
            // leaves the empty model.
            if (empCommStruct.CommissionDue > 0)
            {
                TransTagStruct Tag = new TransTagStruct();
                TransCashupItem.Amount = empCommStruct.CommissionDue;
                TransCashupItem.DescriptionComments = "Employee Commission - POS - " + pUser.FullName;
                TransCashupItem.ProductName = "Employee Commission POS";
                TransCashupItem.UserName = pUser.FullName;
                // Both dates come from Methods.GetCurrentDate: CaptDate as a short date string and
                // EffDate as a full date-time string.
                TransCashupItem.CaptDate = Methods.GetCurrentDate().ToShortDateString();
                TransCashupItem.EffDate = Methods.GetCurrentDate().ToString();
                TransCashupItem.BankDate = string.Empty;
                TransCashupItem.ReservationID = string.Empty;
                TransCashupItem.Category = string.Empty;
                TransCashupItem.Guest = "Casual Sale";
                TransCashupItem.OriginalUser = string.Empty;
                TransCashupItem.IsReversal = false;
                TransCashupItem.Table = string.Empty;
                TransCashupItem.Invoice = string.Empty;
                // TransactionID -1 marks the row as built in memory rather than read from
                // SdTransactions.
                TransCashupItem.TransactionID = -1;

                // The tag carries the default CashupTranType value.
                Tag.pType = default(CashupTranType);
                DataModel.Item = new List<TransCashupItem> { TransCashupItem };
                // The single item's amount becomes the model's total.
                DataModel.TotalAmount = TransCashupItem.Amount;
                DataModel.tag = Tag;
            }
            return DataModel;
        }

        #region EMP COMMISSIONS

        /// <summary>
        /// Returns an empty DataModel unless cash-up IDs are given. There is no posted mode; the
        /// unposted filter is always used.
        /// </summary>
        static async private Task<DataModel> getEmployeeCommissionsDataForCashUpView(int pUserID, List<int> pCashUpIDs, int pRevenueCentreID, List<string> pTerminalNos)
        {
            DataModel DataModel = new DataModel();
            // The single user is wrapped in a list to fit getCashupStrInclAltered.
            string CashupStr = " AND " + getCashupStrInclAltered(pCashUpIDs, new List<int> { pUserID }, pRevenueCentreID, pTerminalNos);
            if (pCashUpIDs != null && pCashUpIDs.Count > 0) //Do not create temporary commissions if a pDateFrom and pDateTo is used
                DataModel = await getEmployeeCommissionsDataForCashUpView(CashupStr + " AND (SdTransactions.PosTabID IS NULL OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND SdTransactions.AccountID IS NULL)))");
            // Returns either the query result or the new DataModel created at the start.
            return DataModel;
        }

        /// <summary>
        /// Builds the employee commission query from a finished fragment.
        /// </summary>
        static async private Task<DataModel> getEmployeeCommissionsDataForCashUpView(string pCashupWhereStr)
        {
            string SelectStr = "";
            string ExpenseStr = "";
            SelectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)" +
                        " As Expense, ";

            // Keeps only the CC commission earned, POS commission earned and commission redeemed
            // types.
            ExpenseStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND " +
                "((SdTransactions.ExpenseTypeID  IN (" + ((int)ExpenseTypeConsts.CommissionEarned_CC) + "," + ((int)ExpenseTypeConsts.CommissionEarned_POS) + "," + ((int)ExpenseTypeConsts.CommissionRedeemed) + "))" +
                ")" + pCashupWhereStr;

            ExpenseStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID,"
                + " SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID"
                + ",SdTransactions.ChargedByUserID";
            ExpenseStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

            // No bank date, payment or category columns for commissions.
            return await cashupDetails(SelectStr, ExpenseStr,"","","",false);
        }
        #endregion
        #region PAYMENTS OTHER COUNTRIES
        /// <summary>
        /// Get Payment data for Cashonhand screen.
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <param name="pCashUpIDs"></param>
        /// <param name="pPosted"></param>
        /// <param name="pPaymentTypeID"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        static async private Task<DataModel> getPaymentDataForCashOnHandScreen(List<int> pUserIDs, List<int> pCashUpIDs, bool pPosted, paymentTranType pPaymentTypeID, int pRevenueCentreID, List<string> pTerminalNos)
        {
            try
            {
                // The fragment gets " AND " in front because cashupPaymentsForOnHandScreen starts
                // the condition with its own payment test.
                return await cashupPaymentsForOnHandScreen(" AND " + getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos), pPosted, pPaymentTypeID);
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Builds the on-hand payment condition, narrowed to one payment group by pPaymentTypeID.
        /// </summary>
        static async private Task<DataModel> cashupPaymentsForOnHandScreen(string pCashupWhereStr, bool pPosted, paymentTranType pPaymentTypeID)
        {
            string SelectStr = "";
            string ExpenseStr = "";
            string SelectBankDateStr = "";
            string SelectPaymentsStr = "";

            // Shows the payment type name. If there is no payment type or no matching name, it
            // falls back to the expense type name.
            SelectStr = "isnull((SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), " +
                        "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)) AS Payment, ";
            // Extra select snippets: BankDate, and the payment type's ID, name, description and
            // ShowRefund flag.
            SelectBankDateStr = ",SdTransactions.BankDate";
            SelectPaymentsStr = ",SdTransactions.PaymentTypeID,(SELECT Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID),(SELECT Description FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID),(SELECT ShowRefund FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID)";

            // Unposted rows need a payment type, or an expense type in the list from
            // GetExpensePayments. That list is placed right after IN, so it must be a
            // parenthesised SQL list. Posted rows need a payment type, a tab, and a reservation or
            // account link, so rows that are expenses only are never posted.
            if (pPosted == false)
                ExpenseStr = " (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN "
                    + SdlExpenseType.GetExpensePayments() + "))" + pCashupWhereStr;
            else
                ExpenseStr = "(SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID "
                    + "FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)"
                    + " IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.ReservationID"
                    + " IS NOT NULL OR SdTransactions.AccountID IS NOT NULL))))" + pCashupWhereStr;

            // A zero pPaymentTypeID selects cash only. CreditCard also covers CPCreditCard.
            // Transfer covers transfer, direct billed and Mastercard transfers, plus rows whose
            // expense type is Transfer. OtherTotalPayments uses NOT IN, which in SQL also drops
            // rows with a null PaymentTypeID. Any other value adds no filter.
            if (pPaymentTypeID == 0)
                ExpenseStr = ExpenseStr + "AND ((SdTransactions.PaymentTypeID=" + ((int)paymentTranType.CashPayments) + "))";
            else if (pPaymentTypeID == paymentTranType.PayoutPayments)
                ExpenseStr = ExpenseStr + "AND ((SdTransactions.PaymentTypeID IN (" + ((int)paymentTranType.PayoutPayments) + ")))";
            else if (pPaymentTypeID == paymentTranType.CreditCard)
                ExpenseStr = ExpenseStr + "AND ((SdTransactions.PaymentTypeID IN (" + ((int)paymentTranType.CreditCard) + "," + ((int)paymentTranType.CPCreditCard) + ")))";
            else if (pPaymentTypeID == paymentTranType.Transfer)
                ExpenseStr = ExpenseStr + "AND ((SdTransactions.PaymentTypeID IN (" + ((int)paymentTranType.Transfer) + ","
                    + ((int)paymentTranType.DirectBilled) + "," + ((int)paymentTranType.MastercardTransfers) + ")) OR (SdTransactions.ExpenseTypeID IN ("
                    + ((int)ExpenseTypeConsts.Transfer) + ")))";
            else if (pPaymentTypeID == paymentTranType.OtherTotalPayments)
                ExpenseStr = ExpenseStr + "AND (SdTransactions.PaymentTypeID NOT IN (" + ((int)paymentTranType.CashPayments) + ","
                    + ((int)paymentTranType.CreditCard) + "," + ((int)paymentTranType.CPCreditCard) + "," + ((int)paymentTranType.ChequePayments) + "," + ((int)paymentTranType.PayoutPayments) + "))";

            // BankDate and PaymentTypeID are grouped, so the BankDate column and the payment-type
            // subqueries passed on can be selected without an aggregate.
            ExpenseStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, "
                + "SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate"
                + ",SdTransactions.ChargedByUserID,SdTransactions.PaymentTypeID";
            ExpenseStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

            // Passes the bank date and payment snippets; category defaults are used.
            return await cashupDetails(SelectStr, ExpenseStr, SelectBankDateStr, SelectPaymentsStr);
        }

        #endregion

        #region PAYMENTS SA 
        /// <summary>
        /// Get Payment data for CashUp View
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <param name="pCashUpIDs"></param>
        /// <param name="pPosted"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pTerminalNos"></param>
        /// <returns></returns>
        static async private Task<DataModel> getPaymentDataForCashUpView(List<int> pUserIDs, List<int> pCashUpIDs, bool pPosted, int pRevenueCentreID, List<string> pTerminalNos, bool pIsRefund)
        {
            try
            {
                // The fragment gets " AND " in front because cashupPayments starts with its own
                // payment test; exceptions are rethrown unchanged below.
                return await cashupPayments(" AND " + getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos), pPosted, pIsRefund);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the payment condition, split into refund and non-refund types by the ShowRefund
        /// flag.
        /// </summary>
        static async private Task<DataModel> cashupPayments(string pCashupWhereStr, bool pPosted, bool pIsRefund)
        {
            string SelectStr = "";
            string ExpenseStr = "";
            string SelectBankDateStr = "";
            string SelectPaymentsStr = "";

            SelectStr = "isnull((SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), " +
                        "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)) AS Payment, ";
            SelectBankDateStr = ",SdTransactions.BankDate";
            SelectPaymentsStr = ",SdTransactions.PaymentTypeID,(SELECT Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID),(SELECT Description FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID),(SELECT ShowRefund FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID)";

            // Same posted and unposted split as the on-hand screen.
            if (pPosted == false)
                ExpenseStr = " (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN "
                    + SdlExpenseType.GetExpensePayments() + "))" + pCashupWhereStr;
            else
                ExpenseStr = "(SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID "
                    + "FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)"
                    + " IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.ReservationID"
                    + " IS NOT NULL OR SdTransactions.AccountID IS NOT NULL))))" + pCashupWhereStr;

            // Requiring a payment type drops the expense-only rows that the unposted branch would
            // allow. The refund test below keeps ShowRefund 0 or 1; a null flag or a missing
            // payment type matches neither, so those rows appear in neither list.
            ExpenseStr = ExpenseStr + "AND SdTransactions.PaymentTypeID IS NOT NULL";
            //Get ShowRefund from the payment type table rather than the payment type name
            if (!pIsRefund)
                ExpenseStr += " AND (SELECT ShowRefund FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID) = 0";
            else
                ExpenseStr += " AND (SELECT ShowRefund FROM GarletorPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = SdTransactions.PaymentTypeID) = 1";

            // Grouping matches the on-hand screen so the same bank date and payment columns can be
            // selected.
            ExpenseStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective,"
                        + " SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, "
                        + "SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate"
                        + ",SdTransactions.ChargedByUserID,SdTransactions.PaymentTypeID";
            ExpenseStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

            // The results are ordered by user, payment type and expense type.
            return await cashupDetails(SelectStr, ExpenseStr, SelectBankDateStr, SelectPaymentsStr);
        }

        #endregion
        #region COMMON CASHUP

        /// <summary>
        /// Shared entry for every section; the defaults give empty bank date, payment and category
        /// snippets to callers that leave them out.
        /// </summary>
        static async private Task<DataModel> cashupDetails(string pSelectStr, string pWhereStr, string pBankDateStr = "", string pPaymentsStr = "", string pChargesCategoryString = "",
            bool pAddChargesCategorySQL = false)
        {
            // Forwards all arguments to cashupMainDetails, with false as its fifth argument.
            return await cashupMainDetails(pSelectStr, pWhereStr, pBankDateStr, pPaymentsStr, false, pChargesCategoryString, pAddChargesCategorySQL);
        }

        #endregion
        #endregion
    }
}
