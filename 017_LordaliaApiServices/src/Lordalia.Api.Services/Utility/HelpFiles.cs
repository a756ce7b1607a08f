using Infrastructure.Common.Enums;

namespace Lordalia.Api.Services.Utility
{
    /// <summary>
    ///     The help files served by this API host: one folder a tab (SelectedTab name) under the help folder.
    ///     The help folder is the HELPFILESPATH setting (environment), else HelpFiles beside the binaries.
    /// </summary>
    public static class HelpFiles
    {
        private const string SETTING_NAME = "HELPFILESPATH";

        public static string RootFolder
        {
            get
            {
                string lPath = System.Environment.GetEnvironmentVariable(SETTING_NAME);
                if (string.IsNullOrWhiteSpace(lPath))
                    lPath = Path.Combine(AppContext.BaseDirectory, "HelpFiles");

                return lPath;
            }
        }

        private static string tabFolder(SelectedTab pTab)
        {
            return Path.Combine(RootFolder, pTab.ToString());
        }

        /// <summary>
        ///     The names of the help files of a tab, sorted.
        /// </summary>
        public static List<string> GetWebHelpFiles(SelectedTab pTab)
        {
            string lFolder = tabFolder(pTab);
            if (!Directory.Exists(lFolder))
                return new List<string>();

            return Directory.GetFiles(lFolder)
                .Select(Path.GetFileName)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        ///     The content of one help file of a tab, or null when it does not exist.
        /// </summary>
        public static byte[] DownloadHelpFile(SelectedTab pTab, string pFileName)
        {
            if (string.IsNullOrWhiteSpace(pFileName))
                return null;

            // only a plain file name inside the tab's folder
            string lFileName = Path.GetFileName(pFileName);
            string lPath = Path.Combine(tabFolder(pTab), lFileName);

            return File.Exists(lPath) ? File.ReadAllBytes(lPath) : null;
        }
    }
}
