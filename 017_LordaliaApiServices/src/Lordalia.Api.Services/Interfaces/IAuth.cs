/*
 * Contract for opening login sessions, either from login details or from a venue ID and password,
 * and for checking a token's session for a venue.
 */
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.DTOs.Auth;

namespace Lordalia.Api.Services.Interfaces
{
    public interface IAuth
    {
        Task<LoginSession> Login(Login login);
        Task<LoginSession> LoginByPassword(int pVenueID, string pPassword);
        LoginSession IsSessionActiveAttribute(string token, int venueID);
        LoginSession IsServerSessionActiveAttribute(string pToken, int pVenueID);
    }
}
