using Domain = Lordalia.Domain;
using Core = Infrastructure.Common;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Lordalia.Api.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Lordalia.Api.Security;
using Lordalia.Api.Services.Security;
using Microsoft.Extensions.Configuration;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace Lordalia.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class LordaliaAuthorizeAttribute : Attribute, IAsyncActionFilter
    {
        // Http context item carrying the resolved service name for log attribution
        private const string SERVICE_NAME_ITEM = "LordaliaServiceName";

        // Http context item carrying a session token already verified by the cryptographic
        // validation path, so the body of the action does not verify the same token again
        private const string VERIFIED_SESSION_ITEM = "LordaliaVerifiedSession";

        // Service name reported in place of a key holding service for callers
        // authenticated by a session token rather than a service key
        private const string SESSION_CALLER = "(session)";

        // Service name reported for venue bound caller tokens
        private const string VENUE_CALLER = "(venue proof)";

        // Service name reported for server bound caller tokens
        private const string SERVER_CALLER = "(server proof)";

        // How long a warning stays quiet once this process has reported it
        private const int LEGACY_KEY_LOG_INTERVAL_MINUTES = 30;

        // Resolves the decrypted venue signing key, or empty when the venue has
        // none provisioned. Takes the request's data factory.
        private static string resolveVenueKey(ActionExecutingContext pContext, int pVenueID)
        {
            if (pVenueID <= 0)
            {
                return string.Empty;
            }

            var lDataFactory = pContext.HttpContext.RequestServices.GetRequiredService<Domain.Interfaces.IDataFactory>();
            return VenueKeyResolver.ResolveWithLoad(lDataFactory, pVenueID) ?? string.Empty;
        }

        private static int resolveHeaderVenueID(ActionExecutingContext context)
        {
            var lVenueIDHeader = context.HttpContext.Request.Headers["x-VenueID"].FirstOrDefault();
            return !int.TryParse(lVenueIDHeader, out var lVenueID) || lVenueID <= 0 ? 0 : lVenueID;
        }

        private static bool isServerProofPresentAndValid(ActionExecutingContext context)
        {
            if (!context.HttpContext.Request.Headers.ContainsKey("x-server-token"))
            {
                return false;
            }

            var lProof = context.HttpContext.Request.Headers["x-server-token"].FirstOrDefault();
            if (string.IsNullOrEmpty(lProof))
            {
                return false;
            }

            int lVenueID = resolveHeaderVenueID(context);
            if (lVenueID <= 0)
            {
                return false;
            }

            var lVenueKey = resolveVenueKey(context, lVenueID);
            if (string.IsNullOrWhiteSpace(lVenueKey))
            {
                return false;
            }

            return ServerProofValidator.IsValidProof(lProof, lVenueID, lVenueKey);
        }

        private static bool isVenueProofPresentAndValid(ActionExecutingContext context)
        {
            if (!context.HttpContext.Request.Headers.ContainsKey("x-venue-token"))
            {
                return false;
            }

            var lProof = context.HttpContext.Request.Headers["x-venue-token"].FirstOrDefault();
            if (string.IsNullOrEmpty(lProof))
            {
                return false;
            }

            int lVenueID = resolveHeaderVenueID(context);
            if (lVenueID <= 0)
            {
                return false;
            }

            var lVenueKey = resolveVenueKey(context, lVenueID);
            if (string.IsNullOrWhiteSpace(lVenueKey))
            {
                return false;
            }

            return VenueProofValidator.IsValidProof(lProof, lVenueID, lVenueKey);
        }

        // Verifies a caller has identified itself as the Server. Raising an
        // X-VenueID this way requires that venue's signing key.
        private static void authorizeServerCaller(ActionExecutingContext context, int pVenueID)
        {
            if (pVenueID <= 0)
            {
                throw new UnauthorizedAccessException();
            }

            var lServerAdminKey = resolveVenueKey(context, pVenueID);
            if (string.IsNullOrWhiteSpace(lServerAdminKey))
            {
                reportUnprovenServerCaller(context, pVenueID);
                return;
            }

            string lVenueProof = context.HttpContext.Request.Headers.ContainsKey("x-venue-token")
                ? context.HttpContext.Request.Headers["x-venue-token"].FirstOrDefault()
                : null;

            if (VenueProofValidator.IsValidProof(lVenueProof, pVenueID, lServerAdminKey))
            {
                return;
            }

            if (isServerProofPresentAndValid(context))
            {
                return;
            }

            throw new UnauthorizedAccessException();
        }

        // Logs a venue bound API call made by a caller that could not be verified,
        // at most once per interval for each venue.
        private static void reportUnprovenServerCaller(ActionExecutingContext context, int pVenueID)
        {
            string lCacheKey = "unprovenServer_" + pVenueID.ToString();
            if (Services.Utility.MemoryCacher.GetValue(lCacheKey) != null)
            {
                return;
            }

            Services.Utility.MemoryCacher.Add(lCacheKey, true, System.DateTimeOffset.UtcNow.AddMinutes(LEGACY_KEY_LOG_INTERVAL_MINUTES));

            Services.Utility.LoggerService.WriteLog(pVenueID, Core.Enums.LordaliaLogType.Debug,
                "A caller is identifying itself as the Server for a venue that has no signing key provisioned, so its identity cannot be verified. Route: " + context.HttpContext.Request.Path.ToString());
        }


        // Request authentication is always enforced on hosted deployments.
        //
        // A self hosted install is enforced once its venue has a signing key.
        // Until then there is no key to verify against, so the request is allowed
        // through - and reported, so the install is never running
        // unauthenticated silently.
        private static bool isRequestAuthenticationEnabled(ActionExecutingContext context)
        {
            if (Infrastructure.Common.Utilities.Methods.IsHosted())
            {
                return true;
            }

            int lVenueID = resolveLocalVenueID(context);
            if (lVenueID > 0 && !string.IsNullOrWhiteSpace(Infrastructure.Common.Utilities.VenueToken.GetSigningKey(lVenueID, VenueKeySource.LocalRegistry)))
            {
                return true;
            }

            reportSelfHostedUnenforced(context, lVenueID);
            return false;
        }

        private static int resolveLocalVenueID(ActionExecutingContext context)
        {
            return context.HttpContext.Request.Headers.ContainsKey("x-VenueID")
                ? Convert.ToInt32(context.HttpContext.Request.Headers.First(header => header.Key.ToLower() == "x-VenueID".ToLower()).Value.FirstOrDefault())
                : -1;
        }

        // Self hosted has no key to verify against, so nothing stops a caller from
        // raising any X-VenueID. Logged so such an install is never running
        // unauthenticated silently.
        private static void reportSelfHostedUnenforced(ActionExecutingContext context, int pVenueID)
        {
            string lCacheKey = "selfHostedUnenforced_" + pVenueID.ToString();
            if (Services.Utility.MemoryCacher.GetValue(lCacheKey) != null)
            {
                return;
            }

            Services.Utility.MemoryCacher.Add(lCacheKey, true, System.DateTimeOffset.UtcNow.AddMinutes(LEGACY_KEY_LOG_INTERVAL_MINUTES));

            Services.Utility.LoggerService.WriteLog(pVenueID, Core.Enums.LordaliaLogType.Debug,
                "Request authentication is DISABLED on this install - it has no venue signing key, so there is nothing to verify callers against. Calls to this API are being accepted unauthenticated. Provision the venue to enable it. Route: " + context.HttpContext.Request.Path.ToString());
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            string lServiceKey = string.Empty;

            if (isRequestAuthenticationEnabled(context))
            {
                lServiceKey = AuthorizedValidation(context);
            }

            Domain.DTOs.Other.LoginSession lResult = new Domain.DTOs.Other.LoginSession();

            int pVenueID = -1;

            if (context.HttpContext.Request.Headers.ContainsKey("x-VenueID") && context.HttpContext.Request.Headers.ContainsKey("x-session-token"))
            {
                KeyValuePair<string, StringValues> lHeader = context.HttpContext.Request.Headers.First(header => header.Key.ToLower() == "x-session-token".ToLower());
                lServiceKey = lHeader.Value.FirstOrDefault();

                pVenueID = Convert.ToInt32(context.HttpContext.Request.Headers.First(header => header.Key.ToLower() == "x-VenueID".ToLower()).Value.FirstOrDefault());
            }

            // A session token already verified by the cryptographic validation path
            // is used directly, without being verified a second time here
            if (context.HttpContext.Items[VERIFIED_SESSION_ITEM] is Domain.DTOs.Other.LoginSession lVerifiedSession)
            {
                lResult = lVerifiedSession;
            }
            else
            {
                if (context.HttpContext.Request.Headers.ContainsKey("x-venue-token") || context.HttpContext.Request.Headers.ContainsKey("x-server-token"))
                {
                    if (context.HttpContext.Request.Headers.ContainsKey("x-VenueID"))
                    {
                        // Inter-process calls are not sessions, so a proven caller
                        // is treated as the venue server rather than by its service key
                        authorizeServerCaller(context, pVenueID);

                        string lCacheKey = lServiceKey;
                        if (Services.Utility.MemoryCacher.GetValue(lCacheKey) is Domain.DTOs.Other.LoginSession lCachedProofSession)
                        {
                            lResult = lCachedProofSession;
                        }
                        else
                        {
                            using Domain.DataFactory lDataFactory = new Domain.DataFactory();
                            IAuth lAuthBuilder = new Services.Builders.AuthBuilder(lDataFactory);

                            lResult = lAuthBuilder.IsServerSessionActiveAttribute(lServiceKey, pVenueID);
                            Services.Utility.MemoryCacher.Add(lCacheKey, lResult);
                        }
                    }
                    else
                    {
                        // Without venue context there is no session to resolve
                        throw new UnauthorizedAccessException();
                    }
                }
                else if (context.HttpContext.Request.Headers.ContainsKey("x-VenueID") && context.HttpContext.Request.Headers.ContainsKey("x-session-token"))
                {
                    if (Services.Utility.MemoryCacher.GetValue(lServiceKey) is Domain.DTOs.Other.LoginSession lCachedSession)
                    {
                        lResult = lCachedSession;
                    }
                    else
                    {
                        using Domain.DataFactory lDataFactory = new Domain.DataFactory();
                        IAuth lAuthBuilder = new Services.Builders.AuthBuilder(lDataFactory);

                        lResult = lAuthBuilder.IsSessionActiveAttribute(lServiceKey, pVenueID);

                        Services.Utility.MemoryCacher.Add(lServiceKey, lResult);
                    }
                }
                else
                {
                    throw new UnauthorizedAccessException();
                }
            }

            Domain.DTOs.Other.LoginSession lLoginSession = lResult;

            ClaimsIdentity lClaimsIdentity = new ClaimsIdentity(new[]
            {
                new Claim("SessionLordaliaUserID", lLoginSession.SessionLordaliaUserID.ToString()),
                new Claim("SessionLordaliaVenueID", lLoginSession.SessionLordaliaVenueID.ToString()),
                new Claim("Role", lLoginSession.Role.ToString()),
                new Claim("SessionToken", lLoginSession.SessionToken.ToString()),
                new Claim("SessionStatus", lLoginSession.SessionStatus.ToString()),
                new Claim("SessionDateTime", lLoginSession.SessionDateTime.ToString()),
                // Free text attributed only to the service holding the matched key
                new Claim("ServiceName", context.HttpContext.Items[SERVICE_NAME_ITEM]?.ToString() ?? string.Empty),
            });
            ClaimsPrincipal lClaimsPrincipal = new ClaimsPrincipal(lClaimsIdentity);
            context.HttpContext.User = lClaimsPrincipal;
            await next();
        }

        // Returns the caller's session token once one of the accepted proofs has
        // matched. Failing every path rejects the request.
        private string AuthorizedValidation(ActionExecutingContext context)
        {
            if (!context.HttpContext.Request.Headers.ContainsKey("x-session-token"))
            {
                throw new UnauthorizedAccessException();
            }

            var lTokenHeader = context.HttpContext.Request.Headers.First(header => header.Key == "x-session-token");
            if (lTokenHeader.Value.Count != 1)
            {
                throw new UnauthorizedAccessException();
            }
            var lServiceKey = lTokenHeader.Value.FirstOrDefault();

            Microsoft.Extensions.Configuration.IConfiguration lConfiguration = context.HttpContext.RequestServices.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();

            var lSessionLogin = SessionTokenFactory.Verify(lConfiguration, lServiceKey);
            if (lSessionLogin != null)
            {
                context.HttpContext.Items[VERIFIED_SESSION_ITEM] = lSessionLogin;
                context.HttpContext.Items[SERVICE_NAME_ITEM] = SESSION_CALLER;
                return lServiceKey;
            }

            if (isVenueProofPresentAndValid(context))
            {
                context.HttpContext.Items[SERVICE_NAME_ITEM] = VENUE_CALLER;
                return lServiceKey;
            }

            if (isServerProofPresentAndValid(context))
            {
                context.HttpContext.Items[SERVICE_NAME_ITEM] = SERVER_CALLER;
                return lServiceKey;
            }

            if (!context.HttpContext.Request.Headers.ContainsKey("x-api-key"))
            {
                throw new UnauthorizedAccessException();
            }

            var lServiceHeader = context.HttpContext.Request.Headers.First(header => header.Key == "x-api-key");
            if (lServiceHeader.Value.Count != 1)
            {
                throw new UnauthorizedAccessException();
            }

            string lServiceName = ServiceKeyResolver.ResolveServiceName(lConfiguration, lServiceHeader.Value.FirstOrDefault());
            if (lServiceName == null)
            {
                throw new UnauthorizedAccessException();
            }

            context.HttpContext.Items[SERVICE_NAME_ITEM] = lServiceName;
            return lServiceKey;
        }
    }
}
