/*
 * Loads and saves the online ordering logo, using the same pattern as the background: an image
 * record kept through SdlImage and its ID stored in the ImageID column of OnlineOrderingSetup.
 * Save opens one handler and passes it to the SdlImage load and delete calls before updating the
 * column. A separate method builds a data URI for the website from an image ID. Load and Save log
 * errors and swallow them, but the website method lets exceptions propagate.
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
    public class OnlineOrderingSetupLogo
    {
        public static async Task<OnlineOrderingSetupLogoModel> LoadOnlineSetupLogo()
        {
            OnlineOrderingSetupLogoModel model = new OnlineOrderingSetupLogoModel();
            try
            {
                string lSQL = "SELECT  S.ImageID FROM OnlineOrderingSetup AS S WITH (NOLOCK)";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQL, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                    model.ImageID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
                // An ImageID of zero or below means no logo is set, so Base64Image stays unset.
                if (model.ImageID > 0)
                {
                    SdlImageModel Image = await SdlImage.Load(model.ImageID);
                    model.Base64Image = (Image == null || Image.Image == null) ? null : Convert.ToBase64String(Image.Image);
                }
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", lException);
            }

            return model;
        }

        /// <summary>
        /// Returns true only when the UPDATE affects a row. Exceptions are logged and give false.
        /// </summary>
        public static async Task<bool> Save(OnlineOrderingSetupLogoModel pLogo)
        {
            bool lSaved = false;
            try
            {
                string lSQL;

                

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    if (pLogo.ImageChanged)
                    {
                        if (!string.IsNullOrEmpty(pLogo.Base64Image))
                        {
                            SdlImageModel Image = await SdlImage.Load(pLogo.ImageID, DB);
                            Image.Image = Convert.FromBase64String(pLogo.Base64Image);
                            // Unlike the load and delete calls, this Save call is not given the DB
                            // handler.
                            Image = await SdlImage.Save(Image);

                            pLogo.ImageID = Image.ImageID;
                        }
                        else if (pLogo.ImageID > 0)
                        {
                            await SdlImage.Delete((await SdlImage.Load(pLogo.ImageID, DB)).ImageID, DB);
                            // -1 marks the logo as removed. LoadOnlineSetupLogo then skips the
                            // image lookup.
                            pLogo.ImageID = -1;
                        }
                    }

                    // With no WHERE clause, every OnlineOrderingSetup row gets this ImageID.
                    lSQL = "UPDATE OnlineOrderingSetup SET "
                       + " ImageID = @ImageID";

                    DB.CreateCommand(lSQL, null);

                    DB.AddParameter("@ImageID", DbType.Int32, pLogo.ImageID, ParameterDirection.Input);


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

        /// <summary>
        /// Returns "data:image/bmp;base64," followed by the image bytes, or "" when the ID is below
        /// zero or the bytes encode to an empty string. An ID of 0 still triggers a lookup, because
        /// the test is greater than -1.
        /// </summary>
        public static async Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            string lImageB64 = string.Empty;

            if (pImageID > -1)
            {
                SdlImageModel Image = await SdlImage.Load(pImageID);
                lImageB64 = Convert.ToBase64String(Image.Image);
            }

            // The prefix always names BMP, whatever format the stored bytes are in.
            return string.IsNullOrEmpty(lImageB64) ? "" : "data:image/bmp;base64," + lImageB64;
        }
    }

}
