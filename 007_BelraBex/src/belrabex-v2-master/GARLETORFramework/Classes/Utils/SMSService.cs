/*
 * Builds a SOAP 1.2 SMS send request from an SMS model and posts it over HTTP, reporting whether
 * the call succeeded. The XML is built as text in three parts: the fixed message fields, one
 * Recipient element per recipient, and then the sender and scheduling fields.
 */
using Infrastructure.Common.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SMSService
    {
		static readonly string mURL = $"http://ws.stouf.com/stoufsms/smsservice.asmx";
		/// <summary>
		/// Returns the response's success flag, so a non-2xx reply gives false, while a failure to
		/// send is logged and rethrown.
		/// </summary>
		public static async Task<bool> SendSMS(Infrastructure.Common.Models.SMSModel model)
		{
			var testString = new StringBuilder();
			// Only Data is HTML-encoded, so characters such as < or & in the message text become
			// entities and do not break the XML.
			testString.AppendLine($@"<?xml version=""1.0"" encoding=""utf-8""?>
				<soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
					xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
					xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
						<soap12:Body>
							<SendSMS xmlns=""http://nux.co.za/webservices/"">
								<message>
									<AppBuild>{model.appBuildField}</AppBuild>
									<AppName>{model.appNameField}</AppName>
									<AppVersion>{model.appVersionField}</AppVersion>
									<CutomerID>{model.customerIDField}</CutomerID>
									<Data>{System.Web.HttpUtility.HtmlEncode(model.dataField)}</Data>
									<DataClass>{model.dataClassField}</DataClass>
									<DataEncoding>{model.dataEncodingField}</DataEncoding>
									<DataHeader>{model.dataHeaderField}</DataHeader>
									<Password>{model.passwordField}</Password>");

			// Each recipient adds one Recipient element between Password and SenderEMail, and an
			// empty list adds none.
			foreach (var r in model.recipientField)
			{
				testString.AppendLine($@"
						<Recipient>
							<Mobile>{r.mobileField}</Mobile>
							<Name>{r.nameField}</Name>
							<Seq_No>{r.seq_NoField}</Seq_No>
						</Recipient>
						");
			}
			// The send time is written as a local timestamp with no fraction of a second and no
			// time zone offset.
			testString.AppendLine($@"<SenderEMail>{model.senderEMailField}</SenderEMail>
									<SenderID>{model.senderIDField}</SenderID>
									<SenderName>{model.senderNameField}</SenderName>
									<SMSCID>{model.sMSCIDField}</SMSCID>
									<ToSendDate>{model.toSendDateField.ToString(@"yyyy-MM-ddTHH:mm:ss")}</ToSendDate>
									<TTL>{model.tTLField}</TTL>
									<Type>{model.typeField}</Type>
								</message>
							</SendSMS>
						</soap12:Body>
					</soap12:Envelope>");

			// The media type application/soap+xml belongs to SOAP 1.2, matching the soap12
			// envelope.
			var httpContent = new StringContent(testString.ToString(), Encoding.UTF8, "application/soap+xml");

			using (var httpClient = new HttpClient())
			{
				try
				{
					var response = await httpClient.PostAsync(mURL, httpContent);

					return response.IsSuccessStatusCode;
				}
				catch (Exception ex)
				{
					// The log entry is tagged with the active venue's ID, and the exception is
					// then rethrown unchanged.
					Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SendSMS, string.Empty, ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.General);
					throw;
				}
			}
		}
	}
}
