/*
 * Talks to the Fiscal Edge stock endpoints over HTTP and turns JSON replies into DTOs or
 * DomainValidationException errors. Every public method goes through doWebRequest. It builds the
 * absolute URL from the cached host name and sends the API key and terminal ID headers. It also
 * rejects empty or non-JSON replies before callers parse them. Single lookups feed the parallel
 * multi-code lookup. Batch updates post many items in one call, and the full listing walks
 * numbered pages until the server reports no next page. Shared state is the SdlCache interface
 * settings, which are read each call; doWebRequest also writes the last-request time there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using BelraBex.ESD.Malawi.Domain;
using static BelraBex.Utils.WebRequests;
using PriraTo = BelraBex.SdlCache;

namespace BelraBex.ESD.Malawi.Stock
{
    internal static class StockAdapter
    {
        /// <summary>
        /// Caps the PLINQ lookup in GetStockItemsByProductCodes, so at most four GET requests run
        /// at the same time.
        /// </summary>
        private const int mMaxConcurrentStockRequests = 4;

        /// <summary>
        /// A 200 reply yields the Data of the success envelope. A 404 reply surfaces the server's
        /// own error message. Any other status gets a generic message naming the code. All three
        /// outcomes except success raise DomainValidationException, which is what the batch lookup
        /// catches.
        /// </summary>
        public static StockItem GetStockItemByProductCode(string pProductCode)
        {
            string response = doWebRequest($"/mw/Stock/item/{pProductCode}", out HttpStatusCode statusCode, string.Empty, "GET");

            if (statusCode == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<SuccessResponse<StockItem>>(response).Data;
                return result;
            }
            else if (statusCode == HttpStatusCode.NotFound)
            {
                var result = JsonConvert.DeserializeObject<ErrorResponse>(response);
                throw new DomainValidationException(result.Message);
            }
            else
            {
                throw new DomainValidationException($"Could not successfully request stock data for Product Code '{pProductCode}'.");
            }
        }

        /// <summary>
        /// Runs one single-code lookup per code in parallel and turns each
        /// DomainValidationException into a (null, message) pair, so one bad code does not cancel
        /// the others. Exceptions of other types are not caught here and leave the query wrapped in
        /// an AggregateException.
        /// </summary>
        public static List<StockItem> GetStockItemsByProductCodes(IEnumerable<string> pProductCodes)
        {
            var parallelResults = pProductCodes
                .AsParallel()
                .WithDegreeOfParallelism(mMaxConcurrentStockRequests)
                .Select(code =>
                {
                    try
                    {
                        return (GetStockItemByProductCode(code), (string)null);
                    }
                    catch (DomainValidationException ex)
                    {
                        return (null, ex.Message);
                    }
                })
                .ToList();

            // Duplicate messages collapse into one. For example, if three codes all fail with
            // "Could not establish connection to Fiscal Edge API.", the thrown text holds that
            // line once.
            var errors = parallelResults
                .Where(result => !string.IsNullOrEmpty(result.Item2))
                .Select(result => result.Item2)
                .Distinct()
                .ToList();

            // If any code failed, none of the results are returned. The caller gets every distinct
            // message joined by CRLF instead.
            if (errors.Count > 0) throw new DomainValidationException(string.Join("\r\n", errors));

            return parallelResults.Select(result => result.Item1).ToList();
        }

        /// <summary>
        /// Sends all items in one POST to the batch endpoint, each stamped with the configured
        /// terminal ID. On a 200 reply, a non-zero ItemsFailed raises one exception listing
        /// "itemCode: message" per failed item, separated by ",\r\n". Replies with other statuses
        /// pass without a check here.
        /// </summary>
        public static void UpdateStock(List<IntegrationStockUpdateItem> pItems)
        {
            var serializedItems = JsonConvert.SerializeObject(
                pItems.Select(i => new BatchStockUpdateItemDto
                {
                    TerminalID = PriraTo.Interfaces.ESDTerminalID,
                    ItemCode = i.ItemCode,
                    Quantity = i.Quantity.Value,
                    ProductCode = i.ProductCode.Value
                }));
            
            string response = doWebRequest("/mw/Stock/batch", out HttpStatusCode statusCode, serializedItems);
            if (statusCode == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<BatchStockUpdateResponseDto>(response);

                if (result.Data.ItemsFailed > 0)
                {
                    var errorDetails = string.Join(",\r\n", result.Data.FailedItems.Select(i => $"{i.ItemCode}: {i.Message}"));

                    throw new DomainValidationException($"Some items failed to update:\r\n{errorDetails}");
                }
            }
        }

        /// <summary>
        /// Starts at page 1 and keeps requesting the next page number while the last page says
        /// HasNextPage. With three pages on the server it requests pages 1, 2 and 3 and
        /// concatenates their items in that order.
        /// </summary>
        public static List<StockListItemDto> GetAllStockItems()
        {
            int currentPageNumber = 1;
            StockListDto stockPage = GetStockPage(currentPageNumber);
            List<StockListItemDto> items = new List<StockListItemDto>(stockPage.Items);

            while (stockPage.HasNextPage)
            {
                stockPage = GetStockPage(++currentPageNumber);
                items.AddRange(stockPage.Items);
            }

            return items;
        }

        /// <summary>
        /// Any status other than 200 throws a plain Exception, not DomainValidationException.
        /// GetAllStockItems therefore fails as a whole rather than skipping a page.
        /// </summary>
        private static StockListDto GetStockPage(int pPageNumber = 1)
        {
            string response = doWebRequest($"/mw/Stock/Items?terminalId={PriraTo.Interfaces.ESDTerminalID}&pageNumber={pPageNumber}", out HttpStatusCode statusCode, string.Empty, "GET");
            
            if (statusCode == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<GetPaginatedStockItemsResponse>(response);

                return result.Data;
            }
            else
            {
                throw new Exception("Could not get stock from Fiscal Edge. Check logs for more information.");
            }
        }
        
        /// <summary>
        /// Shared transport for every call above. It defaults to POST, and the status code comes
        /// back through the out parameter. It throws plain Exception for missing or malformed host
        /// and path settings. It throws DomainValidationException when the reply is empty or is not
        /// JSON.
        /// </summary>
        private static string doWebRequest(string pURL, out HttpStatusCode pStatusCode, string pBody, string pMethod = "POST")
        {
            // The timestamp is written before any validation, so it is updated even when the
            // request is never sent.
            PriraTo.Interfaces.ESDLastReqDate = DateTime.Now;
            
            string baseSite = PriraTo.Interfaces.ESDHostName;
            
            if (string.IsNullOrEmpty(baseSite))
            {
                throw new Exception("ESD Host URL is required.");
            }

            if (!baseSite.EndsWith("/"))
            {
                baseSite += "/";
            }

            if (!Uri.TryCreate(baseSite, UriKind.Absolute, out Uri baseUri))
            {
                throw new Exception("ESD Host URL is invalid."); 
            }

            if (!Uri.TryCreate(pURL, UriKind.Relative, out Uri pathUri))
            {
                throw new Exception("Path URI is invalid");
            }

            Uri fullUri = new Uri(baseUri, pathUri);
            
            RequestStruct requestStruct = new RequestStruct
            {
                ContentType = "application/json",
                Data = pBody,
                Method = pMethod,
                URL = fullUri.AbsoluteUri,
                LogType = LordaliaLogType.ESD,
                VenueID = PriraTo.ActiveVenue.VenueID,
                ExtraHeaders = new List<ExtraHeader>
                {
                    new ExtraHeader
                    {
                        Name = "X-Api-Key",
                        Value = PriraTo.Interfaces.AuthToken
                    },
                    new ExtraHeader
                    {
                        Name = "X-TerminalId",
                        Value = PriraTo.Interfaces.ESDTerminalID
                    }
                },
                DisableErrorMessage = true
            };
            
            string res = DoWebRequest(requestStruct, out pStatusCode);

            // An empty or whitespace reply is treated as a failed connection. Because this is a
            // DomainValidationException, the batch lookup reports it per code instead of aborting.
            if (string.IsNullOrWhiteSpace(res))
            {
                throw new DomainValidationException("Could not establish connection to Fiscal Edge API.");
            }
            
            // The parse result is discarded. The call only proves the body is JSON that fits
            // BaseResponse, so an HTML or plain-text error page becomes a domain error and is
            // never returned to callers.
            try
            {
                JsonConvert.DeserializeObject<BaseResponse>(res);
            }
            catch (JsonException)
            {
                throw new DomainValidationException("Could not establish connection to Fiscal Edge API.");
            }

            return res;
        }
    }
}
