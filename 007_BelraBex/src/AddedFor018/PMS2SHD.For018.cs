using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Wrapper;
using static Infrastructure.Common.SHD.Models;
using static Infrastructure.Common.SHD.Structs;

namespace BelraBex.SHD
{
    /// <summary>
    /// 018's questions to SHD about the venue's client record: its online banking (SHD's /Client/GetBankingDetails, as 018's
    /// IsDojoClient reads it) and the venue details SHD keeps.
    /// </summary>
    public static partial class PMS2SHD
    {
        /// <summary>Whether SHD holds an active banking product for the venue: the MOTO one when pMoto, else the online one.</summary>
        public static bool BankingActive(bool pMoto)
        {
            BankingDetails details = getBankingDetails(SdlCache.ActiveVenue.VenueID);
            if (details == null)
            {
                return false;
            }
            return pMoto ? (details.MotoProductID > 0 && !string.IsNullOrEmpty(details.MotoCode))
                         : (details.NormalProductID > 0 && !string.IsNullOrEmpty(details.NormalCode));
        }

        /// <summary>Whether the venue's online banking product at SHD is Lordalia's BPay.</summary>
        public static bool IsLordaliaBpayClient(int pVenueID)
        {
            BankingDetails details = getBankingDetails(pVenueID > 0 ? pVenueID : SdlCache.ActiveVenue.VenueID);
            return details != null && details.NormalProductID == (int)HospitalityProductTypes.BPay;
        }

        /// <summary>Whether SHD's client record of the venue has CED (SHD answers it from its client record).</summary>
        public static bool ClientHasCED()
        {
            return new CommunicationWrapper(APIs.SHD).Get<bool>("/Client/ClientHasCED?pClientID=" + SdlCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Stores the survey and Majestic interface switches in the venue's settings (SdVenues) and sends the venue's details
        /// (rooms, conference rooms, version, web services) to SHD.
        /// </summary>
        public static async Task UpdateVenueInfo(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            int rooms = 0;
            int confRooms = 0;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE " + SdlCache.GetSharedTableName("SdVenues") + " SET ActivateSurveyInterface=@Survey,ActivateMajesticInterface=@Majestic WHERE VenueID>0");
                DB.AddParameter("@Survey", DbType.Boolean, pActivateSurveyInterface, ParameterDirection.Input);
                DB.AddParameter("@Majestic", DbType.Boolean, pActivateMajesticInterface, ParameterDirection.Input);
                await DB.ExecuteNonQuery();

                DB.CreateCommand("SELECT (SELECT COUNT(*) FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID WHERE T.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + " AND P.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")," +
                                 "(SELECT COUNT(*) FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID WHERE T.ProductTypeType=" + (int)ProductTypeTypes.Conference + " AND P.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                using (var reader = await DB.ExecuteReader())
                {
                    if (await reader.ReadAsync())
                    {
                        rooms = await DB.SQLGetZeroId(reader, 0);
                        confRooms = await DB.SQLGetZeroId(reader, 1);
                    }
                }
            }

            Version version = typeof(PMS2SHD).Assembly.GetName().Version ?? new Version(0, 0, 0, 0);
            var info = new PMSSaveStruct
            {
                pVenueID = SdlCache.ActiveVenue.VenueID,
                pRooms = rooms,
                pConfRooms = confRooms,
                pMajorVersion = version.Major,
                pMinorVersion = version.Minor,
                pBuildVersion = version.Build,
                pRevisionVersion = version.Revision,
                pActivateSurveyInterface = pActivateSurveyInterface,
                pActivateMajesticInterface = pActivateMajesticInterface,
            };
            await new CommunicationWrapper(APIs.SHD).PostAsync<bool>("/Client/SavePMSInfo", info);
        }

        private static BankingDetails getBankingDetails(int pVenueID)
        {
            return new CommunicationWrapper(APIs.SHD).Get<BankingDetails>("/Client/GetBankingDetails?pClientID=" + pVenueID);
        }
    }
}
