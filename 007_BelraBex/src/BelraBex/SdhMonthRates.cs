/*
 * Reads and writes per-month rate rows in the SdMonthRates table. Each row holds one rate name's
 * prices for a product or a product type, with each price column stored as a comma-separated
 * string of 31 values. Load runs the query with a caller-supplied filter, splits those strings
 * into the model's per-slot lists, and takes the model's rate name and package flag from the first
 * row. Save replaces one month of rows by deleting the matching ones and re-inserting the model's
 * entries in one transaction, then can push the result to child rates. AddNewProductRates walks
 * forward month by month, and for each month reloads it, appends a new entry and saves it, for the
 * rate name and each of its children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Runs the SdMonthRates query with pWhere appended verbatim, so pWhere must be a valid
        /// clause, such as a WHERE, that can stand before the ORDER BY. A null or empty pWhere
        /// returns a fresh model without touching the database. When DB is null, a handler is
        /// created here and disposed in finally; a supplied DB and pDBTran stay owned by the
        /// caller.
        /// </summary>
        private static async Task<SdhMonthRatesModel> Load(string pWhere, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            SdhMonthRatesModel model = new SdhMonthRatesModel();
            if (string.IsNullOrEmpty(pWhere)) return model;
            int month = 0;
            int year = 0;
            char[] delimiterChars = { ',' };
            Dictionary<string, string[]> ratesList = null;
            // mRateVals starts null and only add fills it, so a query with no rows leaves it null;
            // the check after the try allows for this with ?. .
            model.mRateVals = null;
            try
            {
                string sqlText = "SELECT MonthRateID,ProductID,ProductTypeID,VenueID,MonthVal,YearVal,RateType,RateNameID,IsActive,IsPackage,InvoiceDescription," +
                                     "Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp," +
                                     "Child3pp,Quantity,ChargeExtrasOn,SalesCategoryID,SalesSubCategoryID FROM SdMonthRates WITH (NOLOCK) " + pWhere;
                // Rows come back ordered by year, month, product type and product, so mRateVals
                // keeps that order and index 0 is the earliest month.
                sqlText += " ORDER BY YearVal,MonthVal,ProductTypeID,ProductID";
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(sqlText, pDBTran);
                DB.SetCommandTimeout(0);
                // @StartDate is bound to the current date so that a pWhere which refers to it
                // works; the built-in query text does not use it.
                DB.AddParameter("@StartDate", System.Data.DbType.DateTime, Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        model.Saved = true;
                        int monthRateID = await DB.SQLGetId(SQLdta, 0);
                        int prodID = await DB.SQLGetId(SQLdta, 1);
                        int prodTypeID = await DB.SQLGetId(SQLdta, 2);
                        byte rateType = SQLdta.GetByte(6);
                        // add receives zero for month and year here, and the real month and year
                        // are copied from the row just below. The entry being filled is whatever
                        // sits last in mRateVals after add returns.
                        model = add(model, prodID, prodTypeID, rateType, month, year);
                        /////////////////////////////////////Fill the values
                        SdhMonthRatesModel.kRateVals vals = model.mRateVals[model.mRateVals.Count - 1];
                        vals.mMonthRateID = monthRateID;
                        vals.mProductID = prodID;
                        vals.mProductTypeID = prodTypeID;
                        vals.mVenueID = await DB.SQLGetId(SQLdta, 3);
                        vals.mMonth = SQLdta.GetByte(4);
                        vals.mYear = SQLdta.GetInt16(5);
                        vals.mRateType = rateType;
                        vals.mRateNameID = await DB.SQLGetId(SQLdta, 7);
                        vals.mIsActive = SQLdta.GetBoolean(8);
                        vals.mIsPackage = SQLdta.GetBoolean(9);
                        vals.mInvoiceDescription = await DB.SQLGetString(SQLdta, 10);
                        // ChargeExtrasOn is kept as a one-item list, with a NULL column stored as
                        // 0.
                        vals.mChargeExtrasOn = new List<int>(1) { (await SQLdta.IsDBNullAsync(29) == true) ? 0 : SQLdta.GetInt32(29) };
                        vals.mSalesCategoryID = await DB.SQLGetId(SQLdta, 30);
                        vals.mSalesSubCategoryID = await DB.SQLGetId(SQLdta, 31);
                        // The edited copy is stored back at the same index so the scalar fields
                        // are kept even if kRateVals is a value type.
                        model.mRateVals[model.mRateVals.Count - 1] = vals;
                        // The dictionary is built on the first row only and then reused; every key
                        // is overwritten for each row, so no values carry over between rows.
                        if (ratesList == null)
                        {
                            ratesList = new Dictionary<string, string[]>
                            {
                                { "Adult1",new string[] { }},
                                { "Adult2",new string[] { }},
                                { "Adult3",new string[] { }},
                                { "Adult4",new string[] { }},
                                { "Adult5",new string[] { }},
                                { "Adult6",new string[] { }},
                                { "Adult7",new string[] { }},
                                { "Adult8",new string[] { }},
                                { "Adult9p",new string[] { }},
                                { "Child1",new string[] { }},
                                { "Child2",new string[] { }},
                                { "Child3",new string[] { }},
                                { "Unit",new string[] { }},
                                { "Adultpp",new string[] { }},
                                { "Child1pp",new string[] { }},
                                { "Child2pp",new string[] { }},
                                { "Child3pp",new string[] { }},
                                { "Quantity",new string[] { }}
                            };
                        }
                        // Each price column holds 31 comma-separated values; for example,
                        // "10.5,10.5,12,..." splits into one string per slot, with index 0 first.
                        ratesList["Adult1"] = (await DB.SQLGetString(SQLdta, 11)).Split(delimiterChars);
                        ratesList["Adult2"] = (await DB.SQLGetString(SQLdta, 12)).Split(delimiterChars);
                        ratesList["Adult3"] = (await DB.SQLGetString(SQLdta, 13)).Split(delimiterChars);
                        ratesList["Adult4"] = (await DB.SQLGetString(SQLdta, 14)).Split(delimiterChars);
                        ratesList["Adult5"] = (await DB.SQLGetString(SQLdta, 15)).Split(delimiterChars);
                        ratesList["Adult6"] = (await DB.SQLGetString(SQLdta, 16)).Split(delimiterChars);
                        ratesList["Adult7"] = (await DB.SQLGetString(SQLdta, 17)).Split(delimiterChars);
                        ratesList["Adult8"] = (await DB.SQLGetString(SQLdta, 18)).Split(delimiterChars);
                        ratesList["Adult9p"] = (await DB.SQLGetString(SQLdta, 19)).Split(delimiterChars);
                        ratesList["Child1"] = (await DB.SQLGetString(SQLdta, 20)).Split(delimiterChars);
                        ratesList["Child2"] = (await DB.SQLGetString(SQLdta, 21)).Split(delimiterChars);
                        ratesList["Child3"] = (await DB.SQLGetString(SQLdta, 22)).Split(delimiterChars);
                        ratesList["Unit"] = (await DB.SQLGetString(SQLdta, 23)).Split(delimiterChars);
                        ratesList["Adultpp"] = (await DB.SQLGetString(SQLdta, 24)).Split(delimiterChars);
                        ratesList["Child1pp"] = (await DB.SQLGetString(SQLdta, 25)).Split(delimiterChars);
                        ratesList["Child2pp"] = (await DB.SQLGetString(SQLdta, 26)).Split(delimiterChars);
                        ratesList["Child3pp"] = (await DB.SQLGetString(SQLdta, 27)).Split(delimiterChars);
                        ratesList["Quantity"] = (await DB.SQLGetString(SQLdta, 28)).Split(delimiterChars);
                        // Exactly 31 parts are read per column. A stored string with fewer parts
                        // throws IndexOutOfRangeException, and a non-numeric part throws
                        // FormatException; both surface as the "Could not load the Rate" exception
                        // below. Convert parses using the current culture.
                        for (int j = 0; j < 31; j++)
                        {
                            int k = model.mRateVals.Count - 1;
                            model.mRateVals[k].mAdult1[j] = Convert.ToDecimal(ratesList["Adult1"][j]);
                            model.mRateVals[k].mAdult2[j] = Convert.ToDecimal(ratesList["Adult2"][j]);
                            model.mRateVals[k].mAdult3[j] = Convert.ToDecimal(ratesList["Adult3"][j]);
                            model.mRateVals[k].mAdult4[j] = Convert.ToDecimal(ratesList["Adult4"][j]);
                            model.mRateVals[k].mAdult5[j] = Convert.ToDecimal(ratesList["Adult5"][j]);
                            model.mRateVals[k].mAdult6[j] = Convert.ToDecimal(ratesList["Adult6"][j]);
                            model.mRateVals[k].mAdult7[j] = Convert.ToDecimal(ratesList["Adult7"][j]);
                            model.mRateVals[k].mAdult8[j] = Convert.ToDecimal(ratesList["Adult8"][j]);
                            model.mRateVals[k].mAdult9p[j] = Convert.ToDecimal(ratesList["Adult9p"][j]);
                            model.mRateVals[k].mChild1[j] = Convert.ToDecimal(ratesList["Child1"][j]);
                            model.mRateVals[k].mChild2[j] = Convert.ToDecimal(ratesList["Child2"][j]);
                            model.mRateVals[k].mChild3[j] = Convert.ToDecimal(ratesList["Child3"][j]);
                            model.mRateVals[k].mUnit[j] = Convert.ToDecimal(ratesList["Unit"][j]);
                            model.mRateVals[k].mAdultpp[j] = Convert.ToDecimal(ratesList["Adultpp"][j]);
                            model.mRateVals[k].mChild1pp[j] = Convert.ToDecimal(ratesList["Child1pp"][j]);
                            model.mRateVals[k].mChild2pp[j] = Convert.ToDecimal(ratesList["Child2pp"][j]);
                            model.mRateVals[k].mChild3pp[j] = Convert.ToDecimal(ratesList["Child3pp"][j]);
                            model.mRateVals[k].mQuantity[j] = Convert.ToInt32(ratesList["Quantity"][j]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error against the active venue, then rethrows it wrapped, so callers
                // see one message with the original as the inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseError, "", ex);
                throw new Exception("Could not load the Rate", ex);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            // The rate name and package flag for the whole model come from the first row, which by
            // the query order is the earliest month.
            if (model.mRateVals?.Count > 0)
            {
                model.RateNameID = model.mRateVals[0].mRateNameID;
                model.IsPackage = model.mRateVals[0].mIsPackage;
            }
            if (model.IsPackage && model.RateNameID > 0)
            {
                // Package invoice descriptions are loaded after the reader and any handler made
                // here are closed, so this runs outside any caller transaction.
                model.PackageInvoiceDescriptions = await PackageInvoiceDescription.LoadByRateNameID(model.RateNameID);
            }
            // Saved ends true whether or not any rows were found.
            model.Saved = true;

            return model;


        }
        /// <summary>
        /// Selects rows from the current month onward for two rate names: all rows of pParentID,
        /// and only product rows (ProductID not null) of pLinkedRateID. For example, in month 4 the
        /// filter matches rows of any later year plus this year's months 4 to 12. The IDs are
        /// placed into the text as numbers, and Load uses its own database handler.
        /// </summary>
        public static async Task<SdhMonthRatesModel> LoadFutureMonthRatesForParentAndLinkedExtras(int pParentID, int pLinkedRateID)
        {
            DateTime date = Methods.GetCurrentDate();
            string sqlWhere = "WHERE (RateNameID = " + pParentID + " AND (YearVal > " + date.Year + " OR (YearVal = " + date.Year + " AND MonthVal >= " + date.Month + ")))";
            sqlWhere += " OR (RateNameID = " + pLinkedRateID + " AND ProductID IS NOT NULL AND (YearVal > " + date.Year + " OR (YearVal = " + date.Year + " AND MonthVal >= " + date.Month + ")))";
            return await Load(sqlWhere);
        }
        /// <summary>
        /// Covers six months starting with the current month, at zero price.
        /// </summary>
        public static async Task<SdhMonthRatesModel> AddNewProductRates(SdhMonthRatesModel pModel, int pProductID, int pProductTypeID, int pRateNameID)
        {
            return await AddNewProductRates(pModel, pProductID, pProductTypeID, pRateNameID, 6, decimal.Zero);
        }
        /// <summary>
        /// Only one of pProductID and pProductTypeID may be positive; when both are, pModel comes
        /// back unchanged. pModel is replaced by each month's reload, so the returned model is the
        /// last month saved, for the last child if there are any.
        /// </summary>
        public static async Task<SdhMonthRatesModel> AddNewProductRates(SdhMonthRatesModel pModel, int pProductID, int pProductTypeID, int pRateNameID, int pMonths, decimal pPrice )
        {
            if (pProductID > 0 && pProductTypeID > 0)
            {
                return pModel;
            }
            // The time of day is dropped, and only Month and Year of date are used later, so
            // AddMonths clamping a day such as 31 has no effect on the result.
            DateTime date = Methods.GetCurrentDate().Date;
            // LOAD ALL CHILD MONTH RATES
            List<SdhRateNameModel> children = await RoomRateWizard.GetChildMonthRates(pRateNameID);
            // Example: pMonths 6 starting in month 11 gives months 11, 12, 1, 2, 3 and 4, with the
            // year advancing through AddMonths. Each month is saved for the parent rate name and
            // then for each child, with one transaction per save.
            for (int i = 0; i < pMonths; i++)
            {
                 pModel = await addNewProductRates(pModel, pProductID, pProductTypeID, pRateNameID, date, pPrice);
                if (children != null && children.Count > 0)
                {
                    foreach (SdhRateNameModel child in children)
                    {
                        pModel = await addNewProductRates(pModel, pProductID, pProductTypeID, child.RateNameID, date, pPrice);
                    }
                }
                date = date.AddMonths(1);
            }
            return pModel;
        }
        /// <summary>
        /// Ignores the incoming pModel contents. It reloads the stored rows for the rate name,
        /// month and year, appends one entry built by add from the IDs, month, year and pPrice with
        /// rate type 0, and then saves. pIsAccom is true when a product type is given, so Save's
        /// delete and filters follow whichever ID is set. pForProducts makes every inserted row use
        /// the model's RateNameID.
        /// </summary>
        private static async Task<SdhMonthRatesModel> addNewProductRates(SdhMonthRatesModel pModel, int pProductID, int pProductTypeID, int pRateNameID, DateTime pDate, decimal pPrice)
        {
            pModel = await Load(pRateNameID, pDate.Month, pDate.Year);
            pModel = add(pModel, pProductID, pProductTypeID, 0, pDate.Month, pDate.Year, false, pPrice);
            return await Save(pModel, pProductTypeID > 0, pProductID, false, false, false, null, true);
        }

        /// <summary>
        /// A pProductID of -1 means no single product, so the delete covers every product or every
        /// product type of the month, depending on pIsAccom.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Save(SdhMonthRatesModel pModel, bool pIsAccom)
        {
            return await Save(pModel, pIsAccom, -1);
        }

        /// <summary>
        /// Restricts the delete to the listed product types and applies the saved month to child
        /// rates afterwards.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Save(SdhMonthRatesModel pModel, bool pIsAccom, List<int> pProductTypeIDs)
        {
            return await Save(pModel, pIsAccom, -1, false, false, true, pProductTypeIDs);
        }

        /// <summary>
        /// Passes its optional DB and pDBTran through, so the save can join a caller's transaction.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Save(SdhMonthRatesModel pModel, bool pIsAccom, int pProductID, bool pApplyToChilren = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await Save(pModel, pIsAccom, pProductID, false, false, pApplyToChilren, null, false, null, DB, pDBTran);
        }

        /// <summary>
        /// Replaces one month of one rate name. Every entry in pModel.mRateVals is treated as
        /// sharing the month, year and rate name of entry 0, and only entry 0 feeds the DELETE.
        /// Returns early, with Saved left false, when a range was loaded or there are no entries.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Save(SdhMonthRatesModel pModel, bool pIsAccom, int pProductID, bool pIsLinkedRateExtras, bool pDeleteAll, bool pApplyToChilren, List<int> pProductTypeIDs = null, bool pForProducts = false, DateTime? pFromDate = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            pModel.Saved = false;
            // A model loaded for a range is never written back.
            if (pModel.mRangeLoaded) return pModel;
            int count = 0;
            if (pModel.mRateVals == null || pModel.mRateVals.Count == 0)
            {
                return pModel;
            }
            bool disposeDB = (DB == null);
            bool disposeDBTran = (pDBTran == null);

            // For rates charged monthly, the unit price is kept only at index 0 and every later
            // slot is zeroed before writing. Example: a Unit list of 10 in every slot becomes 10
            // at index 0 and 0 elsewhere. The check runs with the caller's DB and pDBTran, which
            // may be null.
            if (await SdhRateName.IsChargeMonthlyRate(pModel.mRateVals[0].mRateNameID, DB, pDBTran))
            {
                for (int i = 0; i < pModel.mRateVals.Count; i++)
                {
                    for (int j = 1; j < pModel.mRateVals[i].mUnit.Count; j++)
                    {
                        pModel.mRateVals[i].mUnit[j] = decimal.Zero;
                    }
                }
            }

            // The base DELETE clears every row for the month, year and rate name; the clauses
            // below narrow it unless pDeleteAll is set.
            string sqlText = "DELETE FROM SdMonthRates WITH (ROWLOCK) WHERE  MonthVal=" + pModel.mRateVals[0].mMonth + " AND YearVal=" + pModel.mRateVals[0].mYear + " AND RateNameID=" + pModel.mRateVals[0].mRateNameID;
            // How the delete is narrowed: linked extras remove only product rows. For a
            // non-package rate, with no product and no type list it removes product-type rows
            // (when pIsAccom) or product rows; with a type list it removes the listed types;
            // otherwise it removes the one product. For a package rate it removes one product's
            // rows only when pProductID is positive, and otherwise the whole month.
            if (!pDeleteAll)
            {
                if (pIsLinkedRateExtras)
                {
                    sqlText += " AND ProductID IS NOT NULL";
                }
                else if (!pModel.mRateVals[0].mIsPackage)
                {
                    if (pProductID <= 0 && SdlCache.ListIsNullOrEmpty(pProductTypeIDs))
                    {
                        if (pIsAccom)
                        {
                            sqlText += " AND ProductTypeID IS NOT NULL";
                        }
                        else
                        {
                            sqlText += " AND ProductID IS NOT NULL";
                        }
                    }
                    else if (!SdlCache.ListIsNullOrEmpty(pProductTypeIDs))
                    {
                        // Example: IDs 3 and 7 add "AND ProductTypeID IS NOT NULL AND
                        // ProductTypeID IN ( 3 , 7 )".
                        sqlText += " AND ProductTypeID IS NOT NULL AND ProductTypeID IN ( ";
                        for (int i = 0; i < pProductTypeIDs.Count; i++)
                        {
                            if (i > 0) sqlText += " , ";
                            sqlText += pProductTypeIDs[i];
                        }
                        sqlText += " )";
                    }
                    else
                    {
                        sqlText += " AND ProductID = " + pProductID;
                    }
                }
                else if (pProductID > 0)
                {
                    sqlText += " AND ProductID = " + pProductID;
                }
            }
            if (disposeDB) DB = DatabaseHandler.GetDatabaseHandler("");
            // A transaction is started here only when none was passed, even if DB was supplied.
            // Commit, rollback and dispose below apply only to a transaction started here.
            if (disposeDBTran) pDBTran = await DB.BeginTransaction();
            try
            {
                if (pModel.mRateVals.Count > 0)
                {
                    DB.CreateCommand(sqlText, pDBTran);
                    // The DELETE runs before any INSERT in the same transaction, so when the
                    // transaction is owned here, a failed insert also rolls back the delete.
                    await DB.ExecuteNonQuery();
                }
                for (int i = 0; i < pModel.mRateVals.Count; i++)
                {
                    // Entries with a month outside 1 to 12 are not inserted.
                    if (pModel.mRateVals[i].mMonth <= 12 && pModel.mRateVals[i].mMonth >= 1)
                    {
                        // With a positive pProductID, only product entries for that product are
                        // written; otherwise every entry goes on to the kind checks below.
                        if (pProductID <= 0 || (pModel.mRateVals[i].mProductTypeID <= 0 && pModel.mRateVals[i].mProductID == pProductID))
                        {
                            // Non-package entries are written only for the side being saved:
                            // product-type entries when pIsAccom, and product entries otherwise.
                            // Package entries skip this check.
                            if (!pModel.mRateVals[i].mIsPackage && ((pIsAccom && pModel.mRateVals[i].mProductID > 0) || (!pIsAccom && pModel.mRateVals[i].mProductTypeID > 0)))
                            {
                                continue;
                            }
                            // An entry with neither a product nor a product type has nothing to
                            // key it, so it is skipped.
                            if (pModel.mRateVals[i].mProductID <= 0 && pModel.mRateVals[i].mProductTypeID <= 0)
                            {
                                continue;
                            }
                            SdhMonthRatesModel.kRateVals vals = pModel.mRateVals[i];
                            // Each inserted row gets a new ID from the sequence and the active
                            // venue's ID. Both are stored back into pModel, so the caller sees the
                            // IDs now in the table.
                            vals.mMonthRateID = await SdlSequence.GetNextValue("SdMonthRates");
                            vals.mVenueID = SdlCache.ActiveVenue.VenueID;
                            pModel.mRateVals[i] = vals;
                            //MonthRateID
                            sqlText = "INSERT INTO SdMonthRates WITH (ROWLOCK) (MonthRateID,ProductID,ProductTypeID,VenueID,MonthVal,YearVal,RateType,RateNameID,IsActive,IsPackage,Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp,Child3pp,Quantity,InvoiceDescription,ChargeExtrasOn,SalesCategoryID,SalesSubCategoryID) VALUES (" +
                                        DBUtils.SQLSetIdStr(pModel.mRateVals[i].mMonthRateID) + "," +
                                        DBUtils.SQLSetIdStr(pModel.mRateVals[i].mProductID) + "," +
                                        DBUtils.SQLSetIdStr(pModel.mRateVals[i].mProductTypeID) + "," +
                                        DBUtils.SQLSetIdStr(pModel.mRateVals[i].mVenueID) + "," +
                                        pModel.mRateVals[i].mMonth + "," +
                                        pModel.mRateVals[i].mYear + "," +
                                        pModel.mRateVals[i].mRateType + "," +
                                        ((pForProducts) ? DBUtils.SQLSetIdStr(pModel.RateNameID) : DBUtils.SQLSetIdStr(pModel.mRateVals[i].mRateNameID)) + "," +
                                        DatabaseHandler.SQLBoolean(pModel.mRateVals[i].mIsActive) + "," +
                                        DatabaseHandler.SQLBoolean(pModel.mRateVals[i].mIsPackage);
                            // Builds the 18 price columns, each as one quoted string of 31
                            // comma-joined values, such as '10,10,...,10'. After each loop, the
                            // trailing comma is cut by shortening Length before the quote and
                            // separator for the next column are added.
                            StringBuilder inString = new StringBuilder(1213);
                            inString.Append(",'");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult1[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult2[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult3[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult4[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult5[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult6[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult7[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult8[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdult9p[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild1[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild2[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild3[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mUnit[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mAdultpp[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild1pp[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild2pp[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mChild3pp[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("','");
                            count = 0;
                            // Quantity values are integers widened to decimal for
                            // processRateAmount, so they are written without decimals.
                            for (int j = 0; j < 31; j++) { inString.Append(processRateAmount(pModel.mRateVals[i].mQuantity[count]) + ","); count++; }
                            inString.Length = inString.Length - 1;
                            inString.Append("'");
                            // Only the first element of ChargeExtrasOn is written, with zero or
                            // negative values stored as 0.
                            sqlText += inString + "," + DBUtils.SQLString(pModel.mRateVals[i].mInvoiceDescription, true)
                                    + "," + ((pModel.mRateVals[i].mChargeExtrasOn[0] <= 0) ? 0 : pModel.mRateVals[i].mChargeExtrasOn[0])
                                    + "," + DBUtils.SQLSetIdStr(pModel.mRateVals[i].mSalesCategoryID)
                                    + "," + DBUtils.SQLSetIdStr(pModel.mRateVals[i].mSalesSubCategoryID) + ")";
                            DB.CreateCommand(sqlText, pDBTran);
                            await DB.ExecuteNonQuery();
                        }
                    }
                }
                // Commits only when this method began the transaction; a caller's transaction is
                // left for the caller to commit.
                if (disposeDBTran) pDBTran?.Commit();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RateOptions, "", ex);
                // Rollback is attempted only on an owned transaction whose connection is still
                // set, and then the error is wrapped and rethrown.
                if (disposeDBTran && pDBTran?.Connection != null) pDBTran?.Rollback();
                throw new Exception("Could not save the Rate", ex);
            }
            finally
            {
                if (disposeDBTran) pDBTran?.Dispose();
                if (disposeDB) DB?.Dispose();
            }
            // Children are updated after the commit and outside this method's transaction, so a
            // failure there leaves this month already saved.
            if (pApplyToChilren)
            {
                await RoomRateWizard.ApplyParentToChildren(pModel, pIsAccom, pProductTypeIDs, pFromDate);
            }
            pModel.Saved = true;
            return pModel;
        }
        /// <summary>
        /// Normalises a decimal's scale, then cuts its text form to at most 15 characters. Example:
        /// 1.2345678901234567 has 18 characters and becomes 1.2345678901234. The cut drops digits
        /// without rounding, and a minus sign or decimal separator counts toward the 15. The text
        /// conversion uses the current culture.
        /// </summary>
        public static decimal processRateAmount(decimal value)
        {
            value /= 1.0000000000000000000000000000m; // this throws away any remaining trailing zeroes
            if (value.ToString().Length > 15)
            {
                value = Convert.ToDecimal(value.ToString().Substring(0, 15));
            }
            return value;
        }
        /// <summary>
        /// Wraps one product ID in a list and defers to the list overload with its flag set to
        /// false, returning that overload's result and message.
        /// </summary>
        public static bool productExist(int prodID, int rateNameID, out string pMessage, DateTime pDate)
        {
            return productExist(new List<int>() { prodID }, rateNameID, false, out pMessage, pDate);
        }
    }
}
