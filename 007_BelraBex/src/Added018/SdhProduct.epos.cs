using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// The rooms the room pickers offer (018 GetAccommodationProductsSelection): the active accommodation products.
        /// </summary>
        public static List<ProductInfo> GetAccommodationProducts()
        {
            return GetProductsSelection(-1, true, false);
        }

        /// <summary>
        /// The products of a product type (018 GetProductsSelection), or, with no type given, those of the conference
        /// types (<paramref name="pIsConf"/>) or of the accommodation types; only the active ones when asked.
        /// </summary>
        public static List<ProductInfo> GetProductsSelection(int pProductTypeID, bool pOnlyActive, bool pIsConf)
        {
            return cachedProductInfos(P => (!pOnlyActive || P.IsActive)
                && (pProductTypeID > 0 ? P.ProductTypeID == pProductTypeID
                    : pIsConf ? SdhProductType.IsTypeConference(P.ProductTypeID) : SdhProductType.IsTypeAccommodation(P.ProductTypeID)));
        }

        /// <summary>
        /// The room types the booking wizard offers (018 GetWizardAccommodationProducts): the active accommodation types
        /// booked by the day (<paramref name="p24HourRooms"/>) or by the hour, each with its rooms that are free from
        /// <paramref name="pStartDate"/> to <paramref name="pEndDate"/> (hourly rooms at those times, the others at the
        /// venue's arrival and departure times); types with no free room are left out. Whether a type is booked by the day
        /// is read from SdlProductTypes.Is24Hours, as the wizard's room search (SdlVenueInfo.GetAvailableWizardRooms) reads
        /// it: the cached types lose it (SdhProductTypeModel clears Is24Hours for every accommodation type).
        /// </summary>
        public static async Task<List<WizardRoomTypeSelect>> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate)
        {
            string startTime = p24HourRooms ? "" : pStartDate.ToString("HH:mm");
            string endTime = p24HourRooms ? "" : pEndDate.ToString("HH:mm");
            List<AvailableProductsStruct> available = await SdhReservation.GetAvailableProducts(pStartDate, pEndDate, startTime, endTime, -1, false);

            List<int> typeIDs = new List<int>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ISNULL(Is24Hours," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(p24HourRooms));
                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        typeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }

            List<WizardRoomTypeSelect> roomTypes = new List<WizardRoomTypeSelect>();
            foreach (SdhProductTypeModel type in SdlCache.ProductTypes)
            {
                if (!type.IsActive || !type.IsAccommodation || !typeIDs.Contains(type.ProductTypeID))
                    continue;

                List<WizardRoom> rooms = available.Where(P => P.ProductTypeID == type.ProductTypeID)
                    .Select(P => new WizardRoom
                    {
                        ProductID = P.ProductID,
                        Name = P.ProductName,
                        Description = P.ProductDescription,
                        MaxPax = type.MaxPax,
                        Selected = false
                    }).ToList();
                if (rooms.Count == 0)
                    continue;

                roomTypes.Add(new WizardRoomTypeSelect
                {
                    ProductTypeID = type.ProductTypeID,
                    ProductTypeName = type.Name,
                    ProductTypeDescription = type.Description,
                    MaxPax = type.MaxPax,
                    Available = rooms.Count,
                    QtySelected = 0,
                    Rooms = rooms
                });
            }
            return roomTypes;
        }
    }
}
