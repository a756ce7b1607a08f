/*
 * Looks up localized strings by key from an embedded resource set. The resource manager is created
 * lazily on first use. When a key is missing or the lookup fails, a readable placeholder message
 * is returned instead.
 */
using System;
using System.Text;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;

namespace JalvaVel
{
    public class  SdlResources
    {
        private static CultureInfo mCultureInfo = null;
        private static ResourceManager mResourceManager = null;
        
        public static string getValue(string pName)
        {
            return GetStringValue(pName);
        }

        public static string GetStringValue(string pName)
        {
            try
            {
                // The culture is captured only once, from whichever thread makes the first call,
                // so later changes to the thread culture are not picked up.
                if (mResourceManager == null)
                {
                    mCultureInfo = Thread.CurrentThread.CurrentCulture;
                    mResourceManager = new ResourceManager("JalvaVel.Language", Assembly.GetExecutingAssembly());
                }

                string lText = mResourceManager.GetString(pName, mCultureInfo);

                // A null or empty entry gives a placeholder naming the key; for example, key
                // "Save" yields Could not find the text for 'Save'.
                return string.IsNullOrEmpty(lText) ? "Could not find the text for '" + pName + "'" : lText;
            }
            catch (Exception ex)
            {
                // A failure is logged against the active venue, and the same placeholder is
                // returned, so callers never see an exception.
                Logging.CustomLogger.CreateLog(Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex,false);

                return "Could not find the text for '" + pName + "'";
            }
        }
    }
}
