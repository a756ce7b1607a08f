// Stand-in for the Zapper SDK (Zapper.Setup), which no package registry serves.
using Zapper.QRCode.Configuration;

namespace Zapper
{
    public static class Setup
    {
        /// <summary>
        /// Releases what the SDK holds for the venue (the payments API address read from the setting); the next call sets it up again.
        /// </summary>
        public static void Uninitialize()
        {
            ZapperConfiguration.Reset();
        }
    }
}
