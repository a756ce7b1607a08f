using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTaxes
    {
        /// <summary>
        /// The Malawi ESD tax that the buyer's invoice type sets (relief: the tax with ESD code 'E', export: 'B'; none: an empty
        /// TaxInfo) for a POS tab, an account, a contact or else the reservation, as MalawiESD.GetTaxInfoForAccountOrContactOrReservation
        /// finds it, looked up once per buyer while <paramref name="pCache"/> lives (one save of many transactions).
        /// </summary>
        public static async Task<TaxInfo> ResolveMalawiESDTaxInfoCached(Dictionary<string, TaxInfo> pCache, SdhReservationModel pReservation, int pContactID, int pAccountID, int pPosTabID)
        {
            int reservationID = pReservation != null ? pReservation.ReservationID : -1;
            string key = pPosTabID + "|" + pAccountID + "|" + pContactID + "|" + reservationID;

            if (pCache != null && pCache.TryGetValue(key, out TaxInfo cached))
            {
                return cached;
            }

            TaxInfo taxInfo = await ESD.Malawi.MalawiESD.GetTaxInfoForAccountOrContactOrReservation(pAccountID, pContactID, reservationID, pPosTabID);

            if (pCache != null)
            {
                pCache[key] = taxInfo;
            }
            return taxInfo;
        }
    }
}
