/*
 * Gathers a venue's accounting data and sends it to an accounting system. It posts customer return
 * credit notes, loads GL code mappings from the database and builds one JSON summary for an
 * export, day end or sales reconciliation. PostCreditNotes sends each document through
 * getWebResponse and records the returned ID with addLink. GetMapping runs SQL built by the two
 * GetMappingIDsSQLString overloads to attach external IDs to GL codes. The two-argument
 * PostToSummary loads report data and totals, then hands them to the three-argument overload,
 * which collects taxes, debtors, mappings and documents into one JObject. That build writes the
 * static mIsPost and mRePost flags and sets both to false whenever it catches an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using Utils;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region public methods

        /// <summary>
        /// Sends each credit note object to the CustomerReturn/Save endpoint in list order. Each
        /// returned ID is linked to the object's TransactionID. It stops at the first failure, and
        /// documents already posted and linked before that point stay posted.
        /// </summary>
        public static async Task<(bool, string)> PostCreditNotes(List<JObject> pObjList, List<JObject> pPayObjList, bool pIsDetailedReport, int pStartExportID, int pExportID, int pAccountID = -1)
        {
            string message = "";
            JObject temp = new JObject();
            try
            {
                foreach (JObject x in pObjList)
                {
                    // Objects with an empty Lines array are skipped. A missing Lines property
                    // makes this line throw, and the catch below reports that as a failure.
                    if (((JArray)x["Lines"]).Count > 0)
                    {
                        /* There is no endpoint for CreditNote for Memo / Refund that update the Bank Account. 
                         * Memo / Credit Balance Refunded can be done manually.
                         */
                        string lvResult = "";
                        // fixSageQTYBug transforms the object before it is sent. getWebResponse
                        // returns a success flag and the response text, which replaces lvResult.
                        var (lv, temp_) = await getWebResponse("CustomerReturn/Save", fixSageQTYBug(x), lvResult, pExportID, false);
                        lvResult = temp_;

                        // On failure the response text is returned as the message, and the
                        // remaining objects are not sent.
                        if (!lv) //no data returned so process failed
                        {
                            return (false, lvResult);
                        }
                        else
                        {
                            //get transactionID from data returned
                            temp = JObject.Parse(lvResult);

                            //Add entry to PastelMappings.
                            SdlAccountingExports.AddLinkStruct link = SdlAccountingExports.initStruct();
                            // The link names Pastel_InternalID as the field to fill, taking the
                            // long "ID" from the response and the int "TransactionID" from the
                            // posted object.
                            link.UpdateFieldName = "Pastel_InternalID";
                            link.Pastel_InternalID = (long)temp["ID"];
                            link.TransactionID = (int)x["TransactionID"];
                            var t4 = await addLink(link);

                            // A failed link also ends the loop, even though the document itself
                            // was already saved remotely.
                            if (!t4)
                            {
                                return (false, "Could not map object");
                            }

                        }
                    }
                }



            }
            catch (Exception e)
            {
                // Exceptions such as a response that is not JSON or one with no "ID" are logged
                // against the active venue and returned as the message.
                message = e.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.AccountingIntegration, "", e);
                return (false, message);

            }
            // Success returns an empty message.
            return (true, message);
        }

        /// <summary>
        /// Returns every GL code row as a PastelMapping, plus a final "Undefined" entry. pWhere is
        /// raw SQL placed straight after the FROM clause, so it must be empty or a full WHERE
        /// clause. It is only used when the accounting system is not 3 or 4.
        /// </summary>
        public static async Task<(List<PastelMapping>, string)> GetMapping(string pWhere = "")
        {
            string query;
            List<PastelMapping> mappings = new List<PastelMapping>();
            string message = string.Empty;
            try
            {
                // For accounting systems 3 and 4 the external ID columns are selected as NULL, and
                // no temp table or ID lookup is used. The column order still has to match the
                // ordinals read below.
                if (GarletorCache.ActiveVenue.AccountingSystem == 3 || GarletorCache.ActiveVenue.AccountingSystem == 4)
                {
                    // Do not need Pastel ids in release 1 and. Still have to select nullable values as theses are expected to be nullable.
                    query = "SELECT NULL, GarletorGLCodes.GLAccount, GarletorGLCodes.PaymentTypeID, GarletorGLCodes.ExpenseTypeID, GarletorGLCodes.ProductID, " +
                            "GarletorGLCodes.LevyID, NULL, GarletorGLCodes.Purchase_ProductID, PosRevenueID, GarletorGLCodes.GLAccountDescription, " +
                            "GarletorGLCodes.CategoryID, GarletorGLCodes.SubCategoryID, GarletorGLCodes.Purchase_CategoryID, GarletorGLCodes.Purchase_SubCategoryID, GarletorGLCodes.RefundBankCtrlID " +
                            "FROM GarletorGLCodes WITH (NOLOCK)";
                }
                else
                {

                    // Copies the GL codes into #TempMapping, fills Pastel_InternalID and
                    // InternalGUID through the generated UPDATE statements, then selects the rows
                    // and drops the table in the same batch. The final SELECT lists the columns in
                    // the same 0 to 14 order that the reader uses.
                    query = "SELECT (SELECT CAST(NULL AS INT)) AS Pastel_InternalID, GarletorGLCodes.GLAccount, GarletorGLCodes.PaymentTypeID, GarletorGLCodes.ExpenseTypeID, GarletorGLCodes.ProductID, " +
                                "GarletorGLCodes.LevyID, (SELECT CAST(NULL AS UniqueIdentifier)) AS InternalGUID, GarletorGLCodes.Purchase_ProductID, GarletorGLCodes.PosRevenueID, GarletorGLCodes.GLAccountDescription, " +
                                "GarletorGLCodes.CategoryID, GarletorGLCodes.SubCategoryID, GarletorGLCodes.Purchase_CategoryID, GarletorGLCodes.Purchase_SubCategoryID, GarletorGLCodes.RefundBankCtrlID " +
                                "INTO #TempMapping " +
                                "FROM GarletorGLCodes WITH (NOLOCK) " + pWhere + ";" +
                                //fetch ids for Pastel fields
                                GetMappingIDsSQLString("#TempMapping") +
                                " SELECT Pastel_InternalID,GLAccount,PaymentTypeID,ExpenseTypeID,ProductID,LevyID,InternalGUID,Purchase_ProductID,PosRevenueID,GLAccountDescription,CategoryID,SubCategoryID,Purchase_CategoryID,Purchase_SubCategoryID,RefundBankCtrlID FROM #TempMapping; DROP TABLE #TempMapping;";
                }

                //add invalid for sundry if no mapping codes
                PastelMapping mapping = default(PastelMapping);

                // The handler is disposed once reading ends and the fallback mapping has been
                // added.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    // A timeout of 0 removes the command time limit for the multi-statement batch.
                    DB.SetCommandTimeout(0); //set infinite timeout because this query may take some time
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                    {

                        // Each row is read by ordinal into a fresh mapping. The paymentTypeID
                        // variable is only a holder that is reused for every int column.
                        while (await SQLdta.ReadAsync())
                        {
                            // Resetting to default keeps values from the previous row out of this
                            // one.
                            mapping = default(PastelMapping);
                            // Ordinal 0 is Pastel_InternalID; for systems 3 and 4 it is a NULL
                            // column.
                            long Pastel_InternalID = await DB.SQLGetLongId(SQLdta, 0);
                            mapping.Pastel_InternalID = Pastel_InternalID;

                            string gLAccount = await DB.SQLGetString(SQLdta, 1);
                            mapping.GLAccount = gLAccount;

                            int paymentTypeID = await DB.SQLGetId(SQLdta, 2);
                            mapping.PaymentTypeID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 3);
                            mapping.ExpenseTypeID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 4);
                            mapping.ProductID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 5);
                            mapping.LevyID = paymentTypeID;

                            // Ordinal 6 is InternalGUID, which is also NULL for systems 3 and 4.
                            System.Guid paymentTypeGuid = await DB.SQLGetGuid(SQLdta, 6);
                            mapping.InternalGuid = paymentTypeGuid;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 7);
                            mapping.Purchase_ProductID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 8);
                            mapping.PosRevenueID = paymentTypeID;

                            // Ordinal 9 is the GL account description, read into the reused string
                            // variable.
                            gLAccount = await DB.SQLGetString(SQLdta, 9);
                            mapping.GLAccountDescription = gLAccount;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 10);
                            mapping.CategoryID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 11);
                            mapping.SubCategoryID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 12);
                            mapping.Purchase_CategoryID = paymentTypeID;

                            paymentTypeID = await DB.SQLGetId(SQLdta, 13);
                            mapping.Purchase_SubCategoryID = paymentTypeID;

                            // Ordinal 14 is RefundBankCtrlID, the last column in both queries.
                            paymentTypeID = await DB.SQLGetId(SQLdta, 14);
                            mapping.RefundBankCtrlID = paymentTypeID;

                            //add loaded map
                            mappings.Add(mapping);
                        }
                    }

                    // After all rows, a catch-all "Undefined" mapping is added using the venue's
                    // create-item ID and GUID. When no exception occurs the list therefore has at
                    // least one entry, even if GLGarletorGLCodes is empty.
                    mapping = new PastelMapping()
                    {
                        Pastel_InternalID = GarletorCache.ActiveVenue.PastelCreateItemID,
                        GLAccount = "Undefined",
                        InternalGuid = GarletorCache.ActiveVenue.PastelCreateItemGuid
                    };

                    mappings.Add(mapping);
                }
            }
            catch (Exception ex)
            {
                // On an exception, whatever mappings were read so far are returned with the
                // message. Callers must check both the list and the message.
                message = ex.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.AccountingIntegration, "", ex);

            }
            return (mappings, message);
        }

        /// <summary>
        /// Builds T-SQL that fills external IDs into the given temp table. Nothing runs unless some
        /// open mapping (CloseID IS NULL) has a Pastel_InternalID or InternalGUID. The ten updates
        /// run in the listed order. Each one only touches rows whose two ID columns are both still
        /// NULL, so the first field that matches wins. For example, a row with both CategoryID and
        /// ProductID set keeps the IDs found through CategoryID, because that update runs before
        /// ProductID's.
        /// </summary>
        public static string GetMappingIDsSQLString(string pTempTableName)
        {
            // Each generated UPDATE begins with a space, so the pieces join into valid SQL after
            // "BEGIN".
            return " DECLARE @DoUpdate AS INT = (SELECT CASE WHEN EXISTS(SELECT MappingID FROM GarletorPastelMappings WITH (NOLOCK) WHERE CloseID IS NULL AND (Pastel_InternalID IS NOT NULL OR InternalGUID IS NOT NULL)) THEN (SELECT 1) ELSE (SELECT 0) END); " +
                    "IF (@DoUpdate = 1) BEGIN" +
                    GetMappingIDsSQLString(pTempTableName, "PaymentTypeID") +
                    GetMappingIDsSQLString(pTempTableName, "ExpenseTypeID") +
                    GetMappingIDsSQLString(pTempTableName, "LevyID") +
                    GetMappingIDsSQLString(pTempTableName, "CategoryID") +
                    GetMappingIDsSQLString(pTempTableName, "SubCategoryID") +
                    GetMappingIDsSQLString(pTempTableName, "ProductID") +
                    GetMappingIDsSQLString(pTempTableName, "Purchase_CategoryID") +
                    GetMappingIDsSQLString(pTempTableName, "Purchase_SubCategoryID") +
                    GetMappingIDsSQLString(pTempTableName, "Purchase_ProductID") +
                    GetMappingIDsSQLString(pTempTableName, "PosRevenueID") +
                    " END;";
        }

        /// <summary>
        /// Returns one UPDATE for a single column of the temp table. "SubCategoryID" must be tested
        /// before "CategoryID", since the name "SubCategoryID" also contains "CategoryID".
        /// Reversing the tests would send subcategory fields down the category join.
        /// </summary>
        public static string GetMappingIDsSQLString(string pTempTableName, string pFieldName)
        {
            if (pFieldName.Contains("SubCategoryID"))
            {
                // Subcategory fields reach the mappings through products: the temp value is
                // matched to GarletorProducts.SubCategoryID, and then that product's ProductID is
                // matched to the mapping. Field names containing "Purchase" use the mapping's
                // Purchase_ProductID instead. GROUP BY merges products in one subcategory that
                // lead to the same IDs. Mapping rows with a TransactionID or a CloseID are
                // ignored.
                return " UPDATE " + pTempTableName + " SET " +
                       " InternalGUID=M.InternalGUID " +
                       ",Pastel_InternalID=M.Pastel_InternalID " +
                       " FROM ( " +
                       "SELECT T." + pFieldName + ",M.InternalGUID,M.Pastel_InternalID FROM " + pTempTableName + " T WITH (NOLOCK) " +
                       "INNER JOIN GarletorProducts P WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T." + pFieldName, "P.SubCategoryID", false, false) + " " +
                       "INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M." + (pFieldName.Contains("Purchase") ? "Purchase_" : "") + "ProductID", "P.ProductID", false, false) + " " +
                       "WHERE T." + pFieldName + " IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL) " +
                       "GROUP BY T." + pFieldName + ",M.InternalGUID,M.Pastel_InternalID" +
                       ") M WHERE " + pTempTableName + "." + pFieldName + "=M." + pFieldName + ";";

            }
            else if (pFieldName.Contains("CategoryID"))
            {
                // Category fields follow the same route, but the temp value is matched against
                // GarletorProducts.ProductTypeID.
                return " UPDATE " + pTempTableName + " SET " +
                       " InternalGUID=M.InternalGUID " +
                       ",Pastel_InternalID=M.Pastel_InternalID " +
                       " FROM ( " +
                       "SELECT T." + pFieldName + ",M.InternalGUID,M.Pastel_InternalID FROM " + pTempTableName + " T WITH (NOLOCK) " +
                       "INNER JOIN GarletorProducts P WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T." + pFieldName, "P.ProductTypeID", false, false) + " " +
                       "INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M." + (pFieldName.Contains("Purchase") ? "Purchase_" : "") + "ProductID", "P.ProductID", false, false) + " " +
                       "WHERE T." + pFieldName + " IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL) " +
                       "GROUP BY T." + pFieldName + ",M.InternalGUID,M.Pastel_InternalID" +
                       ") M WHERE " + pTempTableName + "." + pFieldName + "=M." + pFieldName + ";";
            }
            else
            {
                // All other fields match the temp column directly against the mapping column of
                // the same name, for example T.LevyID = M.LevyID, with the same open,
                // non-transaction filters.
                return " UPDATE " + pTempTableName + " SET " +
                                " InternalGUID=M.InternalGUID " +
                                ",Pastel_InternalID=M.Pastel_InternalID " +
                                " FROM (" +
                       "SELECT T." + pFieldName + ",M.InternalGUID,M.Pastel_InternalID FROM " + pTempTableName + " T WITH (NOLOCK) " +
                       "INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T." + pFieldName, "M." + pFieldName, false, false) + " " +
                       "WHERE T." + pFieldName + " IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL)" +
                       ") M WHERE " + pTempTableName + "." + pFieldName + "=M." + pFieldName + ";";
            }
        }

        /// <summary>
        /// Loads the report data for the export type, computes its line items and builds the
        /// summary. On success it returns the JSON as a string. On failure it returns the pAccData
        /// string it was given, unchanged. Types other than the three handled here leave reportData
        /// at its default.
        /// </summary>
        public static async Task<(bool, string, string)> PostToSummary(Infrastructure.Common.Structs.AccountingPostData pData, string pAccData)
        {
            string message = string.Empty;
            JObject temp = new JObject();
            Infrastructure.Common.Structs.AccountingExportStruct reportData = default(Infrastructure.Common.Structs.AccountingExportStruct);
            Infrastructure.Common.Structs.AccountingPostData data;

            switch (pData.ReportAccountingType)
            {
                case Infrastructure.Common.Enums.ReportAccountingType.DayEnd:
                    reportData = await GarletorMonthEnds.GetAcountingSummaryData(Infrastructure.Common.Enums.ReportAccountingType.DayEnd, pData.ExportID);
                    break;
                case Infrastructure.Common.Enums.ReportAccountingType.SalesRecon:
                    reportData = await GarletorMonthEnds.GetAcountingSummaryData(Infrastructure.Common.Enums.ReportAccountingType.SalesRecon, pData.ExportID);
                    break;
                case Infrastructure.Common.Enums.ReportAccountingType.Export:
                    (reportData, temp) = await GetAccountingExportData(pData.ExportID, false);
                    break;
            }

            data = new Infrastructure.Common.Structs.AccountingPostData()
            {
                ExportID = pData.ExportID,
                ExportDate = pData.ExportDate,
                ReportAccountingType = pData.ReportAccountingType
            };

            // DoSummaryTotals turns the report data into the line items that tax processing uses.
            data.LineItems = DoSummaryTotals(reportData, pData.ReportAccountingType, pData.ExportID);


            (bool post, temp, message) = await PostToSummary(data, reportData, temp);
            if (post)
            {
                // temp now holds the accData object built by the overload, not the fallback passed
                // in.
                pAccData = ConvertJsonToString(temp);
                return (true, pAccData, message);
            }
            else
            {
                return (false, pAccData, message);
            }

        }

        /// <summary>
        /// Builds the summary JObject in a fixed order: taxes, debtors, mappings and tax invoices.
        /// When this is not a repost it then adds payments, suppliers, supplier invoices, supplier
        /// credit notes and credit notes, and finally records the posting date or the taxes. A
        /// failure at any step returns false together with the pAccData given, so no partial result
        /// leaves this method.
        /// </summary>
        public static async Task<(bool, JObject, string)> PostToSummary(Infrastructure.Common.Structs.AccountingPostData pData, Infrastructure.Common.Structs.AccountingExportStruct pReportData, JObject pAccData)
        {

            bool posted = true;
            string message = string.Empty;


            // A non-positive ExportID returns success with no work done, except for SalesRecon IDs
            // of 0 or -2, which go on. For example, Export with 0 returns early, SalesRecon with
            // -1 returns early, and SalesRecon with -2 proceeds.
            if (pData.ExportID <= 0 && !(pData.ReportAccountingType == Infrastructure.Common.Enums.ReportAccountingType.SalesRecon && (pData.ExportID == -2 || pData.ExportID == 0)))
            {
                return (true, pAccData, message);
            }

            JArray lvDocDetails = new JArray();
            JObject accData = new JObject();

            // Get taxes beforehand

            try
            {
                var venue = GarletorCache.ActiveVenueFromDB;

                (bool lv, Infrastructure.Common.Structs.AccountingPostData temp, lvDocDetails, message) = await SetTaxTypeID(pData, true, lvDocDetails, message, true);
                pData = temp;

                if (!lv)
                {
                    // A tax failure is thrown so that the catch below logs it and clears both
                    // flags. Any message from the tax step is appended on a new line.
                    throw new Exception("Could not save taxes" + (string.IsNullOrEmpty(message) ? "" : '\n' + message));
                }

                accData["Taxes"] = lvDocDetails;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // Both flags are cleared before returning the failure.
                mRePost = mIsPost = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.AccountingIntegration, "", ex);
                return (false, pAccData, message);
            }




            try
            {
                message = "";

                // mIsPost is true from here on and is later written to the "IsRepost" key.
                mIsPost = true;

                //check if Re-Post
                switch (pData.ReportAccountingType)
                {
                    case Infrastructure.Common.Enums.ReportAccountingType.Export:
                        mRePost = await DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pData.ExportID);
                        break;
                    case Infrastructure.Common.Enums.ReportAccountingType.DayEnd:
                        mRePost = await DBUtils.Exists("GarletorMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + pData.ExportID);
                        break;
                    case Infrastructure.Common.Enums.ReportAccountingType.SalesRecon:
                        mRePost = await DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + pData.ExportID);
                        break;
                }

                List<JObject> tempObjs = new List<JObject>();

                (bool debtorsSuccess, tempObjs, message) = await Debtors(pData.ExportID, tempObjs);
                if (!debtorsSuccess)
                {
                    return (false, pAccData, message);
                }
                lvDocDetails = new JArray();

                foreach (var x in tempObjs)
                {
                    lvDocDetails.Add(x);
                }

                accData["Debtors"] = lvDocDetails;

                //get mappings
                (List<PastelMapping> mappings, message) = await GetMapping();

                //we need this. bail out if empty
                if (mappings == null || mappings.Count <= 0)
                {
                    if (string.IsNullOrEmpty(message))
                    {
                        message = "Error loading mapping codes";
                    }
                    return (false, pAccData, message);
                }

                JObject tob = new JObject();

                (bool lv, JObject temp, message) = await TaxInvoicesNew(pData, mappings, tob, true);
                if (!lv)
                {
                    return (false, pAccData, message);
                }

                lvDocDetails = new JArray();
                lvDocDetails.Add(temp);
                accData["TaxInvoices"] = lvDocDetails;

                accData["IsRepost"] = mIsPost;

                accData["MapRevCentres"] = GarletorCache.ActiveVenue.MapRevCentres;

                //when reposting the record needs to be the same so dont add any new data.
                if (!mRePost)
                {
                    // The venue setting PastelExcludePayments skips both retained credits and
                    // payments.
                    if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                    {

                        //DebtorsReceipt (Pastel has DebtorsCredits)
                        tempObjs = new List<JObject>();
                        (bool lv5, tempObjs, message) = await RetainedCredits(pData, mappings, tempObjs, GarletorCache.ActiveVenue.AccountingSystem != 2);
                        if (!lv5)
                        {
                            return (false, pAccData, message);
                        }

                        lvDocDetails = new JArray();


                        foreach (var x in tempObjs)
                        {
                            lvDocDetails.Add(x);
                        }

                        accData["RetainedCredits"] = lvDocDetails;

                        //DebtorsReceipt (Pastel has DebtorsCredits)
                        tempObjs = new List<JObject>();
                        (lv5, tempObjs, message) = await PaymentsNew(pData, mappings, tempObjs, true);
                        if (!lv5)
                        {
                            return (false, pAccData, message);
                        }

                        lvDocDetails = new JArray();

                        foreach (var x in tempObjs)
                        {
                            lvDocDetails.Add(x);
                        }

                        accData["Payments"] = lvDocDetails;
                    }

                    // Supplier and credit note documents are skipped only for an Export whose ID
                    // is 1 or lower. For example, Export 1 skips them, while DayEnd 1 includes
                    // them.
                    if (pData.ExportID > 1 || pData.ReportAccountingType != Infrastructure.Common.Enums.ReportAccountingType.Export)
                    {
                        accData["COSItemCode"] = GarletorCache.ActiveVenue.PastelCOSCode;
                        accData["COSItemDescription"] = GarletorCache.ActiveVenue.PastelCOSDescription;

                        bool isSage = GarletorCache.ActiveVenue.AccountingSystem == 1;
                        //creditors
                        tempObjs = new List<JObject>();
                        (bool lv1, tempObjs, message) = await Suppliers(true, tempObjs, pData.ExportID, pData.ExportID, pData.ReportAccountingType);
                        if (!lv1)
                        {
                            return (false, pAccData, message);
                        }
                        lvDocDetails = new JArray();

                        foreach (var x in tempObjs)
                        {
                            // For Sage (accounting system 1), each supplier's ID is copied onto
                            // every GRV invoice with the same AccID. Writing xx back at index j
                            // keeps the change in the list. This has to happen before
                            // SupplierInvoicesNew, which receives the same pReportData.
                            if (isSage)
                            {
                                int accId = x["AccountID"].GetValue<int>();
                                long suppId = x["ID"].GetValue<long>();
                                if (!GarletorCache.ListIsNullOrEmpty(pReportData.GRVInvoices))
                                {
                                    for(int j = 0; j < pReportData.GRVInvoices.Count; j++)
                                    {
                                        var xx = pReportData.GRVInvoices[j];
                                        if(xx.AccID == accId && xx.SupplierID != suppId)
                                        {
                                            xx.SupplierID = suppId;
                                            pReportData.GRVInvoices[j] = xx;
                                        }
                                    }
                                }
                            }
                            lvDocDetails.Add(x);
                        }

                        accData["Suppliers"] = lvDocDetails;

                        //Supplier Invoice
                        tempObjs = new List<JObject>();
                        (bool lv4, tempObjs, message) = await SupplierInvoicesNew(pData, mappings, pReportData, tempObjs, true);
                        // From here on each document builder follows the same pattern: on failure
                        // return the caller's pAccData, otherwise copy the results into a fresh
                        // JArray.
                        if (!lv4)
                        {
                            return (false, pAccData, message);
                        }
                        lvDocDetails = new JArray();

                        foreach (var x in tempObjs)
                        {
                            lvDocDetails.Add(x);
                        }

                        accData["SupplierInvoices"] = lvDocDetails;

                        //Supplier Credit Note
                        tempObjs = new List<JObject>();
                        (bool lv6, tempObjs, message) = await SupplierCreditNotesNew(pData, mappings, pReportData, tempObjs, true);
                        if (!lv6)
                        {
                            return (false, pAccData, message);
                        }
                        lvDocDetails = new JArray();

                        foreach (var x in tempObjs)
                        {
                            lvDocDetails.Add(x);
                        }

                        accData["SupplierCreditNotes"] = lvDocDetails;

                        //Credit Notes - refunds

                        tempObjs = new List<JObject>();
                        (bool lv3, tempObjs, message) = await CreditNotesNew(pData, mappings, tempObjs, true);
                        if (!lv3)
                        {
                            return (false, pAccData, message);
                        }
                        lvDocDetails = new JArray();

                        foreach (var x in tempObjs)
                        {
                            lvDocDetails.Add(x);
                        }

                        accData["CreditNotes"] = lvDocDetails;
                    }

                    // Systems other than 2 record the posting date now. For system 2, taxes are
                    // fetched again and replace the "Taxes" array set at the start.
                    if (GarletorCache.ActiveVenue.AccountingSystem != 2)
                    {
                        //set exported date here because Taxes uses historic tax values based on the date
                        await SavePostingDate(pData.ExportID, pData.ReportAccountingType);
                    }
                    else
                    {
                        lvDocDetails = new JArray();

                        (bool taxSuccess, JArray temp_, message) = await Taxes(lvDocDetails, message, true);
                        lvDocDetails = temp_;
                        accData["Taxes"] = lvDocDetails;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // Both flags are cleared, as in the tax step's catch.
                mRePost = mIsPost = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.AccountingIntegration, "", ex);
                return (false, pAccData, message);
            }

            // These keys are only added on the success path. Every early return gives back
            // pAccData without them.
            accData["SetExportDate"] = false;
            accData["ExportID"] = pData.ExportID;
            accData["AccountingType"] = (int)pData.ReportAccountingType;

            return (posted, accData, message);
        }

        /// <summary>
        /// Runs the same DateExported checks as the summary build, but only returns the result and
        /// leaves mRePost unchanged. Any other report type counts as not a repost.
        /// </summary>
        public static async Task<bool> CheckIsRepost(Infrastructure.Common.Enums.ReportAccountingType pReportAccountingType, int pExportID)
        {
            switch (pReportAccountingType)
            {
                case Infrastructure.Common.Enums.ReportAccountingType.Export:
                    return await DBUtils.Exists("GarletorAccountingExports", $"WHERE DateExported IS NOT NULL AND AccountingExportID={pExportID}");
                case Infrastructure.Common.Enums.ReportAccountingType.DayEnd:
                    return await DBUtils.Exists("GarletorMonthEnds", $"WHERE DateExported IS NOT NULL AND MonthEndID={pExportID}");
                case Infrastructure.Common.Enums.ReportAccountingType.SalesRecon:
                    return await DBUtils.Exists("SdSalesRecon", $"WHERE DateExported IS NOT NULL AND SalesReconID={pExportID}");
                default:
                    return false;
            }
        }


        #endregion
    }

}
