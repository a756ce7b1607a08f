using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace JalvaVel.GuestAPI
{
    /// <summary>
    /// SOAP client of the Guest API; its address is GuestAPI of SemperConfig.json (SdlDB sets Url), else the
    /// JalvaVel_GuestAPI_GuestAPI setting.
    /// </summary>
    [WebServiceBinding(Name = "GuestAPISoap", Namespace = "http://tempuri.org/")]
    [DesignerCategory("code")]
    public class GuestAPI : SoapHttpClientProtocol
    {
        public GuestAPI()
        {
            Url = JalvaVel.Properties.Settings.Default.JalvaVel_GuestAPI_GuestAPI;
        }
    }
}
