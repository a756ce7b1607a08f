/*
 * Stores and loads file attachments linked to a reservation, account, contact or POS tab. Each
 * attachment has a metadata row in SdFileAttachments, and its bytes come either from the row's
 * Data column or from a file named "{AttachmentID}-{FileName}" in an Attachments folder. The
 * loaders read rows and use Data when DataLength is positive; otherwise readAttachmentFileData
 * reads the disk file, and if the file is absent it calls Delete to remove the row. Save takes a
 * fresh id from SdlSequence, inserts the row and then writes the bytes to disk. Methods.IsHosted()
 * picks the folder, and each file read, write or delete first checks the resolved path with
 * isInsideFolder. The web helpers turn models into ResAttachmentsDatatableView rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System.Linq;


namespace BelraBex
{
    /// <summary>
    /// All members are static and share no fields. Save, Delete and readAttachmentFileData each
    /// build the hosted or non-hosted folder path separately, so the three must stay in step or
    /// files become unreachable.
    /// </summary>
    public class SdlAttachment
    {
        /// <summary>
        /// Loads all attachments
        /// </summary>
        /// <param name="pResID">If larger than -1 query with it</param>
        /// <param name="pAccountID">If larger than -1 query with it</param>
        /// <param name="pContactID">If larger than -1 query with it</param>
        /// <returns>List of attachments, empty list if none found</returns>
        public static async Task<List<SdlAttachmentModel>> LoadAttachments(int pResID, int pAccountID, int pContactID)
        {
            // This list stays empty and is returned as is when no filter id is zero or above.
            List<SdlAttachmentModel> attachments = new List<SdlAttachmentModel>();
            // The ordinal reads below (0 to 9) depend on this exact column order.
            string sqlTxt = "SELECT AttachmentID, FileName, ReservationID, AccountID, UserID, DateCreated, ContactID, PosTabID, DataLength, Data FROM SdFileAttachments WITH (NOLOCK) ";
            int filterID = -1;
            // Only one filter is applied, in the order reservation, account, contact, and zero
            // counts as a valid id. Example: pResID=-1, pAccountID=12, pContactID=5 gives "WHERE
            // AccountID=@FilterID" with 12, and the contact id is ignored.
            if (pResID >= 0)
            {
                sqlTxt += "WHERE ReservationID=@FilterID";
                filterID = pResID;
            }
            else if (pAccountID >= 0)
            {
                sqlTxt += "WHERE AccountID=@FilterID";
                filterID = pAccountID;
            }
            else if (pContactID >= 0)
            {
                sqlTxt += "WHERE ContactID=@FilterID";
                filterID = pContactID;
            }
            // With no filter, no query runs, so the whole table is never returned.
            if (sqlTxt.Contains("WHERE"))
            {
                try
                {
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlTxt);
                        DB.AddParameter("@FilterID", DbType.Int32, filterID, ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Marks that the bytes came from the Data column; otherwise the
                                // disk copy is tried.
                                Boolean foundInDB = false;
                                SdlAttachmentModel attachment = new SdlAttachmentModel()
                                {
                                    AttachmentID = await DB.SQLGetId(SQLdta, 0),
                                    FileName = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1),
                                    ReservationID = await DB.SQLGetId(SQLdta, 2),
                                    AccountID = await DB.SQLGetId(SQLdta, 3),
                                    UserID = await DB.SQLGetId(SQLdta, 4),
                                    DateCreated = SQLdta.GetDateTime(5),
                                    ContactID = await DB.SQLGetId(SQLdta, 6),
                                    PosTabID = await DB.SQLGetId(SQLdta, 7),
                                    FileDataLength = await SQLdta.IsDBNullAsync(8) ? 0 : SQLdta.GetInt32(8)
                                };
                                // A positive DataLength means the bytes are stored in the row: the
                                // buffer is sized to DataLength and GetBytes copies exactly that
                                // many bytes from column 9.
                                if (attachment.FileDataLength > 0)
                                {
                                    foundInDB = true;
                                    attachment.FileData = new byte[attachment.FileDataLength];
                                    if (attachment.FileDataLength > 0)
                                    {
                                        SQLdta.GetBytes(9, 0, attachment.FileData, 0, attachment.FileDataLength);
                                    }
                                }
                                // readAttachmentFileData fills FileData from disk. If the file is
                                // missing, it deletes the row and leaves FileDataLength at 0.
                                if (!foundInDB)
                                {
                                    attachment = await readAttachmentFileData(attachment);
                                }
                                // Every row is added here, including rows that ended up with no
                                // bytes. The filter on return removes them.
                                attachments.Add(attachment);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Also wraps failures raised by the disk fallback and by the Delete call it
                    // can make.
                    throw new Exception("Could not load attachments", ex);
                }
            }
            // Drops attachments with no bytes. Example: three rows, one with DataLength 0 and no
            // file on disk: that row is deleted by the fallback and two models are returned.
            return attachments.Where(a => a.FileDataLength > 0).ToList(); // Files with filelegth =0 means no attachment
        }

        /// <summary>
        /// Deletes an attachment. 
        /// </summary>
        public static async Task<bool> Delete(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            // Becomes true only when the DELETE affects at least one row; the disk file is touched
            // only in that case.
            bool deleted = false;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string sqlText = $"DELETE FROM SdFileAttachments WHERE AttachmentID=@AttachmentID";
                    DB.CreateCommand(sqlText);
                    DB.AddParameter("@AttachmentID", DbType.Int32, DBUtils.SQLSetIdParm(pAttachmentID), ParameterDirection.Input);
                    int nonQueryRes = await DB.ExecuteNonQuery();
                    deleted = nonQueryRes > 0;
                    // Logging needs a positive user id. readAttachmentFileData passes -2, so
                    // automatic cleanup of missing files is not logged. The log entry uses the
                    // same handler as the delete.
                    if (deleted && pActiveUserID > 0)
                    {
                        await SdlActivityLog.AddActivity("Attachment deleted - Folio : " + Convert.ToString(pReservationID) + " (" + pFileName + ")", ActivityCategory.Other, -1, pActiveUserID, DB);
                    }
                }
                // Runs after the database handler is disposed, so file work does not hold the
                // handler open.
                if (deleted)
                {
                    // The path must match the one Save wrote. Example: hosted, id 7, name
                    // "scan.pdf" gives BaseDirectory\Attachments\7-scan.pdf.
                    if (Methods.IsHosted())
                    {
                        // make sure the directory exist, if not create it
                        if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments"))
                        {
                            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments");
                        }
                        try
                        {
                            // A file name whose ".." segments resolve outside the folder fails
                            // this check, so nothing is deleted for it.
                            if (isInsideFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Attachments\"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Attachments\") + pAttachmentID + "-" + pFileName)
                                && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Attachments\") + pAttachmentID + "-" + pFileName))
                            {
                                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Attachments\") + pAttachmentID + "-" + pFileName);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // make sure the directory exist, if not create it
                        if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments"))
                        {
                            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments");
                        }
                        try
                        {
                            // The non-hosted folder is one level above BaseDirectory; the same
                            // containment check applies.
                            if (isInsideFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Attachments\"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Attachments\") + pAttachmentID + "-" + pFileName)
                                && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Attachments\") + pAttachmentID + "-" + pFileName))
                            {
                                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Attachments\") + pAttachmentID + "-" + pFileName);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only database or logging failures reach this point; file deletion errors were
                // already swallowed.
                throw new Exception("Could not delete attachment", ex);
            }
            // Reflects only whether the database row was removed.
            return deleted;
        }
        /// <summary>
        /// Load the given attachment
        /// </summary>
        /// <param name="pAttachmentID">The id of the attachment to load</param>
        /// <returns>The found attachement, model will contain attachment data = 0 if no attachment</returns>
        public static async Task<SdlAttachmentModel> Load(int pAttachmentID)
        {
            // Returned with default values when the id is negative or no row matches; callers can
            // test FileDataLength for 0.
            SdlAttachmentModel attachement = new SdlAttachmentModel();
            // Id 0 is accepted as a valid id.
            if (pAttachmentID >= 0)
            {
                Boolean foundInDB = false;
                string sqlText = $@"SELECT AttachmentID, FileName, ReservationID, AccountID, UserID, DateCreated, ContactID, PosTabID, DataLength, Data 
                                   FROM SdFileAttachments WITH (NOLOCK) 
                                   WHERE AttachmentID = @AttachmentID";
                try
                {
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlText);
                        DB.AddParameter("@AttachmentID", DbType.Int32, pAttachmentID, ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            // Only the first row is read.
                            if (await SQLdta.ReadAsync())
                            {
                                attachement.AttachmentID = await DB.SQLGetId(SQLdta, 0);
                                attachement.FileName = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1);
                                attachement.ReservationID = await DB.SQLGetId(SQLdta, 2);
                                attachement.AccountID = await DB.SQLGetId(SQLdta, 3);
                                attachement.UserID = await DB.SQLGetId(SQLdta, 4);
                                attachement.DateCreated = SQLdta.GetDateTime(5);
                                attachement.ContactID = await DB.SQLGetId(SQLdta, 6);
                                attachement.PosTabID = await DB.SQLGetId(SQLdta, 7);
                                attachement.FileDataLength = await SQLdta.IsDBNullAsync(8) ? 0 : SQLdta.GetInt32(8);
                                // Same rule as in LoadAttachments: a positive DataLength means the
                                // bytes are in the Data column.
                                if (attachement.FileDataLength > 0)
                                {
                                    foundInDB = true;
                                    attachement.FileData = new byte[attachement.FileDataLength];
                                    if (attachement.FileDataLength > 0)
                                    {
                                        SQLdta.GetBytes(9, 0, attachement.FileData, 0, attachement.FileDataLength);
                                    }
                                }
                            }
                        }
                    }
                    // The disk fallback runs outside the handler's using block, after the reader
                    // is closed.
                    if (!foundInDB)
                    {
                        attachement = await readAttachmentFileData(attachement);
                    }
                }
                catch (Exception ex)
                {
                    // Wraps errors from the query as well as from the disk fallback and its
                    // possible Delete call.
                    throw new Exception("Could not load attachment", ex);
                }
            }
            return attachement;
        }
        /// <summary>
        /// Load the actual file data from disk if it has not been saved in the database
        /// </summary>
        /// <param name="pAttachment">The attachment that has the file name information</param>
        /// <returns>The attachment including the file data</returns>
        private static async Task<SdlAttachmentModel> readAttachmentFileData(SdlAttachmentModel pAttachment)
        {
            // Both branches end the folder path with a separator, so appending "{id}-{name}" gives
            // the file path.
            string path;
            // Reading creates the Attachments folder if it does not exist yet.
            if (Methods.IsHosted())
            {
                // make sure the directory exist, if not create it
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments");
                }
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Attachments\");
            }
            else
            {
                // make sure the directory exist, if not create it
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments");
                }
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Attachments\");
            }
            // The containment check runs before the existence check. A name that escapes the
            // folder is handled like a missing file, which leads to the row being deleted.
            if (isInsideFolder(path, path + pAttachment.AttachmentID + "-" + pAttachment.FileName)
                && File.Exists(path + pAttachment.AttachmentID + "-" + pAttachment.FileName))
            {
                // FileDataLength is taken from the file's actual size, not from the stored
                // DataLength.
                pAttachment.FileData = File.ReadAllBytes(path + pAttachment.AttachmentID + "-" + pAttachment.FileName);
                pAttachment.FileDataLength = pAttachment.FileData.Length;
            }
            else
            {
                // the attachment has gone missing delete it
                await SdlAttachment.Delete(pAttachment.AttachmentID, pAttachment.ReservationID, pAttachment.FileName, -2);
            }
            // The same instance passed in is returned, changed in place.
            return pAttachment;
        }

        /// <summary>
        /// Checks that the given file path resolves to a location inside the given folder
        /// </summary>
        private static bool isInsideFolder(string pFolder, string pFilePath)
        {
            try
            {
                // Normalises the folder to end with exactly one separator, so a sibling such as
                // "Attachments2" does not pass the prefix test. Example: folder \app\Attachments\
                // with file \app\Attachments\..\web.config resolves to \app\web.config and returns
                // false.
                string folder = Path.GetFullPath(pFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Both paths are fully resolved before comparing. The comparison ignores case.
                return Path.GetFullPath(pFilePath).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any resolution error, such as invalid path characters, counts as outside the
                // folder.
                return false;
            }
        }

        /// <summary>
        /// Saves the given model 
        /// </summary>
        /// <param name="pAttachment">The model that contains the attachment</param>
        /// <returns>True if the attachment was saved</returns>
        public static async Task<Boolean> SaveAttachment(SdlAttachmentModel pAttachment)
        {
            try
            {
                // A null model returns false without throwing.
                if (pAttachment == null)
                {
                    return false;
                }
                // Base64 StringData is decoded as an image and re-encoded as PNG. The result
                // replaces FileData and FileDataLength and stamps DateCreated. FileName is left
                // unchanged.
                if (!string.IsNullOrEmpty(pAttachment.StringData))
                {
                    // if we have string data conver to png for disk saving
                    using (var ms = new MemoryStream(Convert.FromBase64String(pAttachment.StringData)))
                    {
                        // Bitmap throws if the decoded bytes are not a readable image; the catch
                        // below logs and wraps that error.
                        var img = new System.Drawing.Bitmap(ms);

                        // Now, save the image to a MemoryStream
                        using (var imgAsPng = new MemoryStream())
                        {
                            img.Save(imgAsPng, System.Drawing.Imaging.ImageFormat.Png);

                            byte[] theBytes = new byte[(int)imgAsPng.Length];
                            theBytes = imgAsPng.ToArray();

                            pAttachment.FileData = theBytes;
                            pAttachment.FileDataLength = theBytes.Length;
                            pAttachment.DateCreated = Methods.GetCurrentDate();
                        }
                    }
                }
                // Save assigns a new AttachmentID and sets Saved; only that flag is passed back.
                SdlAttachmentModel model = await Save(pAttachment);
                return model.Saved;
            }
            catch (Exception ex)
            {
                // Logs against the active venue before rethrowing, so the error is recorded even
                // if the caller swallows it.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebServicesError, "", ex);
                throw new Exception("Could not save attachment static", ex);
            }
        }
        /// <summary>
        /// Saves the given model 
        /// </summary>
        /// <param name="pModel">The model that contains the attachment</param>
        /// <returns>Preserves the original model, if saved set the saved attribute</returns>
        public static async Task<SdlAttachmentModel> Save(SdlAttachmentModel pModel)
        {
            // Always return with saved not set
            pModel.Saved = false;
            // First do a save to database
            pModel.AttachmentID = await SdlSequence.GetNextValue("SdFileAttachments");
            try
            {
                // The id was just taken from the sequence, so Save always inserts a new row and
                // overwrites any id in the model. A negative id skips all work and returns with
                // Saved false.
                if (pModel.AttachmentID >= 0)
                {
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The insert sets neither DataLength nor Data, so the bytes of attachments
                        // saved here exist only in the disk file.
                        string sqlText = @"INSERT INTO SdFileAttachments (FileName, AttachmentID, ReservationID, AccountID, UserID, DateCreated,ContactID,PosTabID) 
                                            VALUES (@FileName,@AttachmentID,@ReservationID, @AccountID, @UserID, @DateCreated,@ContactID,@PosTabID)";
                        DB.CreateCommand(sqlText);
                        DB.AddParameter("@FileName", DbType.String, pModel.FileName, ParameterDirection.Input);
                        DB.AddParameter("@AttachmentID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.AttachmentID), ParameterDirection.Input);
                        DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReservationID), ParameterDirection.Input);
                        DB.AddParameter("@AccountID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.AccountID), ParameterDirection.Input);
                        DB.AddParameter("@UserID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.UserID), ParameterDirection.Input);
                        DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);
                        DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactID), ParameterDirection.Input);
                        DB.AddParameter("@PosTabID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.PosTabID), ParameterDirection.Input);
                        int nonQueryRes = await DB.ExecuteNonQuery();
                        // The disk write happens only when the insert reports at least one
                        // affected row.
                        pModel.Saved = nonQueryRes > 0;
                    }
                    // Always add to disk as well
                    if (pModel.Saved)
                    {
                        string path;
                        string folder;
                        if (Methods.IsHosted())
                        {
                            // make sure the directory exist, if not create it
                            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments"))
                            {
                                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\Attachments");
                            }
                            // Built by string concatenation; isInsideFolder resolves both strings
                            // with GetFullPath before comparing.
                            folder = AppDomain.CurrentDomain.BaseDirectory + @"\Attachments\";
                            path = AppDomain.CurrentDomain.BaseDirectory + @"\Attachments\" + pModel.AttachmentID + "-" + pModel.FileName;
                        }
                        else
                        {
                            // make sure the directory exist, if not create it
                            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments"))
                            {
                                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments");
                            }
                            folder = AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments\";
                            path = AppDomain.CurrentDomain.BaseDirectory + @"..\Attachments\" + pModel.AttachmentID + "-" + pModel.FileName;
                        }
                        // The check runs after the INSERT, so a rejected name throws even though
                        // the row has already been written.
                        if (!isInsideFolder(folder, path))
                        {
                            throw new IOException("Invalid attachment file name");
                        }
                        // FileMode.Create overwrites any file with the same name. The byte count
                        // comes from FileData.Length, not from FileDataLength.
                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            await fs.WriteAsync(pModel.FileData, 0, pModel.FileData.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps sequence-independent failures: the insert, the path check and the file
                // write.
                throw new Exception("Could not save attachment", ex);
            }
            // Returns the same instance, now holding the new AttachmentID and the Saved flag.
            return pModel;
        }

        /// <summary>
        /// The filter order here is reservation, contact, account, unlike LoadAttachments. Only
        /// positive ids count, and when the first two are not positive the account query runs with
        /// whatever pAccountID holds. Example: pResID=0, pContactID=0, pAccountID=15 gives "WHERE
        /// AccountID=15".
        /// </summary>
        public static async Task<bool> Exist(int pResID, int pAccountID, int pContactID)
        {
            if (pResID > 0)
            {
                return await DBUtils.RowsExist("SdFileAttachments", "AttachmentID", " WHERE ReservationID=" + Convert.ToString(pResID));
            }

            if (pContactID > 0)
            {
                return await DBUtils.RowsExist("SdFileAttachments", "AttachmentID", " WHERE ContactID=" + Convert.ToString(pContactID));
            }

            return await DBUtils.RowsExist("SdFileAttachments", "AttachmentID", " WHERE AccountID=" + Convert.ToString(pAccountID));
        }

        // Single funciton since it needs to be called both with a single attachment argument and multiple
        private static async Task<ResAttachmentsDatatableView> addItem(SdlAttachmentModel pAtt)
        {
            // A null or empty name becomes "" below.
            string userName = SdlUser.GetUserFirstLastName(pAtt.UserID);
            // Starts from the default value and sets its fields one by one before returning it.
            ResAttachmentsDatatableView attachItems = default(ResAttachmentsDatatableView);
            attachItems.FileName = pAtt.FileName;
            attachItems.UserName = String.IsNullOrEmpty(userName) ? "" : userName;
            // Uses the default DateTime.ToString, so the format follows the current culture.
            attachItems.DateAdded = pAtt.DateCreated.ToString();
            // Tab id 0 counts as a tab and triggers a load; negative ids give an empty table name.
            if (pAtt.PosTabID > -1)
            {
                var currTable = await SdhPosTab.Load(pAtt.PosTabID);
                attachItems.TableName = currTable.Name.ToString();
            }
            else
            {
                attachItems.TableName = "";
            }
            // Tag carries the whole model, including any FileData bytes.
            attachItems.Tag = pAtt;
            return (attachItems);
        }
        /// <summary>
        /// Used for Lordalia web, load a list of attachments of either a new attachment or all attachments that match either the resID or the accountID
        /// </summary>
        /// <param name="pResID">Load all for this resID</param>
        /// <param name="pAccountID">Load all for this accountID</param>
        /// <param name="pContactID">Load all for this ContactID</param>
        /// <param name="pAttachmentIsNull">If true load all attachments, if false just create an attachmentResult from the model</param>
        /// <param name="pAtt">The model that contains the attachment that has been saved</param>
        /// <returns>Returns the list of attachments along with extra information</returns>
        public static async Task<List<ResAttachmentsDatatableView>> LoadLordaliaWebAttachments(int pResID, int pAccountID, int pContactID, Boolean pAttachmentIsNull, SdlAttachmentModel pAtt = null)
        {
            List<ResAttachmentsDatatableView> attachmentResults = new List<ResAttachmentsDatatableView>();
            try
            {
                // When the flag is false, only pAtt is wrapped and the id arguments are ignored; a
                // null pAtt then fails inside addItem and is wrapped below.
                if (!pAttachmentIsNull) // create item immediately
                {
                    attachmentResults.Add(await addItem(pAtt));
                }
                else // load all for reservationId
                {
                    // Inherits LoadAttachments' filter order and its dropping of attachments
                    // without bytes.
                    var attachments = await LoadAttachments(pResID, pAccountID, pContactID);
                    foreach (var attachment in attachments)
                    {
                        attachmentResults.Add(await addItem(attachment));
                    }
                }
                return attachmentResults;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Lordalia Web attachments", ex);
            }
        }

        /// <summary>
        /// Builds a new model from the posted file, saves it, and logs the activity against the
        /// reservation when saving succeeds.
        /// </summary>
        public static async Task<bool> PostLordaliaWebAttachmentFile(int pAccountID, int pContactID, int pReservationID,
            int pActiveUserID, PostedFile pFile)
        {
            bool addedAttachment = false;
            // Create the attachment
            SdlAttachmentModel att = new SdlAttachmentModel()
            {
                FileData = pFile.Data,
                FileDataLength = pFile.ContentLength,
                FileName = pFile.FileName,
                AttachmentID = -1, // always new attachment
                ReservationID = pReservationID,
                AccountID = pAccountID,
                DateCreated = Methods.GetCurrentDate(),
                UserID = pActiveUserID,
                ContactID = pContactID,
            };
            // SaveAttachment runs Save, which replaces AttachmentID -1 with a sequence value.
            // Exceptions from saving are not caught here.
            if (await SaveAttachment(att))
            {
                // The returned view row is discarded. The call still looks up the user name and,
                // for a tab id of zero or above, loads the tab.
                await addItem(att);
                // Logged under pReservationID and the SpecialRequests category, even when the
                // attachment belongs to an account or contact.
                await SdlActivityLog.AddActivity("User added an attachment to a reservation",ActivityCategory.SpecialRequests, pReservationID, pActiveUserID);
                addedAttachment = true;
            }
            else
            {
                addedAttachment = false;
            }
            // True only when the insert succeeded and the disk write did not throw.
            return addedAttachment;
        }
    }
}
