/*
 * Loads and replaces a user's report favourites, which are named groups of report IDs kept in
 * SdlReportFavorites with the IDs stored as comma-separated text. LoadAll counts the user's rows,
 * reads at most that many and parses each Reports string into a list of ints. SaveAll deletes all
 * of the user's rows and reinserts each favourite under a fresh ID from SdlSequence, all in one
 * transaction. It marks each item and the whole model as Saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class SdlReportFavorites
    {
        public static async Task<SdlReportFavoritesModel> LoadAll(int pUserID)
        {
            SdlReportFavoritesModel reportsFavorites = new SdlReportFavoritesModel();
           
            // When the user has no rows, ReportFavorites stays null rather than becoming an empty
            // list.
            reportsFavorites.ReportFavorites = null;

            try
            {
				// The row count is taken first, and the read loop stops after that many rows, so
				// rows added between the two queries are ignored.
				int rows = await DBUtils.CountRows("SdlReportFavorites", "WHERE UserID="+pUserID.ToString());
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler("" ))
                {
                    if (rows > 0)
                    {
                        reportsFavorites.ReportFavorites = new System.Collections.Generic.List<ReportStruct>();
                        string SQL = "SELECT ReportFavoriteID,Name,Reports FROM SdlReportFavorites WHERE UserID="+pUserID.ToString();
                        
                        DB.CreateCommand(SQL);

                        using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            for (int x = 0; await SQLdta.ReadAsync(); x++)
                            {
                                if (x >=rows)
                                {
                                    break;
                                }


                                ReportStruct tmp = new ReportStruct();
                                tmp.mReportFavoriteID = await DB.SQLGetId(SQLdta,0);

                                // A NULL name is shown as "Unknown".
                                if (await SQLdta.IsDBNullAsync(1))
                                {
                                    tmp.mName = "Unknown";
                                }
                                else
                                {
                                    tmp.mName = SQLdta.GetString(1);
                                }

                                // mReports stays null for a NULL or blank column. Otherwise
                                // "3,7,12" becomes [3, 7, 12]. An empty entry, as in "3,,7", makes
                                // Convert.ToInt32 throw, and the whole load then fails.
                                tmp.mReports = null;
                                if (!await SQLdta.IsDBNullAsync(2))
                                {
									string tmpStr = SQLdta.GetString(2);
									if (tmpStr.Trim().Length>0)
									{
										string[] reports = tmpStr.Split(',');
										tmp.mReports = new System.Collections.Generic.List<int>();
										for (int y = 0; y < reports.Length; y++)
										{
										   tmp.mReports.Add(Convert.ToInt32(reports[y]));
										}
									}
                                }

                                reportsFavorites.ReportFavorites.Add(tmp);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Reports", ex);
            }
            return reportsFavorites;
        }
        public static async Task<SdlReportFavoritesModel> SaveAll(SdlReportFavoritesModel pModel, int pUserID)
        {
            
            // Saved is cleared first, so a null list or an exception leaves it false.
            pModel.Saved = false;
            if (pModel.ReportFavorites == null || pModel.ReportFavorites.Count < 0)
            {
                return pModel;
            }


            DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler("" );
            System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                if (pModel.ReportFavorites.Count >= 0)
                {
                    // Clear out any stale data
                    string deleteSQL = "DELETE FROM SdlReportFavorites WHERE ReportFavoriteID IS NOT NULL AND UserID="+pUserID.ToString();
                    DB.CreateCommand(deleteSQL, dbTran);
                    await DB.ExecuteNonQuery();
                }
                // Save Reports

                for (int x = 0; x < pModel.ReportFavorites.Count; x++)
                {
                    ReportStruct tmp = pModel.ReportFavorites[x];
                    // Each save draws new IDs from the sequence on a separate connection outside
                    // this transaction, so a rollback does not return the used values.
                    tmp.mReportFavoriteID = await SdlSequence.GetNextValue("SdlReportFavorites");
                    pModel.ReportFavorites[x] = tmp;
                    string ReportFavoriteID=DBUtils.SQLSetIdStr(pModel.ReportFavorites[x].mReportFavoriteID);
                    string Name=await Tables.SQLString("SdlReportFavorites","Name",pModel.ReportFavorites[x].mName);
                    string SQL = "INSERT INTO SdlReportFavorites (ReportFavoriteID,Name,UserID,Reports) VALUES (" + ReportFavoriteID + "," + Name+","+DBUtils.SQLSetIdStr(pUserID);

					// The report IDs are written as one quoted, comma-joined string, and the
					// trailing comma is cut off at 390. For example [4, 9] gives '4,9', while a
					// null or empty list gives ''.
					SQL=SQL+",'";
					if (pModel.ReportFavorites[x].mReports!=null)
					{
						if (pModel.ReportFavorites[x].mReports.Count>0)
						{
							for (int y=0;y<pModel.ReportFavorites[x].mReports.Count;y++)
							{
							   SQL=SQL+pModel.ReportFavorites[x].mReports[y].ToString()+",";
							}
							SQL=SQL.Substring(0,SQL.Length-1);
						}
					}
					SQL=SQL+"')";
                    DB.CreateCommand(SQL, dbTran);
					int rowsAffected = await DB.ExecuteNonQuery();

                    // An item counts as saved when its insert affected at least one row.
                    tmp.Saved = (rowsAffected > 0);

                    pModel.ReportFavorites[x] = tmp;
                }

                // The model counts as saved only when every item was saved.
                pModel.Saved = !pModel.ReportFavorites.Any(report => !report.Saved);

                dbTran.Commit();

                return pModel;
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still holds a connection, and
                // the error is then rethrown wrapped.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not save the Rate", ex);
            }
            finally
            {
                // The transaction is disposed before the connection it uses.
                dbTran?.Dispose();
                DB?.Dispose();
            }
        }
    }
}
