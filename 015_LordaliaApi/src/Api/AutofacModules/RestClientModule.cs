/*
 * Registers a delegate that builds a CommunicationWrapper for a given HTTP client factory, base
 * URL and venue ID. Venue IDs above zero add an x-VenueID header and, when the token factory
 * yields one, an Authorization header built from that venue's key.
 */
using Autofac;
using Lordalia.Api.Services.Communication;
using System;
using Lordalia.Api.Services.Security;

namespace Lordalia.Api.AutofacModules
{
    public class RestClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper>((httpClientFactory, apiUrl, venueID) =>
            {
                // An empty or null URL fails when the delegate is invoked, not when the container
                // is built.
                if (string.IsNullOrEmpty(apiUrl))
                {
                    throw new ArgumentNullException("apiUrl");
                }

                System.Collections.Generic.Dictionary<string, string> lHeaders = null;
                // Zero or negative venue IDs pass null headers, so the calls carry neither venue
                // nor token; venue 42 sends x-VenueID "42".
                if (venueID > 0)
                {
                    lHeaders = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "x-VenueID", venueID.ToString() },
                    };

                    // Inter-process auth: server callers bearing a venue bound token.
                    string lAuthorization = VenueTokenFactory.BuildAuthorizationHeader(venueID, VenueKeyResolver.Resolve(venueID));
                    // An empty token is omitted, leaving only the venue header.
                    if (!string.IsNullOrEmpty(lAuthorization))
                    {
                        lHeaders.Add("Authorization", lAuthorization);
                    }
                }

                return new CommunicationWrapper(httpClientFactory, apiUrl, venueID, lHeaders);
            }));
        }
    }
}
