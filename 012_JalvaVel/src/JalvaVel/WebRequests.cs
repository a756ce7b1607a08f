/*
 * Sends one HTTP request described by a RequestStruct and returns the response body as a string.
 * It logs the URL, any body sent and the reply under the request's log type. An HTTP error status
 * still yields the server's error body, other failures return the exception message, and an empty
 * URL returns a fixed message, so callers get a string in every case. Before each request,
 * TLSValidator sets process-wide ServicePointManager settings that all later HttpWebRequest calls
 * share.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Infrastructure.Common.Enums;

namespace JalvaVel
{
	public class WebRequests
	{
		public struct ExtraHeader
		{
			public string Name;
			public string Value;

			public ExtraHeader(string pName, string pValue)
			{
				Name = pName;
				Value = pValue;
			}
		}
		/// <summary>
		/// Method and ContentType are passed straight to the request, and Data, when non-empty,
		/// becomes the body.
		/// </summary>
		public struct RequestStruct
		{
			public string UserName;
			public string Password;
			public string BearerToken;
			public string Data;
			public string URL;
			public bool AuthorizeHeader;
			public string Method;
			public string ContentType;
			public Infrastructure.Common.Enums.LordaliaLogType LogType;
			public List<ExtraHeader> ExtraHeaders;
		}
		public static string DoWebRequest(RequestStruct pRequestStruct)
		{
			string result = String.Empty;
			try
			{

				if (string.IsNullOrEmpty(pRequestStruct.URL))
					return "URL not Specified";
				
				TLSValidator.OverrideValidation();
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(pRequestStruct.URL);

				// An Authorization header is added only when the user name, password and
				// AuthorizeHeader are all set, and a bearer token then takes priority over Basic.
				// For Basic, user "u" with password "p" encodes "u:p" as "Basic dTpw".
				if (!string.IsNullOrEmpty(pRequestStruct.UserName) && !string.IsNullOrEmpty(pRequestStruct.Password) && pRequestStruct.AuthorizeHeader)
				{
					string login = "";
					if (!string.IsNullOrEmpty(pRequestStruct.BearerToken))
					{
						login = "Bearer " + pRequestStruct.BearerToken;
					}
					else
					{
						login = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pRequestStruct.UserName + ":" + pRequestStruct.Password));
					}
					req.Headers.Add("Authorization", login);
				}

				if (pRequestStruct.ExtraHeaders != null)
				{
					foreach (ExtraHeader h in pRequestStruct.ExtraHeaders)
					{
						req.Headers.Add(h.Name, h.Value);
					}
				}
				
				req.KeepAlive = false;
				// Uses HTTP/1.0 without keep-alive, so each call opens its own connection.
				req.ProtocolVersion = HttpVersion.Version10;
				req.Method = pRequestStruct.Method;
				// Stays zero unless a body follows, in which case it is reset to the encoded byte
				// count.
				req.ContentLength = 0;
				req.ContentType = pRequestStruct.ContentType;
				CustomLogger.CreateLog(Cache.ActiveVenueID, pRequestStruct.LogType, "RequestUrl: " + pRequestStruct.URL);
				
				if (!string.IsNullOrEmpty(pRequestStruct.Data))
				{
					CustomLogger.CreateLog(Cache.ActiveVenueID, pRequestStruct.LogType, "RequestData: " + pRequestStruct.Data);
					
					// The length is taken from the encoded bytes, one byte per character in ASCII.
					byte[] processedData = Encoding.ASCII.GetBytes(pRequestStruct.Data);
					req.ContentLength = processedData.Length;
					using (Stream requestStream = req.GetRequestStream())
					{
						if (requestStream != null)
							requestStream.Write(processedData, 0, processedData.Length);
					}
				}

				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					if (resp != null)
					{
						using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
						{
							if (sr != null)
								result = sr.ReadToEnd();
						}
					}
				}

				CustomLogger.CreateLog(Cache.ActiveVenueID, pRequestStruct.LogType, "ResponseData: " + result);
				
			}
			catch (WebException we)
			{
				// Status codes such as 404 or 500 arrive here, and the error body is read so the
				// caller still receives the server's message.
				CustomLogger.CreateLog(Cache.ActiveVenueID, pRequestStruct.LogType, "", we);
				
				// If reading the error body fails, the failure is ignored and result keeps
				// whatever it held, empty unless the body was already read.
				try
				{
					if (we.Response != null)
					{
						using (HttpWebResponse httpResp = (HttpWebResponse)we.Response)
						{
							using (StreamReader sr = new StreamReader(httpResp.GetResponseStream()))
							{
								if (sr != null)
									result = sr.ReadToEnd();
							}
						}
						we.Response.Dispose();
					}
				}
				catch
				{ }
			}

			catch (Exception ex)
			{
				CustomLogger.CreateLog(Cache.ActiveVenueID, pRequestStruct.LogType, "", ex);
				
				// Failures other than web errors return the message text in place of a body.
				return ex.Message;
			}

			return result;
		}
	}

	public static class TLSValidator
	{
		/// <summary>
		/// Accepts a server certificate only when the platform reported no policy errors.
		/// </summary>
		static bool OnValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}
		public static void OverrideValidation()
		{
			// These are static ServicePointManager settings, so they apply to every later request
			// in the process: the callback above, TLS 1.2 only, and Expect: 100-continue for
			// requests with a body.
			ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			ServicePointManager.Expect100Continue = true;
		}
	}
}
