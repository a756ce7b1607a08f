namespace TorteBex.Cashup
{
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// The outlets the venue's POS terminals trade for
    /// </summary>
    public static class Company
    {
        /// <summary>
        /// The outlet of each POS terminal by its terminal number: the name of the revenue centre the terminal
        /// books to (SdPOSTerminals.RevGroup), or the terminal's own name when it books to none
        /// </summary>
        public static Dictionary<string, string> CompanyNames()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT PTS.TerminalNo, ISNULL(PR.Name, PTS.TerminalName) FROM SdPOSTerminals PTS WITH (NOLOCK) " +
                "LEFT JOIN SdlPOSRevenueCentres PR WITH (NOLOCK) ON PR.POSRevenueID = PTS.RevGroup WHERE PTS.TerminalNo IS NOT NULL", "").Result);
            foreach (DataRow r in table.Rows)
            {
                string terminalNo = r[0].ToString().Trim();
                if (!names.ContainsKey(terminalNo))
                    names.Add(terminalNo, r[1] == System.DBNull.Value ? "" : r[1].ToString().Trim());
            }
            return names;
        }
    }
}
