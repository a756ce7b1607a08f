/*
 * Moves survey files between a venue's local survey folder and an FTP server. Sync first checks
 * that some provider is active and the host is set. It then uploads pending request files and,
 * when GuestRevuActive is set, downloads the venue's completed files and saves each record through
 * SdlContact.AddSurvey. Every FTP call goes through createRequest, which reads the server, port
 * and credentials from the environment each time. Files are renamed once handled (.sent after
 * upload, .done after saving), so later runs, which look only at .csv files, skip them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace FTPClient
{
    /// <summary>
    /// The hosted venue's survey sync (the Server form's doSurveys, run by the SyncSurveys route): the survey request
    /// files of the active survey providers go up to the FTP server and the venue's completed GuestRevu (IntelliMetrixx)
    /// surveys come down and are saved to SdSurveys.
    /// The FTP server is a setting: LORDALIA_FTP_HOST, LORDALIA_FTP_PORT (21), LORDALIA_FTP_USERNAME, LORDALIA_FTP_PASSWORD;
    /// the local survey folder is LORDALIA_SURVEYS_FOLDER (else Surveys beside the program), one folder a venue.
    /// </summary>
    public static class SyncSurveys
    {
        public static async Task<bool> Sync()
        {
            // Read before the try, so a failure here is not logged by the catch below but reaches
            // the caller.
            int venueID = GarletorCache.ActiveVenue.VenueID;
            try
            {
                // When IsSymDSSlave is true, nothing is synced and the run still reports success.
                if (GarletorCache.IsSymDSSlave())
                {
                    return true;
                }

                SdlInterfacesModel interfaces = GarletorCache.Interfaces;
                // With no provider active there is nothing to send or fetch, and that also counts
                // as success.
                if (!interfaces.GuestRevuActive && !interfaces.MajesticActive && !interfaces.RevinateActive && !interfaces.EverlyticActive && !interfaces.TorqueActive && !interfaces.ActiveCampaignActive)
                {
                    return true;
                }

                // This is the only case that returns false without an exception. The port, user
                // and password all have defaults in createRequest, but the host does not.
                if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("LORDALIA_FTP_HOST")))
                {
                    CustomLogger.CreateLog(venueID, LordaliaLogType.SyncService, "Surveys not synced: no FTP server is set (LORDALIA_FTP_HOST).", null, false, LordaliaLogCategory.Error);
                    return false;
                }

                // For venue 42 with no folder setting, this is the program's base directory, then
                // Surveys, then 42.
                string venueFolder = Path.Combine(System.Environment.GetEnvironmentVariable("LORDALIA_SURVEYS_FOLDER") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys"), venueID.ToString());

                uploadSurveyFiles(venueFolder, interfaces);

                // Completed surveys are fetched whenever GuestRevuActive is set, even when
                // GuestRevuManual stops its uploads in uploadSurveyFiles.
                if (interfaces.GuestRevuActive)
                {
                    downloadCompletedSurveys(venueFolder, venueID);
                    await saveCompletedSurveys(venueFolder);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including a single FTP failure partway
                // through, ends the run here. It is logged with an empty message, and the method
                // returns false.
                CustomLogger.CreateLog(venueID, LordaliaLogType.SyncService, string.Empty, ex, false, LordaliaLogCategory.Error);
            }
            return false;
        }

        /// <summary>
        /// Uploads the request files (Requests\&lt;Provider&gt;*.csv) of the active providers to their folders
        /// (Surveys/&lt;Provider&gt;); an uploaded file is renamed to .sent. GuestRevu under manual control sends nothing.
        /// </summary>
        private static void uploadSurveyFiles(string pVenueFolder, SdlInterfacesModel pInterfaces)
        {
            string requests = Path.Combine(pVenueFolder, "Requests");
            if (!Directory.Exists(requests))
                return;

            // Each key serves as both the local file name prefix and the remote folder name. For
            // example, Torque*.csv files go to Surveys/Torque.
            Dictionary<string, bool> providers = new Dictionary<string, bool>
            {
                { "GuestRevu", pInterfaces.GuestRevuActive && !pInterfaces.GuestRevuManual },
                { "Majestic", pInterfaces.MajesticActive },
                { "Revinate", pInterfaces.RevinateActive },
                { "Everlytic", pInterfaces.EverlyticActive },
                { "Torque", pInterfaces.TorqueActive },
                { "ActiveCampaign", pInterfaces.ActiveCampaignActive },
            };

            foreach (KeyValuePair<string, bool> provider in providers)
            {
                if (!provider.Value)
                    continue;

                // The pattern matches only .csv names, so files already renamed to .sent are not
                // sent again.
                foreach (string file in Directory.GetFiles(requests, provider.Key + "*.csv"))
                {
                    FtpWebRequest request = createRequest("Surveys/" + provider.Key + "/" + Path.GetFileName(file), WebRequestMethods.Ftp.UploadFile);
                    using (FileStream local = File.OpenRead(file))
                    using (Stream remote = request.GetRequestStream())
                    {
                        local.CopyTo(remote);
                    }
                    // Getting the response completes the upload. The local file is renamed only
                    // after that, so a transfer that throws leaves it as .csv, and it is sent
                    // again on the next run.
                    request.GetResponse().Close();
                    File.Move(file, Path.ChangeExtension(file, ".sent"));
                }
            }
        }

        /// <summary>
        /// Downloads the venue's completed GuestRevu surveys (Surveys/GuestRevu/Completed/&lt;VenueID&gt;_*.csv) into the
        /// venue's folder and removes them from the FTP server.
        /// </summary>
        private static void downloadCompletedSurveys(string pVenueFolder, int pVenueID)
        {
            // Creates the venue folder if it is missing, because the downloads are written
            // straight into it.
            Directory.CreateDirectory(pVenueFolder);
            string folder = "Surveys/GuestRevu/Completed";

            // The whole listing is read into names first, so the list response is closed before
            // the download and delete requests begin.
            List<string> names = new List<string>();
            using (WebResponse response = createRequest(folder + "/", WebRequestMethods.Ftp.ListDirectory).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string name = Path.GetFileName(line.Trim());
                    // The prefix includes the underscore, so venue 12 takes 12_a.csv but not
                    // 123_a.csv.
                    if (name.StartsWith(pVenueID + "_") && name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                        names.Add(name);
                }
            }

            foreach (string name in names)
            {
                using (WebResponse response = createRequest(folder + "/" + name, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (Stream remote = response.GetResponseStream())
                using (FileStream local = File.Create(Path.Combine(pVenueFolder, name)))
                {
                    remote.CopyTo(local);
                }
                // Each remote file is deleted only after its local copy has been fully written and
                // closed.
                createRequest(folder + "/" + name, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
            }
        }

        /// <summary>
        /// Saves the surveys of the downloaded files: a line is Reference (VenueID__ContactID__ReservationID), Link,
        /// CompletedDate (yyyyMMddHHmmss), Result1, Result2, Result3; a saved file is renamed to .done.
        /// </summary>
        private static async Task saveCompletedSurveys(string pVenueFolder)
        {
            // GetFiles here is not recursive, so files in the Requests subfolder are not read as
            // surveys.
            foreach (string file in Directory.GetFiles(pVenueFolder, "*.csv"))
            {
                try
                {
                    foreach (string record in File.ReadAllLines(file))
                    {
                        // A blank line ends the file. Any records after it are not read, and the
                        // file is still renamed to .done.
                        if (record.Trim() == "")
                            break;

                        string[] fields = record.Split(',');
                        // The reference uses double underscores, so splitting on single ones
                        // leaves empty entries at positions 1 and 3. For example, 5__7__9 gives 5,
                        // empty, 7, empty, 9, which is why indexes 0, 2 and 4 are read.
                        string[] keys = fields[0].Split('_');
                        Survey survey = new Survey();
                        survey.VenueID = Convert.ToInt32(keys[0]);
                        survey.ContactID = Convert.ToInt32(keys[2]);
                        survey.ReservationID = Convert.ToInt32(keys[4]);
                        survey.Link = fields[1];
                        survey.CompletedDate = DateTime.ParseExact(fields[2], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        // An empty result field is stored as -1, and the same rule applies to the
                        // two results below.
                        survey.Result1 = string.IsNullOrEmpty(fields[3]) ? -1 : Convert.ToInt32(fields[3]);
                        survey.Result2 = string.IsNullOrEmpty(fields[4]) ? -1 : Convert.ToInt32(fields[4]);
                        survey.Result3 = string.IsNullOrEmpty(fields[5]) ? -1 : Convert.ToInt32(fields[5]);
                        survey.Source = "GuestRevu";
                        await SdlContact.AddSurvey(survey);
                    }

                    // Reached only when every record in the file was saved. A file that throws
                    // keeps its .csv name and is read again from its first line on the next run.
                    File.Move(file, Path.ChangeExtension(file, ".done"));
                }
                catch (Exception ex)
                {
                    // Logged with the file path as the message, and the loop goes on to the next
                    // file.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, file, ex, false, LordaliaLogCategory.General);
                }
            }
        }

        private static FtpWebRequest createRequest(string pPath, string pMethod)
        {
            string port = System.Environment.GetEnvironmentVariable("LORDALIA_FTP_PORT");
            // The URI is built from the host, the port and the given path, and the port is 21 when
            // LORDALIA_FTP_PORT is unset or empty.
            Uri uri = new Uri(string.Format("ftp://{0}:{1}/{2}", System.Environment.GetEnvironmentVariable("LORDALIA_FTP_HOST"), string.IsNullOrEmpty(port) ? "21" : port, pPath));
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = pMethod;
            // With no user name set, the request signs in as anonymous; with no password set, it
            // uses an empty one.
            request.Credentials = new NetworkCredential(System.Environment.GetEnvironmentVariable("LORDALIA_FTP_USERNAME") ?? "anonymous", System.Environment.GetEnvironmentVariable("LORDALIA_FTP_PASSWORD") ?? string.Empty);
            // Binary mode transfers the CSV bytes unchanged.
            request.UseBinary = true;
            return request;
        }
    }
}
