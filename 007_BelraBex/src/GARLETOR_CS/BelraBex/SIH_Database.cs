/*
 * Writes and removes rows of the SxConferenceSetup table by building SQL text and running it
 * through a handler from DatabaseHandlers.DatabaseHandler.GetDatabaseHandler, which each call
 * disposes when it finishes. Save inserts only models whose LinkID is -1, taking a new key from
 * SdlSequence before the insert. DeleteAllonProduct clears the setups of one product within a
 * conference reservation. A database failure in either method surfaces as a wrapped Exception that
 * keeps the original as its inner exception.
 */
using System;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Database Handling Routines for Conference Setups
    /// </summary>
    public class SdhSxConferenceSetup
    {
        /// <summary>
        /// Removes every setup row for the given conference reservation and product whose
        /// ReservationID equals pReservationID or is NULL, so rows with no reservation are removed
        /// too. It returns true when at least one row was deleted and false when none matched.
        /// </summary>
        public static async Task<bool> DeleteAllonProduct(int pConfID, int pProdID, int pReservationID)
        {
            try
            {
                string SQLCmd = "DELETE FROM SxConferenceSetup WHERE Conf_ReservationID=" + pConfID.ToString() + " AND ProductID=" + pProdID.ToString() + " AND (ReservationID=" + pReservationID.ToString() + " OR ReservationID IS NULL)";

                using (DatabaseHandlers.DatabaseInterface.IDatabase Sdb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    Sdb.CreateCommand(SQLCmd);

                    return await Sdb.ExecuteNonQuery() > 0;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete Conference Setups", ex);
            }
        }

        public static async Task<SdhSxConferenceSetupModel> Save(SdhSxConferenceSetupModel pModel)
        {
            pModel.Saved = false;
            // Any LinkID other than -1 is taken as already stored: the model comes back with Saved
            // set to true and nothing is written, so this method never updates an existing row.
            if (pModel.LinkID != -1)
            {
                pModel.Saved = true;
                return pModel;
            }

            // The new key is assigned to the model before the insert runs, so it stays on the
            // model even if the insert then fails.
            pModel.LinkID = await SdlSequence.GetNextValue("SxConferenceSetup");

            string strLinkID = DBUtils.SQLSetIdStr(pModel.LinkID);
            string strConferenceSetupID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupID);
            string strConf_ResID = DBUtils.SQLSetIdStr(pModel.ConfResID);
            string strConferenceSetupTypeID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupTypeID);
            string strProductID = DBUtils.SQLSetIdStr(pModel.ProductID);
            string strQTY = DBUtils.SQLSetIdStr(pModel.QTY);
            string strStartTime = await Tables.SQLString("GarletorConferenceSetups", "StartTime", pModel.StartTime);
            string strDescription = await Tables.SQLString("GarletorConferenceSetups", "Description", pModel.Description, false);

            string strSQL = "INSERT INTO SxConferenceSetup (LinkID,ConferenceSetupID,Conf_ReservationID,ConferenceSetupTypeID,ProductID,QTY,StartTime,Description,CateringMenuItemID,RunningOrderMenuItemID,RunningOrderConferenceSetupID,ReservationID) " +
            "VALUES (" + strLinkID + "," + strConferenceSetupID + "," + strConf_ResID + "," + strConferenceSetupTypeID + "," + strProductID + "," + strQTY + "," + strStartTime + "," + strDescription + "," 
            + DBUtils.SQLSetIdStr(pModel.CateringMenuItemID) + "," + DBUtils.SQLSetIdStr(pModel.RunningOrderMenuItemID) + "," + DBUtils.SQLSetIdStr(pModel.RunningOrderConferenceSetupID) + "," + DBUtils.SQLSetIdStr(pModel.ReservationID) + ")";

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    DB.CreateCommand(strSQL);
                    pModel.Saved = (await DB.ExecuteNonQuery() > 0);
                    return pModel;
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not save ConferenceSetupID=" + pModel.ConferenceSetupID, ex);
                }
            }
        }
    }
}
