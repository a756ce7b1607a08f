/*
 * Resolves configuration values such as connection strings from environment variables. Callers
 * pass a HostedServices.ConnType member, and GetEnvironmentVariable turns it into a variable name
 * and reads the process-level value. If that value is missing or empty, it falls back to the
 * machine-level value. No state is kept, so each call reads the environment afresh.
 */
namespace AzurePortal
{
    using System;

    public class HostedServices
    {
        /// <summary>
        /// Returns the value for the given kind, or an empty string for an enum value without a
        /// case. If neither scope defines the name, the result is what the machine lookup returns
        /// for an absent variable, which is null, so callers should check for both null and empty.
        /// </summary>
        public static string GetEnvironmentVariable(ConnType pConnType)
        {
            string VarName = string.Empty;
            // Each case maps a member to the environment variable of the same name, apart from
            // AZUREEMAIL. A ConnType member with no case here falls to default and yields an empty
            // string.
            switch (pConnType)
            {
                case ConnType.CRSDB: VarName = "CRSDB"; break;
                case ConnType.AUTHDB: VarName = "AUTHDB"; break;
                case ConnType.HOSTEDDB: VarName = "HOSTEDDB"; break;
                case ConnType.WEBAPI: VarName = "WEBAPI"; break;
                case ConnType.PMS2WEBAPI: VarName = "PMS2WEBAPI"; break;
                case ConnType.SHDAPI: VarName = "SHDAPI"; break;
                case ConnType.OnlinePortalAPI: VarName = "OnlinePortalAPI"; break;
                case ConnType.EnvType: VarName = "EnvType"; break;
                case ConnType.EnvRegion: VarName = "EnvRegion"; break;
                case ConnType.HOSTED: VarName = "HOSTED"; break;
                case ConnType.WEB2PMS: VarName = "WEB2PMS"; break;
                case ConnType.CLIENTSBACKUPS: VarName = "CLIENTSBACKUPS"; break;
                case ConnType.STORAGECONN: VarName = "STORAGECONN"; break;
                case ConnType.EGUEST: VarName = "EGUEST"; break;
                case ConnType.DOCUMENTVIEWER: VarName = "DOCUMENTVIEWER"; break;
                case ConnType.SEMPERAPI: VarName = "SEMPERAPI"; break;
                case ConnType.ATTACHMENTSBLOB: VarName = "ATTACHMENTSBLOB"; break;
                case ConnType.REDISCACHE: VarName = "REDISCACHE"; break;
                case ConnType.SOLRCON: VarName = "SOLRCON"; break;
                case ConnType.UPLOADBACKUP: VarName = "UPLOADBACKUP"; break;
                case ConnType.LISTBACKUPS: VarName = "LISTBACKUPS"; break;
                case ConnType.DOWNLOADBACKUP: VarName = "DOWNLOADBACKUP"; break;
                case ConnType.LOGSAPI: VarName = "LOGSAPI"; break;
                case ConnType.WEB2APIR: VarName = "WEB2APIR"; break;
                case ConnType.SOLRAUTH: VarName = "SOLRAUTH"; break;
                case ConnType.BOOKINGRQ: VarName = "BOOKINGRQ"; break;
                // Here the variable name differs from the member name, so renaming the member does
                // not change which variable is read.
                case ConnType.AZUREEMAIL: VarName = "COMMUNICATION_SERVICES_CONNECTION_STRING"; break;
                case ConnType.SOLRCOL: VarName = "SOLRCOL"; break;
                case ConnType.SHORTURLAPI: VarName = "SHORTURLAPI"; break;
                case ConnType.GOS: VarName = "GOS"; break;
                case ConnType.HOSTEDBYCLIENT: VarName = "HOSTEDBYCLIENT"; break;
                case ConnType.SQL_SERVER_SERVER: VarName = "SQL_SERVER_SERVER"; break;

                default:
                    return string.Empty;
            }
            string szValue = string.Empty;
            if (VarName != string.Empty)
            {
                szValue = Environment.GetEnvironmentVariable(VarName);
                // The machine scope is read only when the process value is null or empty, so a
                // process-level setting overrides the machine one. For example, with no process
                // value and a machine value set, the machine value is returned.
                if (szValue == null || szValue == string.Empty) szValue = Environment.GetEnvironmentVariable(VarName, EnvironmentVariableTarget.Machine);
            }
            else
                return string.Empty;
            return szValue;
        }

        /// <summary>
        /// Members take implicit integer values in declaration order (CRSDB is 0, PMS2WEBAPI is 3,
        /// WEBAPI is 5), which is not the switch order. Inserting a member shifts the value of
        /// every member after it.
        /// </summary>
        public enum ConnType
        {
            CRSDB,
            AUTHDB,
            HOSTEDDB,
            PMS2WEBAPI,
            SHDAPI,
            WEBAPI,
            OnlinePortalAPI,
            EnvType, // 0 = Live | 1 = Demo | 2 = Debug | 3 = Development
            EnvRegion, // 1=ZA | 2=AP | 3=EU
            HOSTED,
            WEB2PMS,
            CLIENTSBACKUPS,
            STORAGECONN,
            EGUEST,
            DOCUMENTVIEWER,
            SEMPERAPI,
            ATTACHMENTSBLOB,
            REDISCACHE,
            SOLRCON,
            UPLOADBACKUP,
            LISTBACKUPS,
            DOWNLOADBACKUP,
            LOGSAPI,
            WEB2APIR,
            SOLRAUTH,
            BOOKINGRQ,
            AZUREEMAIL,
            SOLRCOL,
            SHORTURLAPI,
            GOS,
            HOSTEDBYCLIENT,
            SQL_SERVER_SERVER,
        }
    }
}
