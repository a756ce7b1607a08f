/*
 * Manages the folder used for stock-control scale exports: it reads a named CSV file from that
 * folder and then empties it. GetExportPath also normalises the venue's stored ExportPath and
 * saves any change through SdlVenueInfo.UpdateExportPath. Every other method calls GetExportPath,
 * so each read or delete first runs that normalisation and folder creation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public class ScaleSetupExport
    {
        private readonly string mAppendedName = "Export";

        /// <summary>
        /// Gets the path to store the exported files
        /// </summary>
        /// Creates the directory if it doesn't exist
        /// <returns></returns>
        public async Task<string> GetExportPath()
        {
            // The returned path is this folder under the application base directory in every case.
            // The venue's ExportPath is only normalised and saved by the checks below.
            var ePath = AppDomain.CurrentDomain.BaseDirectory + @"StockControl\Reports\";

            // Each check writes to the database only when it changes the cached value.
            if (!SdlCache.ActiveVenue.ExportPath.Trim().EndsWith("\\"))
            {
                SdlCache.ActiveVenue.ExportPath = SdlCache.ActiveVenue.ExportPath.Trim() + "\\";
                // overwrite in database
                await SdlVenueInfo.UpdateExportPath(SdlCache.ActiveVenue);
            }

            if (SdlCache.ActiveVenue.ExportPath.Trim() == "" || SdlCache.ActiveVenue.ExportPath.Trim() == AppDomain.CurrentDomain.BaseDirectory  + @"\")
            {
                SdlCache.ActiveVenue.ExportPath = ePath;
                // overwrite in database
                await SdlVenueInfo.UpdateExportPath(SdlCache.ActiveVenue);
            }
            
            // The folder is created when missing, so the listing and reading methods can rely on
            // it existing.
            if (!Directory.Exists(ePath))
            {
                Directory.CreateDirectory(ePath);
            }
            return ePath;
        }

        /// <summary>
        /// Deletes the export files
        /// </summary>
        /// <returns></returns>
        public async Task DeleteExportFiles()
        {
            // Deletes every file directly in the export folder; subfolders are untouched. Nothing
            // happens when the file list is null.
            var files = await getExportFiles();
            if (files == null) { return; }
            foreach (var fileInfo in files)
            {
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// Retrieves the filebytes for the CSV file stored on the server
        /// </summary>
        /// <param name="pCSVFileName">CSV file</param>
        /// <returns></returns>
        public async Task<byte[]> GetExportAsCSVFileBytes(string pCSVFileName)
        {
            // The name must be non-empty and end in lower-case ".csv", because EndsWith is
            // case-sensitive here.
            if (string.IsNullOrEmpty(pCSVFileName)) { throw new Exception("CSV file name is required"); }
            if (!pCSVFileName.EndsWith(".csv")) { throw new Exception("CSV file name must end with .csv"); }
            // storage for the file bytes
            byte[] dataBytes = null;

            // get the exportPath
            var exportPath = await GetExportPath();
            if (string.IsNullOrEmpty(exportPath)) { return null; }

            try
            {
                if (!Directory.Exists(exportPath)) { return null; }
                Directory.CreateDirectory(exportPath);
                if (Directory.Exists(exportPath))
                {
                    // The file name is appended directly, since the path ends with a backslash.
                    dataBytes = File.ReadAllBytes(exportPath + pCSVFileName);
                }
                else
                {
                    throw new Exception("CSV file not created");
                }
            }
            catch (IOException e)
            {
                // IO errors are logged and yield null, while other exceptions propagate. In both
                // cases the finally block still empties the export folder, so the file can be read
                // only once.
                dataBytes = null;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exception, string.Empty, e, false, Infrastructure.Common.Enums.LordaliaLogCategory.Desktop);
            }
            // cleanup
            finally
            {
                if (File.Exists(exportPath))
                {
                    File.Delete(exportPath);
                }
                await this.DeleteExportFiles();
            }
            return dataBytes;
        }

        /// <summary>
        /// Returns the files in the export directory
        /// </summary>
        /// <returns></returns>
        async private Task<FileInfo[]> getExportFiles()
        {
            // retrieve the path
            var exportPath = await GetExportPath();
            if (string.IsNullOrEmpty(exportPath)) { return null; }
            var d = new DirectoryInfo(exportPath);
            // GetFiles lists only the files at the top level of the folder.
            return d.GetFiles();
        }

    }
}
