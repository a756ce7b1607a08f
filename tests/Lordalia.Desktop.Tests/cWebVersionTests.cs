using System;
using System.Collections.Generic;
using ShSrv2Web;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// 011 Utility's cWebVersion, the Server's update check: reads the version file from the update server that the
    /// UpdateServerURL setting names (here 127.0.0.1) and offers the newer upgrade.
    /// </summary>
    public class cWebVersionTests
    {
        [Fact]
        public void checkForUpgrades_offers_the_newer_version_of_the_update_server()
        {
            using (LordaliaApiStandIn lUpdateServer = new LordaliaApiStandIn(7).Answer("LTSVersion.json", new { Major = "5", Minor = "2", Build = "1", UpgradeFileName = "upgrade521.exe" }))
            {
                JalvaVel.Properties.Settings.Default["UpdateServerURL"] = "http://127.0.0.1:" + lUpdateServer.Port + "/";
                cWebVersion lWebVersion = new cWebVersion();
                lWebVersion.activate(new Version(5, 1, 9, 0), cWebVersion.eWebCheckUpgrades.Manually);
                List<string> lMessages = new List<string>();
                lWebVersion.evTextMessages += lMessages.Add;
                bool lAsked = false;
                //the Server asks its user; here the download is declined
                lWebVersion.evCheckMayDownload += () => { lAsked = true; return false; };

                Version lVersion;
                lWebVersion.checkForUpgrades(out lVersion);

                Assert.Equal(new Version(5, 2, 1), lVersion);
                Assert.True(lAsked);
                Assert.Equal("upgrade521.exe", lWebVersion.getUpgradeFilename());
                Assert.Contains("Upgrade file available...", lMessages);
                Assert.Equal(new[] { "GET /LTSVersion.json" }, lUpdateServer.Requests);
            }
        }
    }
}
