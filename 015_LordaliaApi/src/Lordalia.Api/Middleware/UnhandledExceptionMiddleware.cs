/*
 * Runs the rest of the pipeline and, while the response is still unstarted, replaces any exception
 * that escapes it with a JSON error body. An UnauthorizedAccessException is not logged and hides
 * its type and message; every other exception is logged before its type and message are returned.
 */
using Infrastructure.Common.Enums;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Newtonsoft.Json;

namespace Lordalia.Api.Middleware
{
    /// <summary>
    /// Answers an exception that escapes the MVC filters (routing, container, serialisation) the way the API
    /// answers its own errors: logged, and returned as a LordaliaException JSON body (401 for an unauthorised
    /// caller, 500 otherwise).
    /// </summary>
    public class UnhandledExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public UnhandledExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // The when filter lets an exception pass on uncaught once the response has started,
            // because the status and headers can no longer be changed then.
            try
            {
                await _next(context);
            }
            catch (Exception ex) when (!context.Response.HasStarted)
            {
                // A missing or non-numeric x-VenueID header leaves the venue at 0 (the
                // controllers' GetHeaderVenueID gives -1 instead), so such errors are logged under
                // venue 0.
                int.TryParse(context.Request.Headers["x-VenueID"].FirstOrDefault(), out int lVenueID);
                bool lUnauthorized = ex is UnauthorizedAccessException;
                if (!lUnauthorized)
                {
                    LoggerService.WriteLog(lVenueID, LordaliaLogType.Debug, context.Request.GetDisplayUrl(), ex);
                }

                // Clearing discards headers and any buffered body the failed handler had set, so
                // only the JSON error goes out.
                context.Response.Clear();
                context.Response.StatusCode = lUnauthorized ? StatusCodes.Status401Unauthorized : StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(new CommunicationWrapper.LordaliaException
                {
                    ClassName = lUnauthorized ? null : ex.GetType().FullName,
                    Message = lUnauthorized ? "Unauthorized" : ex.Message
                }));
            }
        }
    }
}
