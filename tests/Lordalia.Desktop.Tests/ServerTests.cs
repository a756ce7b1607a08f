using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using JalvaVel;
using Newtonsoft.Json;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// 006 Server: the config editor's Save writes SemperConfig.json where the desktop programs read it, and the Server
    /// reads it back when the editor closes (ConfigButton_Click: SdlDB.ReadLordaliaConfig).
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void ConfigEditor_save_writes_the_SemperConfig_json_that_the_Server_reads_back()
        {
            //as in the Server's own process, the base folder ends with the directory separator (the test runner's does not)
            string lBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            AppDomain lServer = AppDomain.CreateDomain("Server", null, new AppDomainSetup { ApplicationBase = lBase });
            try
            {
                lServer.DoCallBack(saveAndReadBack);

                LordaliaConfig lRead = JsonConvert.DeserializeObject<LordaliaConfig>((string)lServer.GetData("read"));
                Assert.Equal(7, lRead.VenueID);
                Assert.Equal("http://127.0.0.1:8610", (string)lServer.GetData("LordaliaAPIConnection"));
                Assert.Equal("127.0.0.1", lRead.ServicesHost);
                Assert.Equal("dotnet", lRead.ServiceStartCommand);
            }
            finally
            {
                AppDomain.Unload(lServer);
                File.Delete(lBase + @"..\SemperConfig.json");
            }
        }

        private static void saveAndReadBack()
        {
            LordaliaConfig lConfig = new LordaliaConfig { VenueID = 7, LordaliaAPI = "http://127.0.0.1:8610", GuestAPI = "http://127.0.0.1:8610/GuestAPI.asmx", ServicesHost = "127.0.0.1", ServiceStartCommand = "dotnet" };

            //the editor without its window (the test runner has no display): its Save writes the config it holds
            object lEditor = FormatterServices.GetUninitializedObject(typeof(Server.ConfigEditorForm));
            GC.SuppressFinalize(lEditor);
            typeof(Server.ConfigEditorForm).GetField("mLordaliaConfig", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lEditor, lConfig);
            typeof(Server.ConfigEditorForm).GetMethod("writeConfigToFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lEditor, null);

            //as a desktop program starts: reads the settings file
            new SdlDB(ShAppTypes.GuestPortal);
            AppDomain.CurrentDomain.SetData("read", JsonConvert.SerializeObject(SdlDB.ReadLordaliaConfig()));
            AppDomain.CurrentDomain.SetData("LordaliaAPIConnection", SdlDB.LordaliaAPIConnection);
        }
    }
}
