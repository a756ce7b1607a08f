using System;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml;
using Newtonsoft.Json;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// 014 PMSAPI, the WCF REST service, hosted the way the Server's startPMSAPI hosts it (ServiceHost, WebHttpBinding,
    /// WebHttpBehavior at http://host:port/PMSAPI/WEB) on 127.0.0.1, answering an outside system's GET over HTTP.
    /// </summary>
    public class PMSAPITests
    {
        [Fact]
        public void GetVersion_answers_the_server_version_from_the_Lordalia_API()
        {
            using (LordaliaApiStandIn lApi = new LordaliaApiStandIn(7).Answer("utils/GetServerVersion", new { _Major = 4, _Minor = 12, _Build = 3, _Revision = 0 }))
            using (ServiceHost lHost = new ServiceHost(typeof(PMSAPI.PMSAPI), new Uri("http://127.0.0.1:" + LordaliaApiStandIn.FreePort() + "/PMSAPI/WEB")))
            {
                WebHttpBinding lBinding = new WebHttpBinding
                {
                    TransferMode = TransferMode.Streamed,
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxBufferSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    ReaderQuotas = new XmlDictionaryReaderQuotas { MaxDepth = 128, MaxStringContentLength = Int32.MaxValue, MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = 4096, MaxNameTableCharCount = Int32.MaxValue }
                };
                // The empty relative address puts the endpoint at the base address;
                // WebHttpBehavior maps operations to plain HTTP paths.
                lHost.AddServiceEndpoint(typeof(PMSAPI.IPMSAPI), lBinding, "").Behaviors.Add(new WebHttpBehavior());
                lHost.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                lHost.Open();

                // The URL is the base address plus "/GetVersion", i.e. .../PMSAPI/WEB/GetVersion.
                string lAnswer = new HttpClient().GetStringAsync(lHost.BaseAddresses[0] + "/GetVersion").GetAwaiter().GetResult();

                // The body is a JSON string literal, so it is deserialized before the comparison.
                Assert.Equal("<VERSION>4.12.3<EOF>", JsonConvert.DeserializeObject<string>(lAnswer));
                // Each entry in Requests is the method, the path and the query.
                Assert.Contains("GET /utils/GetServerVersion", lApi.Requests);
            }
        }
    }
}
