/*
 * Builds the data for a web page that maps products, categories, sub-categories, levies, payment
 * types and expense types to general-ledger accounts, along with the account choices for its
 * drop-downs. The constructor loads the stored GL code records into mGLCodes while it builds the
 * table, then reuses those records for the combo lists, so the table must be built first.
 * GetCodeInfo makes each table row: it finds the matching stored record through getGLCode and,
 * when no account type is stored, fills in a default for Pastel or Xero. DoSort then arranges the
 * rows into fixed groups keyed by their RowFilter value.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{

    /// <summary>
    /// The constructor fills the inherited TableData and ComboItems properties once; nothing in
    /// this class rebuilds them later.
    /// </summary>
    public class GarletorGLCodesWeb : SdlGLCodesWebModel
    {
        /// <summary>
        /// Every stored GL code record, loaded by getTableData. getGLCode searches it for each row
        /// and getComboItems turns it into extra account choices. It stays empty until getTableData
        /// has run.
        /// </summary>
        private List<SdlGLCodeModel> mGLCodes = new List<SdlGLCodeModel>();
        /// <summary>
        /// Blank record that getGLCode returns whenever no stored record matches, so GetCodeInfo
        /// never reads a null. All unmatched rows share this one instance, and the code here only
        /// reads it.
        /// </summary>
        private SdlGLCodeModel mNewGLCode = new SdlGLCodeModel();

        /// <summary>
        /// pXeroAccounts may be null; the constructor only passes it on to getComboItems.
        /// </summary>
        public GarletorGLCodesWeb(List<XeroAccount> pXeroAccounts)
        {
            // Blocks on the async load through .Result, so any failure inside it surfaces here
            // wrapped in an AggregateException. This line must come before the next one because it
            // fills mGLCodes, which getComboItems reads.
            TableData = getTableData().Result;
            ComboItems = getComboItems(pXeroAccounts);
        }

        /// <summary>
        /// Builds one row per item that can be mapped. Each row is tagged with GLType (1 product, 2
        /// levy, 3 payment, 4 expense, 5 category, 6 sub-category) and with RowFilter, the group
        /// key that DoSort orders by.
        /// </summary>
        async Task<List<GLCodesTableRow>> getTableData()
        {
            List<GLCodesTableRow> lRow = new List<GLCodesTableRow>();
            bool lUsesStock = false;
            bool lUsesPurchasing = false;
            bool lUsesRewards = false;
            (_, lUsesStock, lUsesPurchasing, lUsesRewards) = await SdlGLCode.CheckAccountingExported();
            var lProducts = await SdhProduct.LoadAllForGLCodes(lUsesStock, lUsesPurchasing, lUsesRewards);
            // Loads every stored GL code record, which GetCodeInfo searches for each row below and
            // getComboItems reuses afterwards.
            mGLCodes = await SdlGLCode.loadall("");

            // Category and sub-category IDs that already have a sales row, so each gets at most
            // one. Both branches of the loop share these lists, so a category gets RowFilter 6 or
            // 7 depending on whether a keyboard item or another kind of product reaches it first.
            List<int> lCatIDs = new List<int>();
            List<int> lSubCatIDs = new List<int>();

            foreach (SdhProductModel lProduct in lProducts)
            {
                // Keyboard items (RowFilter 2) need transactions, or must be active and not
                // flagged NeverSold. Other products (RowFilter 1) need only transactions or active
                // status.
                if (lProduct.ProductTypeType == ProductTypeTypes.KeyboardItem)
                {
                    if (lProduct.TransExist || (lProduct.IsActive && lProduct.NeverSold == false))
                    {
                        // Only the product ID is positive, so getGLCode matches on ProductID and
                        // any default account type is Sales.
                        GLCodesTableRow lCode = GetCodeInfo(lProduct.ProductID, -1, -1, -1, -1, -1, -1, -1, -1);
                        lCode.Name = lProduct.Name;
                        lCode.GLType = 1;
                        lCode.ID = lProduct.ProductID;
                        lCode.CategoryID = lProduct.ProductTypeID;
                        lCode.SubCategoryID = lProduct.SubCategoryID;
                        lCode.RowFilter = 2;
                        lCode.ProductTypeName = lProduct.ProductTypeName;
                        lRow.Add(lCode);

                        // A category row needs transactions on this product or an active category.
                        // If the first product of a category fails that test, a later product of
                        // the same category can still add the row.
                        if (lProduct.TransExist || lProduct.ProductTypeActive)
                        {
                            if (!lCatIDs.Contains(lProduct.ProductTypeID))
                            {
                                lCatIDs.Add(lProduct.ProductTypeID);

                                lCode = GetCodeInfo(-1, -1, -1, -1, -1, lProduct.ProductTypeID, -1, -1, -1);
                                lCode.Name = lProduct.ProductTypeName;
                                lCode.GLType = 5;
                                lCode.ID = lProduct.ProductTypeID;
                                lCode.RowFilter = 6;
                                lCode.ProductTypeName = lProduct.ProductTypeName;
                                lRow.Add(lCode);
                            }
                        }
                        // Sub-category rows come only from keyboard items with a positive
                        // SubCategoryID. A sub-category row can be added even when its category
                        // row was not, but DoSortCategories then drops it.
                        if (lProduct.SubCategoryID > 0)
                        {
                            if (lProduct.TransExist || lProduct.SubCategoryActive)
                            {
                                if (!lSubCatIDs.Contains(lProduct.SubCategoryID))
                                {
                                    lSubCatIDs.Add(lProduct.SubCategoryID);

                                    lCode = GetCodeInfo(-1, -1, -1, -1, -1, -1, lProduct.SubCategoryID, -1, -1);
                                    lCode.Name = lProduct.SubCategoryName;
                                    lCode.GLType = 6;
                                    lCode.ID = lProduct.SubCategoryID;
                                    lCode.CategoryID = lProduct.ProductTypeID;
                                    lCode.RowFilter = 9;
                                    lCode.ProductTypeName = lProduct.ProductTypeName;
                                    lRow.Add(lCode);
                                }
                            }
                        }

                    }
                }
                else
                {
                    if (lProduct.TransExist || lProduct.IsActive)
                    {
                        GLCodesTableRow lCode = GetCodeInfo(lProduct.ProductID, -1, -1, -1, -1, -1, -1, -1, -1);
                        lCode.Name = lProduct.Name;
                        lCode.GLType = 1;
                        lCode.ID = lProduct.ProductID;
                        lCode.CategoryID = lProduct.ProductTypeID;
                        lCode.SubCategoryID = lProduct.SubCategoryID;
                        // RowFilter 1 places these products in their own group in DoSort, apart
                        // from keyboard items.
                        lCode.RowFilter = 1;
                        lCode.ProductTypeName = lProduct.ProductTypeName;
                        lRow.Add(lCode);

                        if (lProduct.TransExist || lProduct.ProductTypeActive)
                        {
                            if (!lCatIDs.Contains(lProduct.ProductTypeID))
                            {
                                lCatIDs.Add(lProduct.ProductTypeID);

                                // Same category row as for keyboard items, but RowFilter 7 makes
                                // DoSort list it in the first, flat group with no sub-categories
                                // under it.
                                lCode = GetCodeInfo(-1, -1, -1, -1, -1, lProduct.ProductTypeID, -1, -1, -1);
                                lCode.Name = lProduct.ProductTypeName;
                                lCode.GLType = 5;
                                lCode.ID = lProduct.ProductTypeID;
                                lCode.RowFilter = 7;
                                lCode.ProductTypeName = lProduct.ProductTypeName;
                                lRow.Add(lCode);
                            }
                        }
                    }
                }
            }

            // All purchase rows are skipped when the venue has PastelExludeSuppliersGRVs set. The
            // ID lists are reset so that purchase categories and sub-categories are tracked apart
            // from the sales rows above; each ID can appear once as a sales row and once as a
            // purchase row.
            if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                lCatIDs = new List<int>();
                lSubCatIDs = new List<int>();

                foreach (SdhProductModel lProduct in lProducts)
                {
                    // Only products with ID 1000 or more are considered here, and of those only
                    // keyboard items produce purchase rows.
                    if (lProduct.ProductID >= 1000)
                    {
                        if (lProduct.Purchased || (lProduct.IsActive && lProduct.CanBePurchased))
                        {
                            if (lProduct.ProductTypeType == ProductTypeTypes.KeyboardItem)
                            {
                                // The product ID goes in the purchase slot, so getGLCode matches
                                // on Purchase_ProductID. Any default type is then Cost of Sales
                                // for Pastel or Direct Costs for Xero.
                                GLCodesTableRow lCode = GetCodeInfo(-1, -1, -1, -1, lProduct.ProductID, -1, -1, -1, -1);
                                lCode.Name = lProduct.Name + " (Purchases)";
                                lCode.GLType = 1;
                                lCode.ID = lProduct.ProductID;
                                lCode.CategoryID = lProduct.ProductTypeID;
                                lCode.SubCategoryID = lProduct.SubCategoryID;
                                lCode.RowFilter = 5;
                                lCode.ProductTypeName = lProduct.ProductTypeName;
                                lRow.Add(lCode);

                                if (lProduct.Purchased || lProduct.ProductTypeActive)
                                {
                                    if (!lCatIDs.Contains(lProduct.ProductTypeID))
                                    {
                                        lCatIDs.Add(lProduct.ProductTypeID);

                                        // Matched on Purchase_CategoryID. Here ProductTypeName
                                        // also gets a " - Purchases" suffix, which the purchase
                                        // sub-category row below does not.
                                        lCode = GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, lProduct.ProductTypeID, -1);
                                        lCode.Name = lProduct.ProductTypeName + " (Purchases)";
                                        lCode.GLType = 5;
                                        lCode.ID = lProduct.ProductTypeID;
                                        lCode.RowFilter = 8;
                                        lCode.ProductTypeName = lProduct.ProductTypeName + " - Purchases";
                                        lRow.Add(lCode);
                                    }
                                }

                                if (lProduct.SubCategoryID > 0)
                                {
                                    if (lProduct.Purchased || lProduct.SubCategoryActive)
                                    {
                                        if (!lSubCatIDs.Contains(lProduct.SubCategoryID))
                                        {
                                            lSubCatIDs.Add(lProduct.SubCategoryID);

                                            lCode = GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, -1, lProduct.SubCategoryID);
                                            lCode.Name = lProduct.SubCategoryName + " (Purchases)";
                                            lCode.GLType = 6;
                                            lCode.ID = lProduct.SubCategoryID;
                                            lCode.CategoryID = lProduct.ProductTypeID;
                                            lCode.RowFilter = 10;
                                            lCode.ProductTypeName = lProduct.ProductTypeName;
                                            lRow.Add(lCode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Levies share RowFilter 2 with keyboard items; DoSort separates the two by GLType.
            foreach (LevyInfo lLevy in await SdhLevies.LoadAllForGLCodes())
            {
                if (lLevy.mTransExist || lLevy.mIsActive)
                {
                    GLCodesTableRow lCode = GetCodeInfo(-1, -1, -1, lLevy.mLevyID, -1, -1, -1, -1, -1);
                    lCode.Name = lLevy.mName;
                    lCode.GLType = 2;
                    lCode.ID = lLevy.mLevyID;
                    lCode.RowFilter = 2;
                    lRow.Add(lCode);
                }
            }

            // Payment types flagged ShowAsRefund get RowFilter 11, so DoSort lists them before
            // ordinary payments (3).
            foreach (SdlPaymentTypeModel lPayment in await SdlPaymentType.LoadAllForGLCodes(lUsesStock, lUsesPurchasing, lUsesRewards))
            {
                if (lPayment.TransExist || lPayment.IsActive)
                {
                    GLCodesTableRow lCode = GetCodeInfo(-1, lPayment.PaymentTypeID, -1, -1, -1, -1, -1, -1, -1);
                    lCode.Name = lPayment.Name;
                    lCode.GLType = 3;
                    lCode.ID = lPayment.PaymentTypeID;
                    lCode.RowFilter = lPayment.ShowAsRefund ? 11 : 3;
                    lRow.Add(lCode);
                }
            }

            // Each qualifying expense type gets one row, RowFilter 4, matched on ExpenseTypeID.
            foreach (SdlExpenseTypeModel lExpense in await SdlExpenseType.LoadAllForGLCodes(lUsesStock, lUsesPurchasing, lUsesRewards))
            {
                if (lExpense.TransExist || lExpense.IsActive)
                {
                    GLCodesTableRow lCode = GetCodeInfo(-1, -1, lExpense.ExpenseTypeID, -1, -1, -1, -1, -1, -1);
                    lCode.Name = lExpense.Name;
                    lCode.GLType = 4;
                    lCode.ID = lExpense.ExpenseTypeID;
                    lCode.RowFilter = 4;
                    lRow.Add(lCode);
                }
            }

            // Rows are returned in DoSort's group order, not in the order they were built.
            lRow = DoSort(lRow);
            return lRow;
        }

        /// <summary>
        /// Joins the rows in a fixed group order: non-keyboard categories (7), keyboard categories
        /// with their sub-categories (6, 9), non-keyboard products (1), keyboard items then levies
        /// (2), expenses (4), refund payments (11), other payments (3), purchase categories with
        /// their sub-categories (8, 10), purchase products (5). Each group is sorted by Name except
        /// the category groups. A row whose RowFilter is none of these values is left out of the
        /// result.
        /// </summary>
        public static List<GLCodesTableRow> DoSort(List<GLCodesTableRow> pRows)
        {
            List<GLCodesTableRow> lRows = new List<GLCodesTableRow>();

            lRows.AddRange(pRows.Where(R => R.RowFilter == 7).ToList().OrderBy(R => R.Name));
            lRows.AddRange(DoSortCategories(pRows.Where(R => R.RowFilter == 6 || R.RowFilter == 9).ToList()));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 1).ToList().OrderBy(R => R.Name)));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 2 && R.GLType == 1).ToList().OrderBy(R => R.Name)));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 2 && R.GLType == 2).ToList().OrderBy(R => R.Name)));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 4).ToList().OrderBy(R => R.Name)));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 11).ToList().OrderBy(R => R.Name)));
            lRows.AddRange((pRows.Where(R => R.RowFilter == 3).ToList().OrderBy(R => R.Name)));
            lRows.AddRange(DoSortCategories(pRows.Where(R => R.RowFilter == 8 || R.RowFilter == 10).ToList()));
            lRows.AddRange(pRows.Where(R => R.RowFilter == 5).ToList().OrderBy(R => R.Name));

            return lRows;
        }

        /// <summary>
        /// Lists each category row (GLType 5) followed by the sub-category rows (GLType 6) whose
        /// CategoryID equals its ID. For example, categories Bar (ID 3) and Food (ID 1) with
        /// sub-categories Wine (3), Beer (3) and Hot (1) give Bar, Beer, Wine, Food, Hot.
        /// Sub-categories with no matching category row are dropped, and an input with no category
        /// rows yields an empty list.
        /// </summary>
        private static List<GLCodesTableRow> DoSortCategories(List<GLCodesTableRow> pRows)
        {
            List<GLCodesTableRow> lRows = new List<GLCodesTableRow>();

            // The descending RowFilter sort matters only when categories with different RowFilter
            // values are passed together. DoSort passes one category value per call, so Name
            // decides the order.
            List<GLCodesTableRow> lCategories = pRows.Where(R => R.GLType == 5).OrderByDescending(R => R.RowFilter).ThenBy(R => R.Name).ToList();
            if (!lCategories.ListIsNullOrEmpty())
            {
                List<GLCodesTableRow> lSubCategories = pRows.Where(R => R.GLType == 6).OrderBy(R => R.Name).ToList();

                for (int i = 0; i < lCategories.Count; i++)
                {
                    lRows.Add(lCategories[i]);

                    if (!lSubCategories.ListIsNullOrEmpty())
                    {
                        for (int j = 0; j < lSubCategories.Count; j++)
                        {
                            if (lCategories[i].ID == lSubCategories[j].CategoryID)
                            {
                                lRows.Add(lSubCategories[j]);
                            }
                        }
                    }
                }
            }
            return lRows;
        }

        /// <summary>
        /// Expects one positive ID with the rest -1. It picks the stored record, copies its account
        /// fields into a new row and, when the record has no account type, derives one from which
        /// ID is positive and the venue's accounting system. The ID checks are separate ifs, so if
        /// several IDs were positive, the last matching check would win.
        /// </summary>
        public GLCodesTableRow GetCodeInfo(int pProductID, int pPaymentID, int pExpenseID, int pLevyID, int pPurchase_ProductID, int pCategoryID, int pSubCategoryID, int pPurchCategoryID, int pPurchSubCategoryID)
        {
            SdlGLCodeModel lGLCode = getGLCode(pProductID, pPaymentID, pExpenseID, pLevyID, pPurchase_ProductID, pCategoryID, pSubCategoryID, pPurchCategoryID, pPurchSubCategoryID);

            GLCodesTableRow lRow = new GLCodesTableRow();
            // These start at -1; each caller in getTableData sets ID and the category fields it
            // needs afterwards.
            lRow.PosRevenueID = -1;
            lRow.CategoryID = -1;
            lRow.SubCategoryID = -1;
            // For the blank fallback or records that are not products, ID keeps its default; every
            // caller in getTableData sets ID afterwards anyway.
            if (lGLCode.ProductID > 0)
            {
                lRow.ID = lGLCode.ProductID;
            }
            lRow.GLAccount = lGLCode.GLAccount;
            lRow.GLAccountDescription = lGLCode.GLAccountDescription;

            // Xero rows carry the record's GUID and other systems its Pastel ID. An empty GUID or
            // a negative Pastel ID becomes an empty string.
            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero)
            {
                lRow.InternalGUID = lGLCode.InternalGUID != Guid.Empty ? lGLCode.InternalGUID.ToString() : "";
            }
            else
            {
                lRow.GLPastelID = (lGLCode.GLPastelID >= 0) ? lGLCode.GLPastelID.ToString() : "";
            }

            lRow.DefaultAccount = lGLCode.DefaultAccount;

            lRow.GenerateReversal = lGLCode.GenerateReversal;
            lRow.ReverseAccount = lGLCode.ReverseAccount;
            lRow.GLAccountType = lGLCode.GLAccountType;
            lRow.GLAccountTypeID = lGLCode.GLAccountTypeID;
            lRow.RefundBankCtrlID = lGLCode.RefundBankCtrlID;
            lRow.RefundBankCtrl = lGLCode.RefundBankCtrl;

            // Defaults apply only when no account type is stored. For Pastel and other systems a
            // stored type is kept as is; Xero adjusts it in the else branch.
            if (string.IsNullOrEmpty(lRow.GLAccountType))
            {
                if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Pastel)
                {
                    // Sales-side items default to Sales and purchase items to Cost of Sales.
                    if (pProductID > 0 || pLevyID > 0 || pCategoryID > 0 || pSubCategoryID > 0)
                    {
                        lRow.GLAccountType = "Sales";
                    }
                    if (pPurchase_ProductID > 0 || pPurchCategoryID > 0 || pPurchSubCategoryID > 0)
                    {
                        lRow.GLAccountType = "Cost of Sales";
                    }
                    if (pPaymentID > 0)
                    {
                        // Payment type 31 and refund types default to a liability account; every
                        // other payment type defaults to Bank.
                        if (pPaymentID == 31 || SdlPaymentType.IsRefund(pPaymentID))
                        {
                            lRow.GLAccountType = "Current Liabilities";
                        }
                        else
                        {
                            lRow.GLAccountType = "Bank";
                        }
                    }
                    if (pExpenseID > 0)
                    {
                        // Tips, CashDeposit and Norbeno get fixed types; any other expense type
                        // defaults to Sales.
                        switch (pExpenseID)
                        {
                            case ((int)ExpenseTypeConsts.Tips):
                                {
                                    lRow.GLAccountType = "Cost of Sales";
                                }
                                break;

                            case ((int)ExpenseTypeConsts.CashDeposit):
                                {
                                    lRow.GLAccountType = "Bank";
                                }
                                break;

                            case ((int)ExpenseTypeConsts.Norbeno):
                                {
                                    lRow.GLAccountType = "Current Liabilities";
                                }
                                break;

                            default:
                                {
                                    lRow.GLAccountType = "Sales";
                                }
                                break;
                        }
                    }
                }
                else if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero)
                {
                    // Mirrors the Pastel rules with Xero labels: Direct Costs instead of Cost of
                    // Sales and the singular Current Liability. It adds payment type 20 as Expense
                    // and four cash-like expense types (CashDeposit, PettyCash, PDQUpfront,
                    // AutoTendered) as Bank.
                    if (pProductID > 0 || pLevyID > 0 || pCategoryID > 0 || pSubCategoryID > 0)
                    {
                        lRow.GLAccountType = "Sales";
                    }
                    if (pPurchase_ProductID > 0 || pPurchCategoryID > 0 || pPurchSubCategoryID > 0)
                    {
                        lRow.GLAccountType = "Direct Costs";
                    }
                    if (pPaymentID > 0)
                    {
                        if (pPaymentID == 31 || SdlPaymentType.IsRefund(pPaymentID))
                        {
                            lRow.GLAccountType = "Current Liability";
                        }
                        else if (pPaymentID == 20)
                        {
                            lRow.GLAccountType = "Expense";
                        }
                        else
                        {
                            lRow.GLAccountType = "Bank";
                        }
                    }
                    if (pExpenseID > 0)
                    {
                        switch (pExpenseID)
                        {
                            case ((int)ExpenseTypeConsts.Tips):
                                {
                                    lRow.GLAccountType = "Expense";
                                }
                                break;

                            case ((int)ExpenseTypeConsts.Norbeno):
                                {
                                    lRow.GLAccountType = "Current Liability";
                                }
                                break;

                            default:
                                {
                                    if (pExpenseID == ((int)ExpenseTypeConsts.CashDeposit) || pExpenseID == ((int)ExpenseTypeConsts.PettyCash) || pExpenseID == ((int)ExpenseTypeConsts.PDQUpfront) || pExpenseID == ((int)ExpenseTypeConsts.AutoTendered))
                                    {
                                        lRow.GLAccountType = "Bank";
                                    }
                                    else
                                    {
                                        lRow.GLAccountType = "Sales";
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                // A stored type is normalised for Xero only; the value is non-empty here, so
                // ToLower is safe.
                if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Xero)
                {
                    // The comparison lower-cases the stored value, so "BANK" and "Bank" match
                    // alike.
                    if (lRow.GLAccountType.ToLower() == "bank")
                    {
                        // An expense row stored as Bank is re-derived with the same expense rules
                        // as the defaults, so only the four cash-like expense types stay Bank.
                        if (pPaymentID <= 0 && pExpenseID > 0)
                        {
                            switch (pExpenseID)
                            {
                                case ((int)ExpenseTypeConsts.Tips):
                                    {
                                        lRow.GLAccountType = "Expense";
                                    }
                                    break;

                                case ((int)ExpenseTypeConsts.Norbeno):
                                    {
                                        lRow.GLAccountType = "Current Liability";
                                    }
                                    break;

                                default:
                                    {
                                        if (pExpenseID == ((int)ExpenseTypeConsts.CashDeposit) || pExpenseID == ((int)ExpenseTypeConsts.PettyCash) || pExpenseID == ((int)ExpenseTypeConsts.PDQUpfront) || pExpenseID == ((int)ExpenseTypeConsts.AutoTendered))
                                        {
                                            lRow.GLAccountType = "Bank";
                                        }
                                        else
                                        {
                                            lRow.GLAccountType = "Sales";
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Otherwise the row is a payment or neither kind. Rows that are not
                            // payments (such as products), payment 31 and refund types stored as
                            // Bank become Current Liability, payment 20 becomes Expense, and any
                            // other payment stays Bank.
                            if (pPaymentID <= 0 || pPaymentID == 31 || SdlPaymentType.IsRefund(pPaymentID))
                            {
                                lRow.GLAccountType = "Current Liability";
                            }
                            else if (pPaymentID == 20)
                            {
                                lRow.GLAccountType = "Expense";
                            }
                        }
                    }
                    else if (pExpenseID > 0)
                    {
                        // A non-Bank stored type on one of the four cash-like expense types is
                        // forced to Bank.
                        if (pExpenseID == ((int)ExpenseTypeConsts.CashDeposit) || pExpenseID == ((int)ExpenseTypeConsts.PettyCash) || pExpenseID == ((int)ExpenseTypeConsts.PDQUpfront) || pExpenseID == ((int)ExpenseTypeConsts.AutoTendered))
                        {
                            lRow.GLAccountType = "Bank";
                        }
                    }

                    // These renames run after the Bank checks and turn Pastel-style labels into
                    // Xero ones; for example, a stored "Cost of Sales" on a purchase row becomes
                    // Direct Costs.
                    if (lRow.GLAccountType.ToLower() == "current")
                    {
                        lRow.GLAccountType = "Current Asset";
                    }

                    if (lRow.GLAccountType.ToLower() == "cost of sales")
                    {
                        lRow.GLAccountType = "Direct Costs";
                    }
                }
            }
            return lRow;
        }

        /// <summary>
        /// Starts from the blank record. For each positive ID, it replaces the candidate with the
        /// first stored record whose matching field equals that ID; later checks override earlier
        /// ones. List.Find yields null when nothing matches, so the final check returns the blank
        /// record instead. When every ID is -1, no search runs and the blank record comes back.
        /// </summary>
        private SdlGLCodeModel getGLCode(int pProductID, int pPaymentID, int pExpenseID, int pLevyID, int pPurchase_ProductID, int pCategoryID, int pSubCategoryID, int pPurchCategoryID, int pPurchSubCategoryID)
        {
            SdlGLCodeModel lGLCode = mNewGLCode;

            if (pProductID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.ProductID == pProductID);
            }

            if (pCategoryID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.CategoryID == pCategoryID);
            }

            if (pPurchCategoryID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.Purchase_CategoryID == pPurchCategoryID);
            }

            if (pSubCategoryID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.SubCategoryID == pSubCategoryID);
            }

            if (pPurchSubCategoryID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.Purchase_SubCategoryID == pPurchSubCategoryID);
            }

            if (pPaymentID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.PaymentTypeID == pPaymentID);
            }

            if (pExpenseID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.ExpenseTypeID == pExpenseID);
            }

            if (pLevyID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.LevyID == pLevyID);
            }

            if (pPurchase_ProductID > 0)
            {
                lGLCode = mGLCodes.Find(G => G.Purchase_ProductID == pPurchase_ProductID);
            }

            if (lGLCode != null)
            {
                return lGLCode;
            }
            else
            {
                return mNewGLCode;
            }
        }

        /// <summary>
        /// Builds the account code and description drop-down lists from the supplied Xero accounts
        /// plus every account used by a stored GL code. Each list is deduplicated and sorted on its
        /// own, so a code and a description at the same index need not belong together.
        /// </summary>
        private GLAccountCombos getComboItems(List<XeroAccount> pXeroAccounts = null)
        {
            GLAccountCombos lCombos = new GLAccountCombos();
            lCombos.Codes = new List<string>();
            lCombos.Descriptions = new List<string>();

            List<XeroAccount> lXeroAccounts = new List<XeroAccount>();
            // When a list is passed, lXeroAccounts is that same object, so stored accounts
            // appended below also appear in the caller's list.
            if (!(pXeroAccounts is null))
                lXeroAccounts = pXeroAccounts;

            try
            {
                // Reads mGLCodes, so getTableData must have run first; with no stored codes, only
                // the supplied accounts are used.
                if (!GarletorCache.ListIsNullOrEmpty(mGLCodes))
                {
                    for (int i = 0; i < mGLCodes.Count; i++)
                    {
                        // A stored account is appended unless some account has its code and some
                        // account, not necessarily the same one, has its description. For example,
                        // if code 200 exists under another name and the description exists
                        // elsewhere, nothing is added.
                        if (lXeroAccounts.ListIsNullOrEmpty() || (!lXeroAccounts.Any(A => A.Code == mGLCodes[i].GLAccount) || !lXeroAccounts.Any(A => A.Name == mGLCodes[i].GLAccountDescription)))
                        {
                            lXeroAccounts.Add(new XeroAccount { Code = mGLCodes[i].GLAccount, Name = mGLCodes[i].GLAccountDescription });
                        }
                    }
                }

                if (!GarletorCache.ListIsNullOrEmpty(lXeroAccounts))
                {
                    for (int i = 0; i < lXeroAccounts.Count; i++)
                    {
                        // Codes and descriptions are deduplicated separately; two accounts with
                        // one shared name give two code entries but one description entry.
                        if (!lCombos.Codes.Contains(lXeroAccounts[i].Code))
                        {
                            lCombos.Codes.Add(lXeroAccounts[i].Code);
                        }
                        if (!lCombos.Descriptions.Contains(lXeroAccounts[i].Name))
                        {
                            lCombos.Descriptions.Add(lXeroAccounts[i].Name);
                        }
                    }
                }


                // An empty entry is added to both lists when missing. The default string sort
                // places it first.
                if (!lCombos.Codes.Contains(""))
                {
                    lCombos.Codes.Add("");
                }

                if (!lCombos.Descriptions.Contains(""))
                {
                    lCombos.Descriptions.Add("");
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged and swallowed. Whatever was collected before the failure
                // is still sorted and returned, and the empty entries may then be missing.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.EXCEPTION, "", Ex);
            }

            // Both lists are re-sorted with the default string comparer, independently of each
            // other.
            lCombos.Codes = lCombos.Codes.OrderBy(c => c).ToList();
            lCombos.Descriptions = lCombos.Descriptions.OrderBy(d => d).ToList();

            return lCombos;
        }
    }
}
