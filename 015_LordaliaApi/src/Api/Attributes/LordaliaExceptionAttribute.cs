/*
 * Turns unhandled controller exceptions into JSON responses. It reads the venue ID from the
 * x-VenueID header, logs the exception against it unless it is a connection timeout, and answers
 * UnauthorizedAccessException with 401. Other exceptions are round-tripped through Newtonsoft JSON
 * into a LordaliaException body with status 500.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using Infrastructure.Common.Enums;

namespace Lordalia.Api.Attributes
{
    class LordaliaExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            int pVenueID = 0;
            if (context.HttpContext.Request.Headers.TryGetValue("x-VenueID", out var lVenueID))
            {
                // A missing or non-numeric header leaves the venue at 0, so a value like "abc"
                // logs as venue 0.
                int.TryParse(lVenueID, out pVenueID);
            }

            // Connection-timeout failures are matched by message text and skip logging, but still
            // get a response below.
            if (!context.Exception.Message.Contains("connection attempt failed because the connected party did not properly respond"))
            {
                Services.Utility.LoggerService.WriteLog(pVenueID, LordaliaLogType.Debug, context.HttpContext.Request.GetDisplayUrl(), context.Exception);
            }

            // Only this type becomes 401; any other exception falls through to the 500 path.
            if (context.Exception is UnauthorizedAccessException)
            {
                context.Result = new JsonResult(new Services.Communication.CommunicationWrapper.LordaliaException
                {
                    Message = "Unauthorized"
                })
                {
                    StatusCode = 401
                };

                context.ExceptionHandled = true;

                return;
            }

            try
            {
                var lSerializedException = Newtonsoft.Json.JsonConvert.SerializeObject(context.Exception);

                var lObjectException = Newtonsoft.Json.JsonConvert.DeserializeObject<Services.Communication.CommunicationWrapper.LordaliaException>(lSerializedException);

                // Expects the outer message to itself hold a serialized LordaliaException, which
                // becomes the nested error; the outer Message is then cleared.
                lObjectException.InnerException = Newtonsoft.Json.JsonConvert.DeserializeObject<Services.Communication.CommunicationWrapper.LordaliaException>(lObjectException.Message);
                lObjectException.Message = null;

                context.Result = new JsonResult(lObjectException)
                {
                    StatusCode = 500
                };
            }
            catch { }

            // If any step above threw, the empty catch leaves context.Result as it was before the
            // base call.
            base.OnException(context);
        }
    }
}
