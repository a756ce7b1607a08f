/*
 * Stores and loads one POS interface setup for the active venue in the SdPosSetup table. SaveInfo
 * checks whether a row already exists for the venue. It then builds either an INSERT with a new
 * sequence ID or an UPDATE keyed by VenueID, runs it, and sets Saved from the affected row count.
 * LoadAll fills a fresh model from the venue's row, or returns defaults with Saved false when
 * there is none. Both methods read SdlCache.ActiveVenue, so it must be set before either is
 * called. Neither catches exceptions, so database errors reach the caller.
 */
namespace BelraBex
{
    public class POSInterfaceInfo
    {
        /// <summary>
        /// Changes pModel in place and returns the same instance. Any VenueID the caller set is
        /// replaced by the active venue.
        /// </summary>
        public static async System.Threading.Tasks.Task<Infrastructure.Common.Models.POSInteraceInfoModel> SaveInfo(Infrastructure.Common.Models.POSInteraceInfoModel pModel)
        {
            // Saved starts false so that only the row count below can turn it true. If a query
            // throws, no new value is set on it.
            pModel.Saved = false;
            pModel.VenueID = SdlCache.ActiveVenue.VenueID;
            // VenID stays 0 when the venue has no row yet, and that 0 selects the INSERT branch.
            int VenID = 0;
            string strQry = "SELECT VenueID"
                            + " FROM SdPosSetup WITH (NOLOCK)"
                            + " WHERE VenueID=" + pModel.VenueID;
            System.Data.DataTable DT = SdlCache.GetDataTable(await SdlCache.GetDataSet(strQry));
            if (DT.Rows.Count > 0)
            {
                // Only the first row is read. Its first column is VenueID, which is non-zero
                // whenever a row exists.
                VenID = DBUtils.SQLObjectGetId(DT.Rows[0].ItemArray[0]);
            }

            //Add it to the database. Create SQL the statement.
            if (VenID == 0)
            {
                //Save to database
                //INSERT INTO
                pModel.PosSetupID = await SdlSequence.GetNextValue("SdPosSetup");
                // The column list and the VALUES list must stay in the same order, including pairs
                // written Len-before-Col such as SplitLen/SplitCol, ExcLen/ExcCol and
                // RecLen/RecCol. A Directory or Delimiter that is null or only whitespace becomes
                // SQL NULL. Otherwise the value is trimmed and its single quotes are doubled, so "
                // C:\POS's " is written as 'C:\POS''s'. Integer fields are appended as plain
                // numbers.
                strQry = "INSERT INTO SdPosSetup"
                         + " (PosSetupID"
                         + ",VenueID"
                         + ",PosFileType"
                         + ",ProductID"
                         + ",Directory"
                         + ",Delimiter"
                         + ",DateCol"
                         + ",DateLen"
                         + ",AccountCol"
                         + ",AccountLen"
                         + ",SplitLen"
                         + ",SplitCol"
                         + ",RoomLen"
                         + ",RoomCol"
                         + ",TermCol"
                         + ",TermLen"
                         + ",TipCol"
                         + ",TipLen"
                         + ",VatCol"
                         + ",VatLen"
                         + ",ExcLen"
                         + ",ExcCol"
                         + ",RecLen"
                         + ",RecCol"
                         + ",Port"
                         +") VALUES ("
                         + DBUtils.SQLSetIdStr(pModel.PosSetupID) + ","
                         + DBUtils.SQLSetIdStr(pModel.VenueID) + ","
                         + DBUtils.SQLSetIdStr(pModel.FileTypeID) + ","
                         + DBUtils.SQLSetIdStr(pModel.ProductID) + ","
                         + (pModel.Directory == null || pModel.Directory.Trim().Length == 0 ? "NULL" : "'" + pModel.Directory.Trim().Replace("'", "''") + "'") + ","
                         + (pModel.Delimiter == null || pModel.Delimiter.Trim().Length == 0 ? "NULL" : "'" + pModel.Delimiter.Trim().Replace("'", "''") + "'") + ","
                         + pModel.DateCol + ","
                         + pModel.DateLen + ","
                         + pModel.AccountCol + ","
                         + pModel.AccountLen + ","
                         + pModel.SplitLen + ","
                         + pModel.SplitCol + ","
                         + pModel.RoomLen + ","
                         + pModel.RoomCol + ","
                         + pModel.TermCol + ","
                         + pModel.TermLen + ","
                         + pModel.TipCol + ","
                         + pModel.TipLen + ","
                         + pModel.VatCol + ","
                         + pModel.VatLen + ","
                         + pModel.ExcLen + ","
                         + pModel.ExcCol + ","
                         + pModel.RecLen + ","
                         + pModel.RecCol + ","
                         + pModel.Port
                         + ")";

            }
            else
            {
                // Leaves PosSetupID and the TabletPOS columns untouched. It rewrites every other
                // setup column on the venue's row or rows.
                strQry = "UPDATE SdPosSetup SET"
                         + " VenueID=" + DBUtils.SQLSetIdStr(pModel.VenueID)
                         + ",PosFileType=" + DBUtils.SQLSetIdStr(pModel.FileTypeID)
                         + ",ProductID=" + DBUtils.SQLSetIdStr(pModel.ProductID)
                         + ",Directory=" + (pModel.Directory == null || pModel.Directory.Trim().Length == 0 ? "NULL" : "'" + pModel.Directory.Trim().Replace("'", "''") + "'")
                         + ",Delimiter=" + (pModel.Delimiter == null || pModel.Delimiter.Trim().Length == 0 ? "NULL" : "'" + pModel.Delimiter.Trim().Replace("'", "''") + "'")
                         + ",DateCol=" + pModel.DateCol
                         + ",DateLen=" + pModel.DateLen
                         + ",AccountCol=" + pModel.AccountCol
                         + ",AccountLen=" + pModel.AccountLen
                         + ",SplitLen=" + pModel.SplitLen
                         + ",SplitCol=" + pModel.SplitCol
                         + ",RoomLen=" + pModel.RoomLen
                         + ",RoomCol=" + pModel.RoomCol
                         + ",TermCol=" + pModel.TermCol
                         + ",TermLen=" + pModel.TermLen
                         + ",TipCol=" + pModel.TipCol
                         + ",TipLen=" + pModel.TipLen
                         + ",VatCol=" + pModel.VatCol
                         + ",VatLen=" + pModel.VatLen
                         + ",ExcLen=" + pModel.ExcLen
                         + ",ExcCol=" + pModel.ExcCol
                         + ",RecLen=" + pModel.RecLen
                         + ",RecCol=" + pModel.RecCol
                         + ",Port=" + pModel.Port
                         + " WHERE VenueID=" + pModel.VenueID;
            }

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strQry, null);
                // Saved becomes true when at least one row was inserted or updated, and false when
                // none was.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }

            return pModel;
        }

        /// <summary>
        /// Returns a new model on each call. When the venue has no row, FileTypeID is 2, Saved is
        /// false and the other fields keep the model's own defaults.
        /// </summary>
        public static async System.Threading.Tasks.Task<Infrastructure.Common.Models.POSInteraceInfoModel> LoadAll()
        {
            Infrastructure.Common.Models.POSInteraceInfoModel model = new Infrastructure.Common.Models.POSInteraceInfoModel();
            model.FileTypeID = 2;

            // TabletPOSCode, TabletPOSKey and TabletPOSAuth are selected at ordinals 23 to 25 but
            // are not copied into the model below.
            string strQry = "SELECT"
                            + " PosFileType,ProductID,Directory,Delimiter,DateCol,DateLen,AccountCol"
                            + ",AccountLen,SplitLen,SplitCol,RoomLen,RoomCol,TermCol,TermLen,TipCol"
                            + ",TipLen,VatCol,VatLen,ExcLen,ExcCol,RecLen,RecCol,Port,TabletPOSCode,TabletPOSKey,TabletPOSAuth"
                            + " FROM SdPosSetup WITH (NOLOCK)"
                            + " WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
            System.Data.DataTable DT = SdlCache.GetDataTable(await SdlCache.GetDataSet(strQry));
            if (DT.Rows.Count > 0)
            {
                // Every field is read by ordinal, so the select list order must match the indexes
                // 0 to 22.
                model.FileTypeID = DBUtils.SQLObjectGetId(DT.Rows[0].ItemArray[0]);
                model.ProductID = DBUtils.SQLObjectGetId(DT.Rows[0].ItemArray[1]);
                model.Directory = DBUtils.SQLObjectGetString(DT.Rows[0].ItemArray[2]);
                model.Delimiter = DBUtils.SQLObjectGetString(DT.Rows[0].ItemArray[3]);
                // Convert.ToInt32 throws on DBNull, so these column and length fields must be
                // non-NULL in the stored row.
                model.DateCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[4]);
                model.DateLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[5]);
                model.AccountCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[6]);
                model.AccountLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[7]);
                model.SplitLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[8]);
                model.SplitCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[9]);
                model.RoomLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[10]);
                model.RoomCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[11]);
                model.TermCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[12]);
                model.TermLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[13]);
                model.TipCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[14]);
                model.TipLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[15]);
                model.VatCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[16]);
                model.VatLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[17]);
                model.ExcLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[18]);
                model.ExcCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[19]);
                model.RecLen = System.Convert.ToInt32(DT.Rows[0].ItemArray[20]);
                model.RecCol = System.Convert.ToInt32(DT.Rows[0].ItemArray[21]);
                // Port is the only numeric column with a NULL fallback: a NULL port loads as 1600.
                if (DT.Rows[0].ItemArray[22] == System.DBNull.Value)
                {
                    model.Port = 1600;
                }
                else
                {
                    model.Port = System.Convert.ToInt32(DT.Rows[0].ItemArray[22]);
                }
                // Saved true here means the values came from a stored row.
                model.Saved = true;
            }

            return model;
        }
    }
}
