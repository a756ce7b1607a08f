/*
 * Log subcategories with no explicit values, so each member takes its position in the list, from
 * Default (0) to Accounts (30). Inserting or reordering members changes the number of every member
 * after it.
 */
namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lordalia Logging Subcategories
    /// </summary>
    public enum LordaliaLogCategory
    {
        Default,
        Reservation,
        Availability,
        Rate,
        Error,
        General,
        None,
        Semooc,
        UserException,
        Venue,
        Unspecified,
        System,
        Debug,
        Application,
        Web,
        Undefined,
        UnHandledError,
        LordaliaLog,
        LogFile,
        Desktop,
        CommandApplication,
        BACKOFFICE,
        All,
        Accounting,
        PastelExport,
        /// <summary>
        /// NONE is a separate member with value 25. It is not an alias of None, which is 6.
        /// </summary>
        NONE,
        Logs,
        Exception,
        Database,
        Communication,
        Accounts
    }
}
