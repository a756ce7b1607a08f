/*
 * Serves help files for a selected tab. One method returns the available file names and the other
 * wraps one file's bytes in a downloadable HTTP response. Both hand the lookup to the static
 * HelpFiles utility and let its exceptions propagate unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace Lordalia.Api.Services.Builders
{
    public class DocumentationWebServiceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public DocumentationWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<List<string>> GetWebHelpFiles(SelectedTab pTab)
        {
            try
            {
                return Lordalia.Api.Services.Utility.HelpFiles.GetWebHelpFiles(pTab);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public HttpResponseMessage DownloadHelpFile(SelectedTab pTab, string pFileName)
        {
            try
            {
                byte[] fileBytes = Lordalia.Api.Services.Utility.HelpFiles.DownloadHelpFile(pTab, pFileName);
                // A null result and a zero-length result both count as a missing file, so the
                // caller gets a generic exception instead of a response.
                if (fileBytes == null || fileBytes.Length == 0)
                {
                    throw new Exception("File not found");
                }

                var memoryStream = new MemoryStream(fileBytes);
                var response = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new ByteArrayContent(memoryStream.ToArray())
                };
                // The attachment disposition, named after pFileName, makes a browser save the body
                // as that file instead of displaying it.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = pFileName
                };
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The length is taken from the stream built over the same bytes, so it equals
                // fileBytes.Length.
                response.Content.Headers.ContentLength = memoryStream.Length;

                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
