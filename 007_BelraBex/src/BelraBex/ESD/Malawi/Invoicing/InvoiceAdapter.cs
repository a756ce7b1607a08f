/*
 * Calls the ESD service over HTTP to fiscalize an invoice, fetch tax codes, or resubmit an invoice
 * with an authorization code. Each public method builds a body, sends it through doWebRequest, and
 * turns the status code and body into a result or an exception. doWebRequest reads the host, key
 * and terminal from GarletorCache.Interfaces on every call and stamps the request time there. It
 * also rejects blank or non-JSON replies before any caller sees them.
 */
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using BelraBex.ESD.Malawi.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Infrastructure.Common.Enums;

namespace BelraBex.ESD.Malawi.Invoicing
{
    internal static class InvoiceAdapter
    {
        public static FiscalData FiscalizeInvoice(IntegrationInvoice pInvoice)
        {
            var requestBody = JsonConvert.SerializeObject(InvoiceMapper.MapToCreateRequest(pInvoice));

            var body = doWebRequest("Invoice", out HttpStatusCode statusCode, requestBody);

            if (statusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<CreateInvoiceResponse>(body).Data;
            }

            // Only a 400 is reported with the server's message; any other non-OK status falls
            // through to the generic exception below.
            if (statusCode == HttpStatusCode.BadRequest)
            {
                throw new DomainValidationException(JsonConvert.DeserializeObject<ErrorResponse>(body).Message);
            }

            throw new Exception("Could not sign invoice.");
        }

        public static List<Tax> GetTaxCodes()
        {
            var body = doWebRequest("Invoice/taxcodes", out HttpStatusCode statusCode, string.Empty, "GET");

            if (statusCode == HttpStatusCode.OK)
            {
                var taxesDto = JsonConvert.DeserializeObject<SuccessResponse<List<TaxCodeDto>>>(body).Data;
                // Only code and rate reach Tax; the name, charge mode and ordinal from the reply
                // are dropped.
                return taxesDto.Select(d => new Tax(d.Code, d.Rate)).ToList();
            }

            // Any non-OK status, including 400, gives this same connection message.
            throw new DomainValidationException("Could not fetch tax codes from MRA ESD. Please verify the connection.");
        }

        /// <summary>
        /// Retry the invoice submission, but with an authorization code to authorize any credit notes.
        /// </summary>
        public static FiscalData ResubmitInvoiceWithAuthorizationCode(string pTerminalID, int pInvoiceID, string pAuthorizationCode)
        {
            var requestBody = JsonConvert.SerializeObject(new InvoiceResubmitRequest
            {
                TerminalID = pTerminalID,
                ClientInvoiceNumber = pInvoiceID.ToString(),
                AuthorizationCode = pAuthorizationCode
            });

            var body = doWebRequest("Invoice/resubmit", out HttpStatusCode statusCode, requestBody);

            if (statusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<SuccessResponse<FiscalData>>(body).Data;
            }

            // Unlike FiscalizeInvoice, any non-OK status that comes with a body is raised with the
            // server's message.
            if (!string.IsNullOrWhiteSpace(body))
            {
                throw new DomainValidationException(JsonConvert.DeserializeObject<ErrorResponse>(body).Message);
            }

            throw new Exception("Could not re-submit invoice");
        }

        #region Communication

        /// <summary>
        /// Does web request to MRA ESD with parameters.
        /// </summary>
        /// <param name="pURL">Base url + API method</param>
        private static string doWebRequest(string pURL, out HttpStatusCode pStatusCode, string pBody, string pMethod = "POST")
        {
            pStatusCode = 0;

            // The timestamp is written before any validation, so it updates even when the request
            // then fails its checks.
            GarletorCache.Interfaces.ESDLastReqDate = DateTime.Now;

            string ESDHostName = GarletorCache.Interfaces.ESDHostName;
            if (string.IsNullOrEmpty(ESDHostName))
            {
                throw new Exception("ESD Host URL is required.");
            }

            // URI resolution replaces the last base segment, so the trailing slash keeps that
            // segment. With a base path of /api, Invoice resolves to /Invoice without the slash
            // and to /api/Invoice with it.
            if (!ESDHostName.EndsWith("/"))
            {
                ESDHostName += "/";
            }

            if (!Uri.TryCreate(ESDHostName, UriKind.Absolute, out Uri ESDHostUri))
            {
                throw new Exception("ESD Host URL is invalid.");
            }

            // pURL must be relative so it resolves under the host path; an absolute value makes
            // TryCreate fail.
            if (!Uri.TryCreate(pURL, UriKind.Relative, out Uri ESDMethodUri))
            {
                throw new Exception("Path URI is invalid");
            }

            var requestUri = new Uri(ESDHostUri, ESDMethodUri);

            var request = new Utils.WebRequests.RequestStruct
            {
                ContentType = "application/json",
                Data = pBody,
                Method = pMethod,
                URL = requestUri.AbsoluteUri,
                LogType = LordaliaLogType.ESDIntegration,
                VenueID = GarletorCache.ActiveVenue.VenueID,
                ExtraHeaders = new System.Collections.Generic.List<Utils.WebRequests.ExtraHeader>
                {
                    new Utils.WebRequests.ExtraHeader
                    {
                        // Every call sends the API key and terminal ID from GarletorCache as
                        // headers.
                        Name = "X-Api-Key",
                        Value = GarletorCache.Interfaces.AuthToken
                    },
                    new Utils.WebRequests.ExtraHeader
                    {
                        Name = "X-TerminalId",
                        Value = GarletorCache.Interfaces.ESDTerminalID
                    }
                },
                DisableErrorMessage = true
            };

            string resp = Utils.WebRequests.DoWebRequest(request, out pStatusCode);

            // A blank reply counts as a connection failure whatever the status code.
            if (string.IsNullOrWhiteSpace(resp))
            {
                throw new DomainValidationException("Could not establish connection to Fiscal Edge API.");
            }

            try
            {
                // The result is discarded; this only checks that the reply parses as JSON into
                // BaseResponse, and any JsonException becomes the same connection error.
                JsonConvert.DeserializeObject<BaseResponse>(resp);
            }
            catch (JsonException)
            {
                throw new DomainValidationException("Could not establish connection to Fiscal Edge API.");
            }

            return resp;
        }

        #endregion Communication
    }
}
