/*
 * Lists, exports and deletes the .xlsx reports kept in the OnlineReports folder beside the
 * executing assembly. GetOnlineReports turns each file name into a display name and creation date,
 * skips names that don't parse, and then removeExpiredOnlineReports deletes older reports and
 * keeps the rest. Every access by file name goes through getOnlineReportPath, which rejects names
 * resolving outside that folder.
 */
namespace TorteBex
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;

    #endregion

    public class OnlineReports
    {
        #region Public Static Properties

        public static readonly string OnlineReportFolder = "OnlineReports";

        #endregion

        #region Public Static Methods

        public static List<OnlineReportInfo> GetOnlineReports()
        {
            List<OnlineReportInfo> _result = new List<OnlineReportInfo>();
            try
            {
                // A missing folder makes GetFiles throw, which the outer catch turns into a null
                // result rather than an empty list.
                string[] _files =
                    Directory.GetFiles(
                        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), OnlineReportFolder + "/")));
                if (_files.Length == 0)
                {
                    return _result;
                }

                for (int _var = 0; _var < _files.Length; _var++)
                {
                    try
                    {
                        _files[_var] = Path.GetFileName(_files[_var]);
                        // For "Sales_dd-MM-yy-HH-mm-ss.xlsx" the split gives the display name and
                        // the timestamp; a name with no underscore or a bad timestamp throws and
                        // the inner catch skips only that file.
                        string[] _filesplit = _files[_var].Replace(".xlsx", "").Split('_');

                        DateTime _createdDate = DateTime.ParseExact(_filesplit[1], "dd-MM-yy-HH-mm-ss", CultureInfo.InvariantCulture);

                        _result.Add(
                            new OnlineReportInfo
                            {
                                FileName = _files[_var],
                                DisplayName = _filesplit[0],
                                CreatedDate = _createdDate
                            });
                    }
                    catch 
                    {
                         
                    }
                }

                _result = removeExpiredOnlineReports(_result);
            }
            catch (Exception)
            {
                // Callers must handle null here, which also covers exceptions rethrown by
                // removeExpiredOnlineReports.
                return null;
            }

            return _result;
        }

        public static ReportModel GetOnlineReport(string pFilename)
        {
            return null;
        }

        public static byte[] ExportOnlineReport(string pFilename)
        {
            try
            {
                // Any error, including a name outside the folder, returns null instead of
                // throwing.
                return File.ReadAllBytes(getOnlineReportPath(pFilename));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool DeleteOnlineReport(string pFilename)
        {
            try
            {
                File.Delete(getOnlineReportPath(pFilename));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string getOnlineReportPath(string pFilename)
        {
            string _folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), OnlineReportFolder + "/"));
            string _path = Path.GetFullPath(Path.Combine(_folder, pFilename));
            // The folder path keeps the separator appended before normalizing, so a sibling folder
            // with a longer name fails StartsWith; the length check rejects a name resolving to
            // the folder itself, and "../x.xlsx" throws.
            if (!_path.StartsWith(_folder, StringComparison.OrdinalIgnoreCase) || _path.Length <= _folder.Length)
            {
                throw new ArgumentException("The file is not in the online reports folder.", "pFilename");
            }

            return _path;
        }

        private static List<OnlineReportInfo> removeExpiredOnlineReports(List<OnlineReportInfo> pOnlineReports)
        {
            List<OnlineReportInfo> _result = new List<OnlineReportInfo>();
            try
            {
                foreach (OnlineReportInfo _var in pOnlineReports)
                {
                    // Only dates are compared: on day D, a report from D-3 is deleted even if it
                    // is less than 72 hours old.
                    if(_var.CreatedDate.Date <= Methods.GetCurrentDate().AddDays(-3).Date)
                    {
                        // The delete result is ignored, so a file that fails to delete is still
                        // left out of the returned list.
                        DeleteOnlineReport(_var.FileName);
                    }
                    else
                    {
                        _result.Add(_var);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return _result;
        }
        #endregion
    }
}
