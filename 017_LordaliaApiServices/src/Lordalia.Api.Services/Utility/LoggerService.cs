using Infrastructure.Common.Enums;
using Logging;

namespace Lordalia.Api.Services.Utility
{
    /// <summary>
    ///     Writes the API's log entries through the common Lordalia logger.
    /// </summary>
    public static class LoggerService
    {
        public static void WriteLog(int pVenueID, LordaliaLogType pLogType, string pMessage, Exception pException = null)
        {
            try
            {
                CustomLogger.CreateLog(pVenueID, pLogType, pMessage, pException);
            }
            catch
            {
                // logging must never break the call that logs
            }
        }
    }
}
