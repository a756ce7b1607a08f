/*
 * Returns the next value of the SQL Server sequence named "Seq_" plus the given name. For example,
 * "SdlReportFavorites" reads [Seq_SdlReportFavorites]. Any "]" in the name is doubled so the name
 * stays inside the bracketed identifier.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;

namespace BelraBex
{
    public class SdlSequence
    {
        public static async Task<int> GetNextValue(string sequenceName)
        {
            int nextVal = -1;
            try
            {
                using (DatabaseInterface.IDatabase DBHand = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DBHand.CreateCommand("SELECT NEXT VALUE FOR [Seq_"+sequenceName.Replace("]", "]]")+"]");

                    using (DbDataReader reader = await DBHand.ExecuteReader(true))
                    {
                        if (await reader.ReadAsync())
                        {
                            nextVal = reader.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get next Sequence", ex);
            }
            // If no row came back, nextVal is still -1, and the name is reported as an unknown
            // sequence.
            if (nextVal == -1)
            {
                throw new Exception("Unknown Sequence "+sequenceName);
            }

            return nextVal;
        }
    }
}
