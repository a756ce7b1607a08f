/*
 * Reads and writes rows of the SdImages table and converts images between bitmaps, byte arrays and
 * base64. Load, Save and Delete take an optional open database handle and transaction. Without a
 * handle they open their own and dispose it in finally; with one, the caller keeps ownership, so
 * several calls can share a transaction. LoadOnlineImages passes its own handle into Load for each
 * image. GetZapperQRCode builds a JSON invoice from transactions, posts it to the payment service
 * and scales the returned PNG to 200 by 200 with ResizeImage.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using Zapper.QRCode.Enums;

namespace BelraBex
{
	public class SdlImage
	{
		/// <summary>
		/// Returns an empty model without querying when the id is null, zero or negative; null
		/// becomes -1 through ?? and is rejected. If no row matches, the empty model is returned as
		/// well.
		/// </summary>
		public static async Task<SdlImageModel> Load(int? pImgID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            SdlImageModel image = new SdlImageModel();
            if ((pImgID ?? -1) <= 0)
                return image;
            // doDispose records whether this call owns the handle. Only a handle created here is
            // disposed, so a caller's DB and transaction stay usable afterwards.
            bool doDispose = (DB == null);
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                // The id is concatenated into the SQL text; at this point it is known to be a
                // positive int.
                string strSQL = "SELECT TOP 1 ImageID,FileSize,FileData,WebGUIDno,BDCTagID,IsMain FROM SdImages WITH (NOLOCK) WHERE ImageID=" + pImgID.ToString();
                DB.CreateCommand(strSQL, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        image.ImageID = await DB.SQLGetId(SQLdta, 0);
                        byte[] buffer = new byte[(await SQLdta.IsDBNullAsync(1) ? -1 : SQLdta.GetInt32(1))];

                        // FileData is read whole through GetValue, and that array becomes the
                        // model's Image.
                        byte[] file = (byte[])SQLdta.GetValue(2);
                        using (MemoryStream stream = new MemoryStream(buffer))
                        {
                        }
                       
                        image.Image = file;
                        // A NULL WebGUIDno maps to Guid.Empty, the same value doSave writes when
                        // it resets the web id.
                        image.WebGUID = (await SQLdta.IsDBNullAsync(3) ? Guid.Empty : SQLdta.GetGuid(3));
                        image.BDCTagID = await DB.SQLGetId(SQLdta, 4);
                        image.IsMain = await DB.SQLGetBoolean(SQLdta, 5);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception with the original as its
                // InnerException.
                throw new Exception("Could not load image", ex);
            }
            finally
            {
                if (doDispose)
                    DB.Dispose();
            }
            return image;
        }

        /// <summary>
        /// Yields one placeholder per non-positive id (ids -1, empty image) and one entry per
        /// positive id whose row exists. Positive ids with no row add nothing, so the result can be
        /// shorter than the input.
        /// </summary>
        public static async Task<List<VenueImageStruct>> LoadOnlineImages(List<int> pImgIDs)
        {
            List<VenueImageStruct> images = new List<VenueImageStruct>();

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    foreach (int imgID in pImgIDs)
                    {
                        if (imgID <= 0)
                        {
                            images.Add(new VenueImageStruct
                            {
                                mImageID = -1,
                                mWebGUID = Guid.Empty,
                                mBDCTagID = -1,
                                mIsGalleryImage = false,
                                mImage = ""

                            });
                        }
                        else
                        {
                            string strSQL = "SELECT TOP 1 ImageID,FileSize,FileData,WebGUIDno,BDCTagID,IsMain FROM SdImages WITH (NOLOCK) WHERE ImageID=" + imgID.ToString();
                            DB.CreateCommand(strSQL);
                            using (DbDataReader SQLdta = await DB.ExecuteReader())
                            {
                                if (await SQLdta.ReadAsync())
                                {
                                    VenueImageStruct image = new VenueImageStruct();
                                    image.mImageID = await DB.SQLGetId(SQLdta, 0);
                                    image.mWebGUID = (await SQLdta.IsDBNullAsync(3) ? Guid.Empty : SQLdta.GetGuid(3));
                                    image.mBDCTagID = await DB.SQLGetId(SQLdta, 4);
                                    image.mIsGalleryImage = false;
                                    // Load receives this open handle and a null transaction, so it
                                    // neither opens nor disposes a handle of its own.
                                    SdlImageModel img = await Load(image.mImageID, DB, null);
                                    // Base64 turns every 3 bytes into 4 characters, so a
                                    // 30,000-byte image becomes a 40,000-character string.
                                    image.mImage = Convert.ToBase64String(img.Image);
                                    images.Add(image);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the query or from the nested Load are wrapped here with the original
                // as InnerException.
                throw new Exception("Could not load image", ex);
            }
            return images;
        }

        /// <summary>
        /// Removes every row flagged IsGalleryImage in one statement. The flag value is written
        /// into the SQL through DatabaseHandler.SQLBoolean.
        /// </summary>
        public static async Task DeleteGalleryImages()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("DELETE FROM SdImages WHERE IsGalleryImage=" + DatabaseHandler.SQLBoolean(true));
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete GalleryImages", ex);
            }
        }

        /// <summary>
        /// Marks the model as a gallery image and leaves WebGUID at its default. ImageID is taken
        /// from TagID, so a positive TagID makes doSave run an UPDATE, and IsGalleryImage is
        /// written only on INSERT.
        /// </summary>
        public static SdlImageModel Map(ImageStruct pImage)
        {
            return new SdlImageModel
            {
                Image = pImage.Image,
                BDCTagID = pImage.Tag2ID,
                ImageID = pImage.TagID,
                IsMain = pImage.IsMain,
                IsGalleryImage = true,
                Amenity = pImage.Amenity,
                Caption = pImage.Caption
            };
        }

        /// <summary>
        /// Encodes the bitmap as JPEG in memory and returns the stream's bytes. JPEG is lossy, so
        /// the pixels are recompressed rather than copied.
        /// </summary>
        public static byte[] BitmapToBytes(Bitmap pImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                pImage.Save(ms, ImageFormat.Jpeg);
                byte[] imageData = new byte[ms.Length];
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns every gallery row, or an empty list when there are none. Unlike Load, it always
        /// opens and disposes its own handle and takes no transaction.
        /// </summary>
        public static async Task<List<SdlImageModel>> LoadGalleryImages()
        {
            List<SdlImageModel> galImages = new List<SdlImageModel>();

            try
            {
                string strSQL = "SELECT ImageID,FileSize,FileData,WebGUIDno,BDCTagID,IsMain FROM SdImages WITH (NOLOCK) WHERE IsGalleryImage= " + DatabaseHandler.SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlImageModel image = new SdlImageModel();
                            image.ImageID = await DB.SQLGetId(SQLdta, 0);
                            int size = await SQLdta.IsDBNullAsync(1) ? -1 : SQLdta.GetInt32(1);
                            byte[] file = new byte[size];
                            SQLdta.GetBytes(2, 0, file, 0, (int)size);
                            image.Image = (byte[])SQLdta.GetValue(2);
                            image.WebGUID = (await SQLdta.IsDBNullAsync(3) ? Guid.Empty : SQLdta.GetGuid(3));
                            image.BDCTagID = await DB.SQLGetId(SQLdta, 4);
                            image.IsMain = await DB.SQLGetBoolean(SQLdta, 5);
                            galImages.Add(image);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load Gallery Images", Ex);
            }
            return galImages;
        }

        /// <summary>
        /// Always passes true, so saving an existing row writes Guid.Empty to WebGUIDno.
        /// </summary>
        public static async Task<SdlImageModel> Save(SdlImageModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await doSave(pModel, true, DB, pDBTran);
        }

        /// <summary>
        /// Returns the same model instance, changed in place: Saved reports whether a row was
        /// affected, and ImageID is filled on insert. A null Image returns at once with Saved false
        /// and nothing written.
        /// </summary>
        private static async Task<SdlImageModel> doSave(SdlImageModel pModel, bool pRresetOnWeb, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            pModel.Saved = false;
            if (pModel.Image == null)
                return pModel;

            bool insert = false;
            bool doDispose = (DB == null);
            string strSQL;
            // An ImageID of zero or less selects INSERT. The new id from SdlSequence is stored on
            // the model before the statement runs.
            if (pModel.ImageID <= 0)
            {
                insert = true;
                pModel.WebGUID = Guid.Empty;
                pModel.ImageID = await SdlSequence.GetNextValue("SdImages");
                strSQL = "INSERT INTO SdImages (ImageID,FileSize,FileData,WebGUIDno,IsGalleryImage,BDCTagID,IsMain) VALUES (@ImageID,@FileSize,@FileData,@WebGUIDno,@IsGalleryImage,@BDCTagID,@IsMain)";
            }
            else
            {
                if (pRresetOnWeb)
                    pModel.WebGUID = Guid.Empty;
                // The UPDATE sets neither IsGalleryImage nor ImageID. The id goes into the WHERE
                // text directly, while the other values are parameters.
                strSQL = "UPDATE SdImages SET FileSize=@FileSize,FileData=@FileData,WebGUIDno=@WebGUIDno,BDCTagID=@BDCTagID,IsMain=@IsMain WHERE ImageID = " + pModel.ImageID.ToString();
            }
            // There is no catch, so database errors reach the caller unwrapped, unlike in Load.
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(strSQL, pDBTran);
                // @ImageID and @IsGalleryImage appear only in the INSERT text, so they are added
                // only then; the other five parameters are shared by both statements.
                if (insert)
                {
                    DB.AddParameter("@ImageID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ImageID), System.Data.ParameterDirection.Input);
                    DB.AddParameter("@IsGalleryImage", System.Data.DbType.Boolean, pModel.IsGalleryImage, System.Data.ParameterDirection.Input);
                }

                byte[] data = pModel.Image;

                // FileSize comes from the array length, so it matches the stored data; 48,213
                // bytes gives 48213.
                DB.AddParameter("@FileSize", System.Data.DbType.Int32, data.Length, System.Data.ParameterDirection.Input);
                DB.AddParameter("@FileData", System.Data.DbType.Binary, data, System.Data.ParameterDirection.Input);
                DB.AddParameter("@WebGUIDno", System.Data.DbType.Guid, pModel.WebGUID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@BDCTagID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BDCTagID), System.Data.ParameterDirection.Input);
                DB.AddParameter("@IsMain", System.Data.DbType.Boolean, pModel.IsMain, System.Data.ParameterDirection.Input);

                // An UPDATE of a missing ImageID affects 0 rows, which leaves Saved false without
                // throwing.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            finally
            {
                if (doDispose)
                    if (DB != null) DB.Dispose();
            }
            return pModel;
        }

        /// <summary>
        /// Returns false for non-positive ids without touching the database; otherwise it returns
        /// true only when a row was removed. Errors are not wrapped.
        /// </summary>
        public static async Task<bool> Delete(int pImageID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pImageID <= 0)
                return false;
            bool doDispose = (DB == null);
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand("DELETE FROM SdImages WHERE ImageID=" + pImageID.ToString(), pDBTran);
                int result = await DB.ExecuteNonQuery();
                return (result > 0);
            }
            finally
            {
                if (doDispose)
                    if (DB != null) DB.Dispose();
            }
        }

        /// <summary>
        /// Uses the same JPEG encoding as BitmapToBytes.
        /// </summary>
        public static byte[] ConvertToByteArray(Bitmap pImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                pImage.Save(ms, ImageFormat.Jpeg);
                byte[] imageData = new byte[ms.Length];
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes any format GDI+ recognises; bytes it cannot decode make the Bitmap constructor
        /// throw ArgumentException.
        /// </summary>
        public static Bitmap ConvertToBitmap(byte[] pImageBytes)
        {
            using (MemoryStream ms = new MemoryStream(pImageBytes))
            {
                return new Bitmap(ms);
            }
        }

        /// <summary>
        /// Returns null without any request when pBalDue is zero or negative, and also when the
        /// service returns no bytes or a step before decoding throws.
        /// </summary>
        public static async Task<Image> GetZapperQRCode(List<SdhTransactionModel> pTrans, decimal pBalDue, long pSiteID)
        {
            Image image = null;
            if (pBalDue <= 0)
                return image;

            try
            {
                // The merchant id, currency and key all come from SdlCache.ActiveVenue, so the
                // result depends on whichever venue is active.
                long merchantId = SdlCache.ActiveVenue.ZapperMerchantID;
                JArray lineItems = new JArray();
                for (int i = 0; i < pTrans.Count; i++)
                {
                    JObject lineItem = new JObject();
                    //name: Used for logging.The name of the line item
                    lineItem["name"] = pTrans[i].Comments;
                    //productCode:  Unique identifier for product. Will be populated into the product code field in reconciliation report.This maps back to a product in your own system
                    lineItem["productCode"] = pTrans[i].ProductID.ToString();
                    //quantity: The number of units of the product/service that was purchased
                    lineItem["quantity"] = pTrans[i].Quantity;
                    //SKU:  Should be unique and can be used to map back to products that are defined in your system. Should you provide this field we will auto map the products according to the SKU.This will also be populated in the SKU field in the reconciliation report
                    lineItem["SKU"] = "";
                    //unitPrice: The price per unit of the product/service purchased in cents, i.e. 3 x sandwiches on invoice (line item), value of the sandwich would be unitPrice(e.g. 7.50 x 100 = 750cents)
                    lineItem["unitPrice"] = Convert.ToInt32(Math.Floor(pTrans[i].UnitPrice * 100M));

                    lineItems.Add(lineItem);
                }

                // The invoice amount comes from pBalDue, not from the sum of the line items, so
                // the two can differ.
                JObject invoice = new JObject();
                //The balance remaining on the invoice, can change throughout the duration that the code is live.e.g.tipping the waiter the balance will increase.
                invoice["amount"] = Convert.ToInt32(Math.Floor(pBalDue * 100M)); //Convert to the Zapper required cents (i.e. R180 => 18000c)
                //externalReference: Close relation to the RefID will be used in the reconciliation report and will also be usedto map back to the relative transaction in payment reports
                if (pTrans[0].PosTabID > 0)
                {
                    // Only the first transaction decides the references. A tab name such as "Table
                    // 4" becomes "Table_4"; without a tab, reservation 123 gives "RES_123".
                    invoice["externalReference"] = (await SdhPosTab.GetName(pTrans[0].PosTabID)).Replace(' ', '_');
                    invoice["siteReference"] = (await SdhPosTab.GetName(pTrans[0].PosTabID)).Replace(' ', '_');
                }
                else
                {
                    invoice["externalReference"] = "RES_" + pTrans[0].ReservationID.ToString();
                    invoice["siteReference"] = "RES_" + pTrans[0].ReservationID.ToString();
                }
                //The line items someone will be paying for
                invoice["lineItems"] = lineItems;                
                //currencyISOCode: currency of the charges to be processed (ZAR or USD)
                invoice["currencyISOCode"] = SdlCache.ActiveVenue.ZapperCurrencyID <= 0 ? "ZAR" : ((Currency)SdlCache.ActiveVenue.ZapperCurrencyID).ToString();

                invoice["origin"] = "Lordalia";
                invoice["createdUTCDate"] = DateTime.UtcNow;

                // The bearer token is the venue key's text with every hyphen removed.
                List<WebRequests.ExtraHeader> extraHeaders = new List<WebRequests.ExtraHeader>
                {
                    new WebRequests.ExtraHeader
                    {
                     Name = "Representation-Type",
                     Value = "triggercode/transient"
                    },
                    new WebRequests.ExtraHeader {
                     Name="Authorization",
                     Value="Bearer " + SdlCache.ActiveVenue.ZapperKey.ToString().Replace("-","")
                }
            };
                // Headers are logged without the Authorization entry, so the bearer token does not
                // appear in the log.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ZapperRequest, SdlCache.ConvertJsonToString(extraHeaders.Where(h => h.Name != "Authorization").ToList()));
                // The URL is the configured API base plus the merchant id and pSiteID. The body is
                // the serialised invoice, and Accept asks for PNG bytes.
                byte[] imageBytes = WebRequests.DoZapperCodeWebRequestResponse(new WebRequests.RequestStruct
                {
                    AuthorizeHeader = false,
                    ContentType = "application/json",
                    Method = "POST",
                    LogType = Infrastructure.Common.Enums.LordaliaLogType.ZapperRequest,
                    URL = string.Format(Zapper.QRCode.Configuration.ZapperConfiguration.ApiUrl + "/business/api/v1/merchants/{0}/sites/{1}/invoices", merchantId, pSiteID),
                    Accept = "image/png",
                    ExtraHeaders = extraHeaders,
                    Data = SdlCache.ConvertJsonToString(invoice)
                });

                if (imageBytes == null || imageBytes.Length == 0)
                    return null;
                using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
                {
                    // validateImageData makes FromStream check the data and throw on an
                    // undecodable image, which the catch below logs.
                    image = Image.FromStream(ms, false, validateImageData: true);
                }
                // The result is forced to 200 by 200 pixels whatever size comes back, so a
                // non-square image is stretched.
                image = ResizeImage(image, 200, 200);
            }
            catch (Exception ex)
            {
                // The error is logged with the venue id and not rethrown, and image is returned as
                // it stands.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ZapperRequestError, "Could not get Zapper QR Code", ex);
            }

            return image;
        }

        /// <summary>
        /// Scales the whole source into exactly pWidth by pHeight without keeping the aspect ratio,
        /// so 400x300 becomes 200x200. A null input is returned as null; on any exception the
        /// method logs and returns the original image.
        /// </summary>
        public static Image ResizeImage(Image pImage, int pWidth, int pHeight)
        {
            try
            {
                // destImage is disposed when the using block ends, which is why a Clone is
                // returned.
                using (var destImage = new Bitmap(pWidth, pHeight))
                {

                    if (pImage == null)
                        return pImage;

                    destImage.SetResolution(pImage.HorizontalResolution, pImage.VerticalResolution);
                    using (var graphics = Graphics.FromImage(destImage))
                    {
                        // SourceCopy writes source pixels over the destination instead of blending
                        // with it.
                        graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        using (var wrapMode = new ImageAttributes())
                        {
                            var destRect = new Rectangle(0, 0, pWidth, pHeight);
                            // TileFlipXY mirrors pixels beyond the source edges, so bicubic
                            // sampling at the borders does not pull in an empty fringe.
                            wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                            graphics.DrawImage(pImage, destRect, 0, 0, pImage.Width, pImage.Height, GraphicsUnit.Pixel, wrapMode);
                        }
                    }
                    return (Image)destImage.Clone();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.DataException, "", ex);
                return pImage;
            }
        }       
    }
}
