/*
 * Builds a typed DataSet by hand, holding one AppSettings table whose five string columns map to
 * XML attributes, so the settings are read and written as attributes of a single element. The
 * nested table class supplies typed row creation through GetRowType and NewRowFromBuilder. The row
 * class exposes each column as a property that throws StrongTypingException on DBNull, with an
 * IsXxxNull method for checking first.
 */
using System;
using System.Data;

namespace JalvaVel
{
    /// <summary>
    /// The old Semper.config file (Config.xsd): one AppSettings element whose attributes hold the settings.
    /// </summary>
    [Serializable]
    public class Config : DataSet
    {
        private readonly AppSettingsDataTable mAppSettings;

        public Config()
        {
            DataSetName = "Config";
            Namespace = "http://tempuri.org/Config.xsd";
            mAppSettings = new AppSettingsDataTable();
            // The table has to be in Tables for XML reads and writes of the set to include it.
            Tables.Add(mAppSettings);
        }

        public AppSettingsDataTable AppSettings
        {
            get { return mAppSettings; }
        }

        public class AppSettingsDataTable : DataTable
        {
            private static readonly string[] mColumns = { "ConnectionString", "DBServerString", "IDPrefix", "ReportsPath", "AutoSave" };

            public AppSettingsDataTable() : base("AppSettings")
            {
                Namespace = "http://tempuri.org/Config.xsd";
                foreach (string column in mColumns)
                {
                    // MappingType.Attribute makes each column an attribute of the AppSettings
                    // element instead of a child element.
                    Columns.Add(new DataColumn(column, typeof(string), null, MappingType.Attribute));
                }
            }

            public AppSettingsRow this[int pIndex]
            {
                get { return (AppSettingsRow)Rows[pIndex]; }
            }

            public AppSettingsRow NewAppSettingsRow()
            {
                return (AppSettingsRow)NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(AppSettingsRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes NewRow and loaded rows AppSettingsRow
            /// instances, so the casts in the indexer and NewAppSettingsRow succeed.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder pBuilder)
            {
                return new AppSettingsRow(pBuilder);
            }
        }

        public class AppSettingsRow : DataRow
        {
            internal AppSettingsRow(DataRowBuilder pBuilder) : base(pBuilder)
            {
            }

            public string ConnectionString { get { return get("ConnectionString"); } set { this["ConnectionString"] = value; } }
            public string DBServerString { get { return get("DBServerString"); } set { this["DBServerString"] = value; } }
            public string IDPrefix { get { return get("IDPrefix"); } set { this["IDPrefix"] = value; } }
            public string ReportsPath { get { return get("ReportsPath"); } set { this["ReportsPath"] = value; } }
            public string AutoSave { get { return get("AutoSave"); } set { this["AutoSave"] = value; } }

            public bool IsConnectionStringNull() { return IsNull("ConnectionString"); }
            public bool IsDBServerStringNull() { return IsNull("DBServerString"); }
            public bool IsIDPrefixNull() { return IsNull("IDPrefix"); }
            public bool IsReportsPathNull() { return IsNull("ReportsPath"); }
            public bool IsAutoSaveNull() { return IsNull("AutoSave"); }

            private string get(string pColumn)
            {
                if (IsNull(pColumn))
                {
                    // Reading a DBNull column throws, so callers should check the matching
                    // IsXxxNull method first.
                    throw new StrongTypingException("The value for column '" + pColumn + "' in table 'AppSettings' is DBNull.", null);
                }

                return (string)this[pColumn];
            }
        }
    }
}
