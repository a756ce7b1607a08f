using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BelraBex
{
    public partial class DBUtils
    {
        /// <summary>
        /// The venue (unit) the reports are for as a one-row table: its name and its short description; pGroupName
        /// is the company it trades under
        /// </summary>
        public static DataTable SQLGetUnitInfo(out string pGroupName)
        {
            pGroupName = "";
            DataSet dataSet = SdlCache.GetDataSet("SELECT Name, WebDescriptionShort, CompanyName FROM SdVenues WITH (NOLOCK) WHERE VenueID>0 ORDER BY VenueID").Result;
            DataTable table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
            if (table.Rows.Count > 0)
            {
                pGroupName = SQLObjectGetString(table.Rows[0][2]);
            }
            return table;
        }

        /// <summary>
        /// The users whose transactions the cash-ups hold (their attendants), by user ID, with their display names
        /// (first name and last name, as SdlUser.UserDisplayName gives them)
        /// </summary>
        public static Dictionary<int, string> LoadAttendants(List<int> pCashupIDs)
        {
            Dictionary<int, string> attendants = new Dictionary<int, string>();
            if (pCashupIDs == null || pCashupIDs.Count == 0)
                return attendants;

            DataSet dataSet = SdlCache.GetDataSet("SELECT U.UserID, U.Firstname, U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID IN (SELECT T.UserID FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber IN (" +
                                                  string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")) ORDER BY U.UserID").Result;
            if (dataSet.Tables.Count > 0)
            {
                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    int userID = SQLObjectGetId(dr[0]);
                    if (!attendants.ContainsKey(userID))
                        attendants.Add(userID, SQLObjectGetString(dr[1]) + " " + SQLObjectGetString(dr[2]));
                }
            }
            return attendants;
        }
    }
}
