/*
 * Builds a lookup list from any table by joining the given table, column, where and order text
 * into a SELECT and reading each row into an SdlLookupElement of id, name and active flag. Three
 * named tables are queried without IsActive and get false as the flag; every other table reads
 * IsActive. Search then scans such a list by ID.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

using DatabaseHandlers;
using Infrastructure.Common.Models;

namespace BelraBex
{
	public class SdlLookupList
	{
		public static async Task<SdlLookupListModel> Load(string tableName, string idColumn, string nameColumn, string whereClause, string orderClause)
        {
            SdlLookupListModel lookupList = new SdlLookupListModel();
            string strSQL;
            // whereClause and orderClause are inserted verbatim, so they must carry their own
            // WHERE and ORDER BY keywords or be empty.
            if (tableName == "SdlTitles")
            {
                strSQL = "SELECT " + idColumn + "," + nameColumn + ", IsActive FROM " + tableName + " WITH (NOLOCK) " + whereClause + " " + orderClause;
            }
            else if (tableName != "SlDependantTypes" && tableName != "SlTaskStatuses" && tableName != "SlCampaignStatuses")
            {
                strSQL = "SELECT " + idColumn + "," + nameColumn + ", IsActive FROM " + tableName + " WITH (NOLOCK) " + whereClause + " " + orderClause;
            }
            else
            {
                strSQL = "SELECT " + idColumn + "," + nameColumn + " FROM " + tableName + " WITH (NOLOCK) " + whereClause + " " + orderClause;
            }

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strSQL);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // This test must match the one that built the query, because column 2
                        // exists only when IsActive was selected.
                        if (tableName == "SdlTitles")
                        {
                            lookupList.List.Add(new SdlLookupElement(SQLdta.GetInt32(0), SQLdta.GetString(1), SQLdta.GetBoolean(2)));
                        }
                        else if (tableName != "SlDependantTypes" && tableName != "SlTaskStatuses" && tableName != "SlCampaignStatuses")
                        {
                            lookupList.List.Add(new SdlLookupElement(SQLdta.GetInt32(0), SQLdta.GetString(1), SQLdta.GetBoolean(2)));
                        }
                        else
                        {
                            lookupList.List.Add(new SdlLookupElement(SQLdta.GetInt32(0), SQLdta.GetString(1), false));
                        }
                    }
                }
            }
            return lookupList;
        }

        /// <summary>
        /// Returns the name of the first element whose ID matches; a null list or no match gives an
        /// empty string.
        /// </summary>
        public static string Search(int pID, List<SdlLookupElement> pList)
        {
            if (pList != null)
            {
                foreach (SdlLookupElement element in pList)
                {
                    if (element.ID == pID)
                    {
                        return element.name;
                    }
                }
            }
            return "";
        }
    }
}
