/*
 * Reads room products from the database for the SdhProduct class. One method lists the active
 * rooms of a given owner account, with tax, commission and admin contact. The other lists active
 * rooms that have no owner. Both build the SQL text inline, run a reader and map each row into a
 * response object, using defaults for NULL columns. The owner query can share a caller's handler
 * and transaction, while the unowned query opens and disposes its own.
 */
using static Infrastructure.Common.Models.SdhProductModel;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex {
    public partial class SdhProduct {
        /// <summary>
        /// Returns the owner's rooms ordered by name. On any exception it logs and returns the rows
        /// read so far, which may be none, instead of throwing.
        /// </summary>
        public static async Task<List<OwnerRoomListResponse>> GetOwnerRoomList(int pOwnerID, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null) {
            // get owner rooms from DB
            var res = new List<OwnerRoomListResponse>();

            // Tax arrives through left joins, so a room with no tax row yields a NULL percentage.
            // The GROUP BY over every selected column merges identical rows produced by the joins,
            // but a room linked to two taxes with different percentages still gives two rows.
            var sql = @"SELECT 
	P.ProductID AS RoomID 
	,P.Name AS RoomName 
	,T.Percentage AS TaxPerc 
	,P.OwnerCommissionPerc AS Comission 
	,P.OwnerComissionOnAccomOnly AS AccomOnly 
	,P.AdminContactID AS AdminContact
FROM  
	SdlProducts P WITH (NOLOCK) 
	LEFT JOIN SdlProductTypes PT WITH (NOLOCK)  
		ON PT.ProductTypeID = P.ProductTypeID 
	LEFT JOIN SxProductTypeTax PTT WITH (NOLOCK)  
		ON PTT.ProductTypeID = P.ProductTypeID 
	LEFT JOIN SdlTaxes T WITH (NOLOCK) 
		ON T.TaxID = PTT.TaxID
WHERE  
	P.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + @" 
	AND PT.ProductTypeType = " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.Rooms).ToString() + @" 
	AND P.OwnerAccountID = " + pOwnerID.ToString() + @"
GROUP BY  
	P.ProductID  
	,P.Name 
	,T.Percentage  
	,P.OwnerCommissionPerc 
	,P.OwnerComissionOnAccomOnly 
	,P.AdminContactID
ORDER BY  
	RoomName;";

            // Records whether this method created the handler, so finally disposes only a handler
            // it owns and leaves a caller-supplied one open.
            bool pStartDisposeOuter = (DB == null);

            try {

                if (DB == null) {

                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();

                }

                // The caller's transaction is passed through so the read runs inside it; null
                // means no transaction.
                DB.CreateCommand(sql, pDBTran);

                using (var reader = await DB.ExecuteReader()) {

                    while (await reader.ReadAsync()) {
                        var oResult = new OwnerRoomListResponse();

                        oResult.RoomID = await reader.IsDBNullAsync(0) ? 0 : reader.GetInt32(0);
                        oResult.RoomName = await reader.IsDBNullAsync(1) ? string.Empty : reader.GetString(1);
                        oResult.TaxPercentage = await reader.IsDBNullAsync(2) ? 0 : (float)Convert.ToDouble(reader.GetDouble(2));
                        oResult.Commission = await reader.IsDBNullAsync(3) ? 0 : reader.GetFloat(3);
                        oResult.AccomOnly = await reader.IsDBNullAsync(4) ? false : await DB.SQLGetBoolean(reader, 4);
                        // A missing admin contact becomes -1, whereas a missing room ID becomes 0.
                        oResult.AdminContactID = await reader.IsDBNullAsync(5) ? -1 : reader.GetInt32(5);
                        res.Add(oResult);
                    }
                }

            } catch (Exception E) {

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "Could not get account's GetOwnerRoomList", E);

            } finally {

                if (DB != null && pStartDisposeOuter) {

                    DB.Dispose(); DB = null;

                }

            }

            return res;

        }
        /// <summary>
        /// Unlike the owner query, this one has no catch, so database errors reach the caller,
        /// while the using block still disposes the handler.
        /// </summary>
        public static async Task<List<UnownedRoomListResponse>> GetUnownedRoomList()
        {
            var res = new List<UnownedRoomListResponse>();

            var sql = @" SELECT
   P.ProductID
  ,P.Name
  ,P.Description
  ,P.ProductTypeID
  ,PT.Name
FROM
  SdlProducts P WITH (NOLOCK)
LEFT JOIN SdlProductTypes PT WITH (NOLOCK)
ON PT.ProductTypeID = P.ProductTypeID
WHERE 
  P.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + @"
AND PT.ProductTypeType = " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.Rooms).ToString() + @"
AND P.OwnerAccountID IS NULL
GROUP BY 
   P.ProductID 
  ,P.Name
  ,P.Description
  ,P.ProductTypeID
  ,PT.Name
ORDER BY  
  P.Name;";

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {

                DB.CreateCommand(sql, null);

                using (var reader = await DB.ExecuteReader())
                {

                    while (await reader.ReadAsync())
                    {
                        var oResult = new UnownedRoomListResponse();

                        oResult.RoomID = await reader.IsDBNullAsync(0) ? 0 : reader.GetInt32(0);
                        oResult.RoomName = await reader.IsDBNullAsync(1) ? string.Empty : reader.GetString(1);
                        oResult.RoomDesc = await reader.IsDBNullAsync(2) ? string.Empty : reader.GetString(2);
                        // Index 4 is the product type name from the join, not ProductTypeID at
                        // index 3.
                        oResult.RoomTypeName = await reader.IsDBNullAsync(4) ? string.Empty : reader.GetString(4);
                        res.Add(oResult);
                    }

                }

            }

            return res;

        }

    }
}
