/*
 * Holds helpers used when saving transactions. They pick a terminal ID from the active POS revenue
 * centres, save a transaction's generated levy lines, and find the main contact of the reservation
 * a transaction was transferred from. Terminal selection reads the active revenue centres on each
 * call and rewrites the model's TerminalID in place. The levy saver links each levy to its saved
 * source transaction and rebuilds the source's levy-inclusive amount from the saved levies.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Chooses a terminal ID from the model's POS tab, its current terminal ID and the flags of
        /// the active revenue centres. The choice is written back to pModel.TerminalID and also
        /// returned.
        /// </summary>
        private static async Task<string> getRevenueAllocationID(SdhTransactionModel pModel)
        {
            var centres = new List<PosRevenueStruct>();
            var dataSet = new DataSet();
            var pQuery = "SELECT POSRevenueID,Name,IsActive,Accomodation,Conference,POS FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pQuery);
                using (var dAdpt = await DB.CreateAdapter())
                {
                    dAdpt.Fill(dataSet);
                }
            }

            var dt = new DataTable();
            // Only the first result table is read, matching the single SELECT.
            if (dataSet != null && dataSet.Tables != null)
                dt = dataSet.Tables[0];

            if (dt.Rows != null)
            {
                foreach (DataRow rw in dt.Rows)
                {
                    centres.Add(new PosRevenueStruct
                    {
                        PosRevenueID = Convert.ToInt32(rw[0]),
                        Name = Convert.ToString(rw[1]),
                        IsActive = Convert.ToBoolean(rw[2]),
                        Accomodation = Convert.ToBoolean(rw[3]),
                        Conference = Convert.ToBoolean(rw[4]),
                        POS = Convert.ToBoolean(rw[5])
                    });
                }
            }

            // With no active centres, the model's TerminalID is returned unchanged.
            if (centres.Count > 0)
            {
                // A POS-tab transaction that already has a terminal uses the revenue centre
                // recorded for that transaction.
                if (pModel.PosTabID > 0 && !string.IsNullOrEmpty(pModel.TerminalID))
                {
                    // Refactored to use full tran from tran details table as the lastPOSTab could include referer tabs, resulting in
                    // incorrect terminal id being assigned.
                    var revID = await GetPosRevenueID(pModel.TransactionID);

                    var rev = centres.FirstOrDefault(C => C.PosRevenueID == revID);
                    // If the lookup yields no centre ID above zero, TerminalID is kept as it was.
                    if (rev.PosRevenueID > 0)
                    {
                        // A centre serving both accommodation and conference picks Conference for
                        // conference-reservation charges and Accomodation otherwise. Any other
                        // matched centre maps to POS.
                        if (rev.Accomodation && rev.Conference)
                        {
                            if (pModel.ConfResID > 0)
                                pModel.TerminalID = DefaultTerminalNo.Conference.ToString();
                            else
                                pModel.TerminalID = DefaultTerminalNo.Accomodation.ToString();
                        }
                        else
                        {
                            pModel.TerminalID = DefaultTerminalNo.POS.ToString();
                        }
                    }
                }
                else if (pModel.TerminalID == DefaultTerminalNo.Accomodation.ToString())
                {
                    // The centre used here is the one whose ID equals the Accomodation terminal
                    // number. If it serves neither accommodation nor conference, TerminalID stays
                    // Accomodation.
                    var accomCentre = centres.FirstOrDefault(C => C.PosRevenueID == (int)DefaultTerminalNo.Accomodation);
                    if (accomCentre.Accomodation)
                    {
                        pModel.TerminalID = DefaultTerminalNo.Accomodation.ToString();
                    }
                    else if (accomCentre.Conference)
                    {
                        if (pModel.ConfResID > 0)
                            pModel.TerminalID = DefaultTerminalNo.Conference.ToString();
                        else 
                            pModel.TerminalID = DefaultTerminalNo.Accomodation.ToString();
                    }
                }
                else if (pModel.TerminalID == DefaultTerminalNo.Conference.ToString())
                {
                    // The conference branch also looks up the Accomodation-numbered centre. When
                    // that centre handles accommodation, a getProductTypeTypeID result of 0
                    // selects Accomodation, and any other result selects Conference.
                    var confCentre = centres.FirstOrDefault(C => C.PosRevenueID == (int)DefaultTerminalNo.Accomodation);
                    if (confCentre.Accomodation)
                    {
                        pModel.TerminalID = await getProductTypeTypeID(pModel) == 0
                            ? DefaultTerminalNo.Accomodation.ToString()
                            : DefaultTerminalNo.Conference.ToString();
                    }
                    else
                    {
                        pModel.TerminalID = DefaultTerminalNo.Conference.ToString();
                    }
                }
                else if (pModel.PosTabID > 0)
                {
                    // This branch is reached by POS-tab transactions with an empty terminal ID,
                    // which default to POS.
                    pModel.TerminalID = DefaultTerminalNo.POS.ToString();
                }
                else if (string.IsNullOrEmpty(pModel.TerminalID))
                {
                    // Non-POS transactions with no terminal default to Accomodation, and any other
                    // existing terminal ID is kept.
                    pModel.TerminalID = DefaultTerminalNo.Accomodation.ToString();
                }
            }

            return pModel.TerminalID;
        }

        private static async Task<SdhTransactionModel> saveLevyTransactions(SdhTransactionModel pModel, int pSourceTransactionID,
                                                                            bool pIsCashSale, bool pIsQuote,
                                                                            int pActiveUserID, string pTerminalID, string pPosTerminalID, DateTime pDateCreated,
                                                                            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Nothing is saved when there are no levies or no positive source ID, and
            // AmountInclLevies is then left as it is.
            if (pModel.LevyTrans == null || pModel.LevyTrans.Count <= 0 || pSourceTransactionID <= 0) return pModel;

            // AmountInclLevies is rebuilt from the base Amount plus the saved amount of every
            // non-credit levy. For example, Amount 100 with a levy of 5 and a credit levy of 2
            // gives 105.
            pModel.AmountInclLevies = pModel.Amount;
            for (int i=0; i < pModel.LevyTrans.Count; i++)
            {
                // Each levy is tied to its source transaction and given the terminals before
                // saving, so they are stored with it.
                pModel.LevyTrans[i].LevySource_TransactionID = pSourceTransactionID;
                pModel.LevyTrans[i].TerminalID = pTerminalID;
                pModel.LevyTrans[i].POSTerminalID = pPosTerminalID;
                // Quotes go through InsertQuote and other levies through doSave, sharing DB and
                // pDBTran when given. The saved model replaces the list entry, so the total below
                // uses what was stored.
                pModel.LevyTrans[i] = pIsQuote
                    ? await InsertQuote(pModel.LevyTrans[i], pDateCreated, pModel.LevyTrans[i].AccountID, pModel.LevyTrans[i].ReservationID, pActiveUserID, DB, pDBTran)
                    : await doSave(pModel.LevyTrans[i], pDateCreated, pModel.LevyTrans[i].AccountID, pModel.LevyTrans[i].ReservationID, pModel.LevyTrans[i].OriginalReservationID, -1, -1, pIsCashSale, false, false, false, pActiveUserID, true, false, DB, pDBTran);

                if (pModel.LevyTrans[i].LevyRateType != (int) RateLevyTypes.Credit)
                    pModel.AmountInclLevies += pModel.LevyTrans[i].Amount;

            }

            return pModel;
        }

        public static async Task<int> GetMainContactID(int pTransactionID)
        {
            // The subquery finds the reservation the transaction was transferred from, and the
            // outer query returns that reservation's contact.
            var pQry = "SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " +
                "(SELECT T.TransferedFrom_ReservationID FROM SdTransactions T WITH (NOLOCK) WHERE T.TransactionID = " + pTransactionID + ")";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(pQry);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read, and the method returns as soon as it
                            // exists.
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch
            {
            }

            // -1 is returned both when no row matches and when the query throws.
            return -1;
        }
    }
}
