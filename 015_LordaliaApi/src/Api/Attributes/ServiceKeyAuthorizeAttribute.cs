/*
 * Checks an x-api-key header before a controller action runs and lets the action run only for a
 * named service. Missing or empty keys, keys the resolver can't map, and the shared key all throw
 * UnauthorizedAccessException. The resolved name is kept in HttpContext.Items for the rest of the
 * request.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lordalia.Api.Security;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lordalia.Api.Attributes
{
    // Authorizes a caller as a named service holding its own key, rather than
    // by proving venue authority.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ServiceKeyAuthorizeAttribute : Attribute, IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            string lServiceName = resolveServiceName(context);
            // Null covers an absent header, an empty value, and a key that ServiceKeyResolver does
            // not map to a name.
            if (lServiceName == null)
            {
                throw new UnauthorizedAccessException();
            }

            // The shared key is never sufficient on its own
            if (lServiceName == "(shared key)")
            {
                throw new UnauthorizedAccessException();
            }

            // Later code in the same request can read the caller's service name under this key.
            context.HttpContext.Items["LordaliaServiceName"] = lServiceName;

            await next();
        }

        private static string resolveServiceName(ActionExecutingContext context)
        {
            if (!context.HttpContext.Request.Headers.ContainsKey("x-api-key"))
            {
                return null;
            }

            // When the header is sent more than once, only the first value is checked.
            string lServiceKey = context.HttpContext.Request.Headers["x-api-key"].FirstOrDefault();
            if (string.IsNullOrEmpty(lServiceKey))
            {
                return null;
            }

            IConfiguration lConfiguration = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
            return ServiceKeyResolver.ResolveServiceName(lConfiguration, lServiceKey);
        }
    }
}
