/*
 * Builds login sessions. Login and LoginByPassword pass credentials to AuthDao, await its lookup
 * and map the rows to LoginSession. The two IsSessionActive methods build a session from a token
 * without any lookup. AuthDao receives the data factory, the HTTP client factory, the mapper and a
 * delegate that makes an ICommunicationWrapper from an HTTP client factory, a string and an int.
 */
using System.Net.Http;

using AutoMapper;

using Infrastructure.Common.Structs;

using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.DAO;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.DTOs.Auth;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.Builders
{
    public partial class AuthBuilder : IAuth
    {
        private readonly IMapper mapper;
        private readonly IDataFactory dataFactory;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory;

        public AuthBuilder(IDataFactory context, IHttpClientFactory httpClientFactory, IMapper mapper,
                           Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory)
        {
            dataFactory = context;
            this.mapper = mapper;
            this.restClientFactory = restClientFactory;
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// This constructor leaves httpClientFactory and restClientFactory unset, so Login and
        /// LoginByPassword hand null for both to AuthDao.
        /// </summary>
        public AuthBuilder(IDataFactory context, IMapper mapper)
        {
            dataFactory = context;
            this.mapper = mapper;
        }

        public async Task<LoginSession> Login(Login login)
        {
            var ret = new LoginSession();
            using AuthDao authDao = new(dataFactory, httpClientFactory, mapper, restClientFactory);
            // Only the first mapped session is kept; if no row matches, the result is null.
            ret = mapper.Map<List<LoginSession>>(await authDao.Get(login.CompanyCode, new UserDetails
            {
                userName = login.UserName,
                password = login.Password
            })).FirstOrDefault();
            return ret;
        }

        public async Task<LoginSession> LoginByPassword(int pVenueID, string pPassword)
        {
            var ret = new LoginSession();
            using AuthDao authDao = new(dataFactory, httpClientFactory, mapper, restClientFactory);
            ret = mapper.Map<List<LoginSession>>(await authDao.GetByPassword(pVenueID, pPassword)).FirstOrDefault();
            return ret;
        }

        public LoginSession IsSessionActiveAttribute(string token, int venueID)
        {
            // No token check is made. The session expires one local day from now, carries user ID
            // -1 and the role "User", and a null token throws at ToString.
            return new LoginSession
            {
                SessionToken = token.ToString(),
                SessionDateTime = DateTime.Now.AddDays(1),
                SessionStatus = "",
                SessionLordaliaUserID = -1,
                SessionLordaliaVenueID = venueID,
                Role = "User"
            };
        }

        public LoginSession IsServerSessionActiveAttribute(string pToken, int pVenueID)
        {
            // Same shape as the user variant, but the session stays valid for 90 days.
            return new LoginSession
            {
                SessionToken = pToken.ToString(),
                SessionDateTime = DateTime.Now.AddDays(90),
                SessionStatus = "",
                SessionLordaliaUserID = -1,
                SessionLordaliaVenueID = pVenueID,
                Role = "User"
            };
        }
    }
}
