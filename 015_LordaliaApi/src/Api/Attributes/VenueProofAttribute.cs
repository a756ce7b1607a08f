using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Lordalia.Api.Security;
using Lordalia.Api.Services.Security;
using Lordalia.Api.Services.Utility;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lordalia.Api.Attributes
{
    // Requires the caller to present proof of authority for the venue named in
    // X-VenueID, signed with the venue's key.
    //
    // Until that key is provisioned, the venue is unprovisioned and the request
    // is allowed through with a rate limited warning, rather than locking every
    // unmigrated POS out of the venue.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class VenueProofAttribute : Attribute, IAsyncActionFilter
    {
        private const int UNPROVEN_LOG_INTERVAL_MINUTES = 30;

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            int lVenueID = resolveVenueID(context);

            if (lVenueID <= 0)
            {
                throw new UnauthorizedAccessException();
            }

            if (!isCallerAuthorized(context, lVenueID))
            {
                throw new UnauthorizedAccessException();
            }

            await next();
        }

        // Takes the request's data factory to resolve the venue's signing key.
        private static bool isCallerAuthorized(ActionExecutingContext context, int pVenueID)
        {
            var lDataFactory = context.HttpContext.RequestServices.GetRequiredService<Domain.Interfaces.IDataFactory>();
            string lSigningKey = VenueKeyResolver.ResolveWithLoad(lDataFactory, pVenueID);
            if (string.IsNullOrWhiteSpace(lSigningKey))
            {
                reportUnprovenCaller(context, pVenueID);
                return true;
            }

            string lProof = context.HttpContext.Request.Headers.ContainsKey("x-venue-token")
                ? context.HttpContext.Request.Headers["x-venue-token"].FirstOrDefault()
                : null;

            return VenueProofValidator.IsValidProof(lProof, pVenueID, lSigningKey);
        }

        private static int resolveVenueID(ActionExecutingContext context)
        {
            // The bound pVenueID action argument is preferred, then the header.
            if (context.ActionArguments.TryGetValue("pVenueID", out var lArgument) && lArgument is int lArgumentVenueID)
            {
                return lArgumentVenueID;
            }

            if (!context.HttpContext.Request.Headers.ContainsKey("x-VenueID"))
            {
                return -1;
            }

            string lHeader = context.HttpContext.Request.Headers["x-VenueID"].FirstOrDefault();
            if (!int.TryParse(lHeader, out int lVenueID))
            {
                return -1;
            }

            return lVenueID;
        }

        // Logs a caller reaching a venue scoped endpoint for a venue that has no
        // signing key provisioned, at most once per interval for each venue.
        private static void reportUnprovenCaller(ActionExecutingContext context, int pVenueID)
        {
            string lCacheKey = "unprovenVenueProof_" + pVenueID.ToString();
            if (MemoryCacher.GetValue(lCacheKey) != null)
            {
                return;
            }

            MemoryCacher.Add(lCacheKey, true, DateTimeOffset.UtcNow.AddMinutes(UNPROVEN_LOG_INTERVAL_MINUTES));

            Services.Utility.LoggerService.WriteLog(pVenueID, LordaliaLogType.General,
                "An on-premise caller reached a venue scoped endpoint for a venue with no signing key provisioned, so its identity could not be verified. Route: " + context.HttpContext.Request.Path.ToString());
        }


    }
}
