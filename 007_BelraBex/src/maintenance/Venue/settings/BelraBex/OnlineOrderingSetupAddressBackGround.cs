/*
 * Loads and saves the background image for the online ordering address screen. The image bytes
 * live in a record managed by SdlImage, and only that record's ID is stored in the
 * BackGroundImageID column of OnlineOrderingSetup. Load reads the ID and returns the image as
 * Base64. Save stores, replaces or deletes the image record first and then writes the resulting ID
 * back. Errors are logged and are not rethrown.
 */
using Infrastructure.Common.Models;
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using Logging;
using System.Data.Common;

namespace BelraBex
{
    public class OnlineOrderingSetupAddressBackGround
    {
        /// <summary>
        /// Base64Image stays unset when no positive image ID is stored. It is null when the image
        /// record or its bytes are missing.
        /// </summary>
        public static async Task<OnlineOrderingSetupAddressBackGroundModel> LoadAddressBackGround()
        {
            OnlineOrderingSetupAddressBackGroundModel model = new OnlineOrderingSetupAddressBackGroundModel();
            try
            {
                string lSQL = "SELECT  S.BackGroundImageID FROM OnlineOrderingSetup AS S WITH (NOLOCK)";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQL, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                model.BackGroundImageID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
                // An ID of zero or below, including the -1 written when an image is removed, means
                // no background is set.
                if (model.BackGroundImageID > 0)
                {
                    SdlImageModel img = await SdlImage.Load(model.BackGroundImageID);
                    model.Base64Image = img == null || img.Image == null ? null : Convert.ToBase64String(img.Image);
                }

            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", lException);
            }
            
            return model;

        }


        /// <summary>
        /// Returns true only when the UPDATE affects at least one row. Any exception, including one
        /// from the image steps, is logged and gives false.
        /// </summary>
        public static async Task<bool> Save(OnlineOrderingSetupAddressBackGroundModel pBackground)
        {
            bool lSaved = false;
            try
            {
                string lSQL;

                // When ImageChanged is false, the image record is left alone and the current
                // BackGroundImageID is written back unchanged.
                if (pBackground.ImageChanged)
                {
                    if (!string.IsNullOrEmpty(pBackground.Base64Image))
                    {
                        SdlImageModel bg = await SdlImage.Load(pBackground.BackGroundImageID);
                        // The Base64 text must be valid, or FromBase64String throws and nothing is
                        // saved.
                        bg.Image = Convert.FromBase64String(pBackground.Base64Image);
                        bg = await SdlImage.Save(bg);

                        // The ID returned by SdlImage.Save is kept, so the column points at
                        // whatever record that call saved.
                        pBackground.BackGroundImageID = bg.ImageID;
                    }
                    else if (pBackground.BackGroundImageID > 0)
                    {
                        await SdlImage.Delete((await SdlImage.Load(pBackground.BackGroundImageID)).ImageID);
                        // -1 marks the background as cleared. The load path treats it as no image.
                        pBackground.BackGroundImageID = -1;
                    }
                }


                // The UPDATE has no WHERE clause, so it writes this ID into every row of
                // OnlineOrderingSetup.
                lSQL = "UPDATE OnlineOrderingSetup SET "
                   + " BackGroundImageID = @BackGroundImageID";

                // This runs on a new connection, after the image work and not in a transaction
                // with it. If the UPDATE fails, the image changes stay in place.
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQL, null);

                    DB.AddParameter("@BackGroundImageID", DbType.Int32, pBackground.BackGroundImageID, ParameterDirection.Input);

                    int lResult = await DB.ExecuteNonQuery();

                    lSaved = (lResult > 0);
                }
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", lException);
            }

            return lSaved;
        }
    }

}
