/*
 * Database kinds. MSSQL is 0, so it is the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum SdlDBName
    {
        MSSQL = 0,
        Access = 1,
    }
}
