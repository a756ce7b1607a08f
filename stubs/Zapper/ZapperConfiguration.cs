// Stand-in for the Zapper SDK (Zapper.QRCode.Configuration), which no package registry serves.
// Where Zapper's payments API is: the base URL the QR payment calls (payments by reference, closing an invoice) go to.
// It comes from the ZAPPER_API_URL setting (environment variable); without it, Zapper's public API. A run points it at this machine.
using System;

namespace Zapper.QRCode.Configuration
{
    public static class ZapperConfiguration
    {
        public const string ApiUrlSetting = "ZAPPER_API_URL";
        public const string PublicApiUrl = "https://api.zapper.com";

        private static readonly object mLock = new object();
        private static string mApiUrl;

        /// <summary>
        /// The payments API base URL, without a trailing slash (e.g. "http://127.0.0.1:8600"), read from the setting once.
        /// </summary>
        public static string ApiUrl
        {
            get
            {
                lock (mLock)
                {
                    if (mApiUrl == null)
                    {
                        string setting = Environment.GetEnvironmentVariable(ApiUrlSetting);
                        mApiUrl = (string.IsNullOrWhiteSpace(setting) ? PublicApiUrl : setting.Trim()).TrimEnd('/');
                    }
                    return mApiUrl;
                }
            }
        }

        /// <summary>
        /// Forgets the URL read, so the next call reads the setting again.
        /// </summary>
        internal static void Reset()
        {
            lock (mLock)
            {
                mApiUrl = null;
            }
        }
    }
}
