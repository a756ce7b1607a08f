/*
 * Maps a SQL Server column type name, as read from INFORMATION_SCHEMA, to the full name of the
 * .NET type that holds its values, for example "System.Int32" for "int". It is one static lookup
 * with no state.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;

namespace BelraBex
{
    public class Column
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "INT" or "NVarChar" fall through to the
        /// default. A name carrying a size, such as "varchar(50)", also misses. The result is
        /// Type.ToString(), so varbinary gives "System.Byte[]" and float gives "System.Double".
        /// </summary>
        public static string GetCodeDataType(string pDataType)
        {
            switch (pDataType)
            {
                case "smallint":
                    return typeof(Int16).ToString();
                case "int":
                    return typeof(Int32).ToString();
                case "bigint":
                    return typeof(Int64).ToString();

                case "nvarchar":
                case "varchar":
                case "sysname":
                case "char":
                case "text":
                case "ntext":
                case "nchar":
                    return typeof(string).ToString();
                case "datetime":
                case "smalldatetime":
                    return typeof(DateTime).ToString();

                case "binary":
                case "image":
                case "timestamp":
                case "varbinary":
                    return typeof(Byte[]).ToString();

                case "numeric":
                case "decimal":
                case "money":
                case "smallmoney":
                    return typeof(decimal).ToString();

                case "bit":
                    return typeof(Boolean).ToString();

                case "tinyint":
                    return typeof(Byte).ToString();

                case "float":
                    return typeof(double).ToString();

                case "real":
                    return typeof(float).ToString();

                case "uniqueidentifier":
                    return typeof(Guid).ToString();

                case "sql_variant":
                    return typeof(object).ToString();

                // Any unlisted name maps to System.String, and so does null, because a switch on a
                // null string goes to the default branch.
                default:
                    return typeof(string).ToString();
            }
        }
    }
}
