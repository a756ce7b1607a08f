/*
 * Reads the old XML settings file through a DataSet named Config, with thin wrappers over its
 * AppSettings table and its rows. The wrappers tolerate missing parts: Count is 0 when the table
 * is absent, and ConnectionString is empty when the column is missing or null. Indexing a row
 * outside the range throws IndexOutOfRangeException naming that index.
 */
using System;
using System.Data;

namespace DatabaseHandlers
{
    /// <summary>
    /// The old XML configuration file (Semper.config): a data set named Config whose AppSettings table holds the settings row(s)
    /// </summary>
    public class Config : DataSet
    {
        public Config()
        {
            DataSetName = "Config";
        }

        public AppSettingsDataTable AppSettings
        {
            // A new wrapper is built over the current table on each access. A missing table gives
            // a null DataTable, which the wrapper handles.
            get { return new AppSettingsDataTable(Tables["AppSettings"]); }
        }

        public class AppSettingsDataTable
        {
            private readonly DataTable mTable;

            public AppSettingsDataTable(DataTable pTable)
            {
                mTable = pTable;
            }

            public int Count
            {
                get { return mTable == null ? 0 : mTable.Rows.Count; }
            }

            public AppSettingsRow this[int pIndex]
            {
                get
                {
                    // For example, with one row, index 0 returns it, while 1 or -1 throws.
                    if (mTable == null || pIndex < 0 || pIndex >= mTable.Rows.Count)
                        throw new IndexOutOfRangeException("Semper.config has no AppSettings row " + pIndex);
                    return new AppSettingsRow(mTable.Rows[pIndex]);
                }
            }
        }

        public class AppSettingsRow
        {
            private readonly DataRow mRow;

            public AppSettingsRow(DataRow pRow)
            {
                mRow = pRow;
            }

            public string ConnectionString
            {
                get
                {
                    // Both a missing column and a DBNull value give an empty string instead of
                    // throwing.
                    if (!mRow.Table.Columns.Contains("ConnectionString") || mRow.IsNull("ConnectionString"))
                        return string.Empty;
                    return mRow["ConnectionString"].ToString();
                }
            }
        }
    }
}
