/*
 * Signs a user in against a venue's own user list. The venue's API address comes from
 * DatabaseConfigManagerBuilder, a client for it comes from the injected factory, and the venue's
 * LoadAllUsers answer is searched in memory for a match. Both sign-in methods end in sessionRows,
 * which builds a fresh one-row table with a new GUID token, the current date, the role and the
 * user and venue IDs. A failed match gives an empty list rather than null. Dispose only sets a
 * flag and releases nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.Interfaces;
using RestSharp;

namespace Lordalia.Api.Services.DAO
{
    /// <summary>
    ///     Signs a user in to a venue: the venue's users come from its server (LoadAllUsers), reached at the
    ///     address the cloud directory gives for the venue. The result is one session row (the columns the
    ///     LoginSession data profile reads), or none when the credentials match no active user.
    /// </summary>
    public class AuthDao : IDisposable
    {
        private const string SUPPORT_USER = "LordaliaSupport";

        private bool _disposed;

        private readonly IDataFactory _context;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IMapper _mapper;
        /// <summary>
        /// Builds the client for one venue from the HTTP client factory, the venue's API path and
        /// its venue ID, so getVenueClient never constructs a client itself.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;

        public AuthDao(IDataFactory context, IHttpClientFactory httpClientFactory, IMapper mapper,
                       Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory)
        {
            _context = context;
            _httpClientFactory = httpClientFactory;
            _mapper = mapper;
            _restClientFactory = restClientFactory;
        }

        /// <summary>
        ///     Sign in by user name and password.
        /// </summary>
        public async Task<List<DataRow>> Get(int companyCode, UserDetails pUser)
        {
            // A company code of zero or less, or an empty user name or password, returns an empty
            // list before any call goes out to the venue.
            if (companyCode <= 0 || string.IsNullOrEmpty(pUser.userName) || string.IsNullOrEmpty(pUser.password))
                return new List<DataRow>();

            var lRest = getVenueClient(companyCode);
            // A null answer from the venue is treated as an empty user list, so the search below
            // then finds nothing and the result is empty.
            List<SdlUserModel> lUsers = await lRest.WebApiCall<List<SdlUserModel>>("LoadAllUsers", Method.Get) ?? new List<SdlUserModel>();

            // The login name matches regardless of case, but the password must match exactly.
            // Inactive users and users with a UserID of 0 or less are skipped, and the first match
            // in the list wins.
            SdlUserModel lUser = lUsers.FirstOrDefault(u => u.IsActive && u.UserID > 0
                && string.Equals(u.LoginName, pUser.userName, StringComparison.OrdinalIgnoreCase)
                && u.LoginPassword == pUser.password);

            return lUser == null ? new List<DataRow>() : sessionRows(lUser.UserID, companyCode, "User");
        }

        /// <summary>
        ///     Sign in by password only (the POS): the active user with that password, or the support user when the
        ///     password is the venue's current support password.
        /// </summary>
        public async Task<List<DataRow>> GetByPassword(int pVenueID, string pPassword)
        {
            if (pVenueID <= 0 || string.IsNullOrEmpty(pPassword))
                return new List<DataRow>();

            var lRest = getVenueClient(pVenueID);
            List<SdlUserModel> lUsers = await lRest.WebApiCall<List<SdlUserModel>>("LoadAllUsers", Method.Get) ?? new List<SdlUserModel>();

            // The first active user whose password matches wins, so if two users share a password,
            // both sign in as whichever comes first in the list.
            SdlUserModel lUser = lUsers.FirstOrDefault(u => u.IsActive && u.UserID > 0 && u.LoginPassword == pPassword);
            if (lUser != null)
                return sessionRows(lUser.UserID, pVenueID, "User");

            // Reached only when no user password matched, and it makes a second call to the venue,
            // this time for its support password.
            string lSuperPassword = await lRest.WebApiCall<string>("GetSuperPassword", Method.Get);
            if (!string.IsNullOrEmpty(lSuperPassword) && pPassword == lSuperPassword)
            {
                // The support account is found by exact LoginName. Unlike the user search, this
                // lookup does not check IsActive, only that UserID is positive, and the session
                // gets the SupportSuperUser role.
                lUser = lUsers.FirstOrDefault(u => u.LoginName == SUPPORT_USER);
                if (lUser != null && lUser.UserID > 0)
                    return sessionRows(lUser.UserID, pVenueID, "SupportSuperUser");
            }

            return new List<DataRow>();
        }

        private ICommunicationWrapper getVenueClient(int pVenueID)
        {
            // Takes the first address the builder returns for the venue and uses its ApiPath as
            // the client's base address.
            var lConfig = new DatabaseConfigManagerBuilder(_context).GetUrls(pVenueID)[0];
            return _restClientFactory(_httpClientFactory, lConfig.ApiPath, pVenueID);
        }

        private static List<DataRow> sessionRows(int pUserID, int pVenueID, string pRole)
        {
            var lTable = new DataTable("LoginSession");
            lTable.Columns.Add("Token", typeof(string));
            lTable.Columns.Add("sessionCurrDate", typeof(DateTime));
            lTable.Columns.Add("Role", typeof(string));
            lTable.Columns.Add("SessionLordaliaUserID", typeof(int));
            lTable.Columns.Add("SessionLordaliaVenueID", typeof(int));
            // A new GUID is made on each call, so every successful sign-in gets a distinct token.
            // The values follow the order of the columns added above.
            lTable.Rows.Add(Guid.NewGuid().ToString(), Methods.GetCurrentDate(), pRole, pUserID, pVenueID);
            return lTable.Rows.Cast<DataRow>().ToList();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
