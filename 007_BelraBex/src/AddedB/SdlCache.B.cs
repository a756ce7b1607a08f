using System;
using System.Reflection;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdlCache
    {
        /// <summary>
        /// The room (a product: SdlProducts.ProductID) this client is set up for, and the guest-portal room beside it;
        /// null where the process serves no one room (a server): the notifications then go to the whole venue.
        /// </summary>
        public static SdhProductModel ActiveRoom { get; set; }
        public static SdhProductModel ActiveGPRoom { get; set; }

        private static string mActiveAppVersion;

        /// <summary>The running program's version (its entry assembly's, else BelraBex's), e.g. "1.2.3.4".</summary>
        public static string ActiveAppVersion
        {
            get
            {
                if (mActiveAppVersion == null)
                {
                    Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(SdlCache).Assembly;
                    Version version = assembly.GetName().Version;
                    mActiveAppVersion = version != null ? version.ToString() : "";
                }
                return mActiveAppVersion;
            }
            set { mActiveAppVersion = value; }
        }

        private static string mSessionID;

        /// <summary>This process's session: a new ID once a run, sent with its notifications so it can tell its own.</summary>
        public static string SessionID
        {
            get
            {
                if (mSessionID == null)
                {
                    mSessionID = Guid.NewGuid().ToString("N");
                }
                return mSessionID;
            }
            set { mSessionID = value; }
        }
    }
}
