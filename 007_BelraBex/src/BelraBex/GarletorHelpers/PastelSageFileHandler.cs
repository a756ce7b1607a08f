/*
 * Builds an Export folder under the application's Accounting folder, turns its contents into zip
 * bytes, and clears the folder afterwards. GetExportPath creates the folder if it is missing and
 * is called again by each other method, so every call also resets the active venue's ExportPath.
 * GetExportAsZipFileBytes writes a temporary zip one level above Export, reads it into memory,
 * then deletes both the zip and the exported files.
 */
namespace BelraBex
{
    using Infrastructure.Common.Enums;
    using Logging;
    using System;
    using System.IO;
    using System.IO.Compression;

    public class PastelSageFileHandler
    {
        private readonly string mAppendedFolderName = "Export";

        public string GetExportPath()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory + @"\Accounting\";
            // The shared venue's ExportPath is set to the Accounting folder, not the Export
            // subfolder, and this happens on every call.
            GarletorCache.ActiveVenue.ExportPath = basePath;
            basePath = Path.Combine(GarletorCache.ActiveVenue.ExportPath, mAppendedFolderName);
            basePath = basePath + @"\";

            if (!Directory.Exists(basePath)) { Directory.CreateDirectory(basePath); }
            return basePath;
        }

        public void DeleteExportFiles()
        {
            // GetFiles lists only files directly inside Export, so any subfolders and their
            // contents survive deletion.
            FileInfo[] lFileInfo = getExportFiles();
            if(lFileInfo ==  null) { return; }
            foreach (var lInfo in lFileInfo)
            {
                lInfo.Delete(); 
            }
        }

        public byte[] GetExportAsZipFileBytes(string pZipFileName)
        {
            if(String.IsNullOrEmpty(pZipFileName)) { throw new Exception("Zip file name is required"); }
            if (!pZipFileName.EndsWith(".zip")) { throw new Exception("Zip file name must end with .zip"); }
            byte[] lZipFileToBytes = null;
            var lPath = GetExportPath();
            if (String.IsNullOrEmpty(lPath)) { return null; }
            // The zip goes into the parent Accounting folder rather than inside Export, so the
            // archive never tries to include itself.
            var lPathToZip = Path.Combine(Path.GetFullPath(Path.Combine(lPath, "..")), pZipFileName);

            // Only IOException is caught and logged with both paths, giving null; other exceptions
            // propagate, though the finally block still runs.
            try
            {
                if (!Directory.Exists(lPath)) { return null; }
                // CreateFromDirectory throws if the destination already exists, so a leftover zip
                // is removed first.
                if (File.Exists(lPathToZip)) { File.Delete(lPathToZip); }
                ZipFile.CreateFromDirectory(lPath, lPathToZip);
                if (File.Exists(lPathToZip))
                {
                    lZipFileToBytes = File.ReadAllBytes(lPathToZip);
                }
                else { throw new Exception("Zip file not created"); }
            }
            catch (IOException e) { lZipFileToBytes = null; CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Paths: " + lPath + " => " + lPathToZip, e); }
            finally
            {
                if (File.Exists(lPathToZip)) { File.Delete(lPathToZip); }
                // Export files are deleted whether zipping succeeded or failed, so each export's
                // files are used once.
                DeleteExportFiles();
            }
            return lZipFileToBytes;
        }

        private FileInfo[] getExportFiles()
        {
            string lPath = GetExportPath();
            if (string.IsNullOrEmpty(lPath)) { return null; }
            DirectoryInfo lDirInfo = new DirectoryInfo(lPath);
            return lDirInfo.GetFiles();
        }
    }
}
