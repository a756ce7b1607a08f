/*
 * An authorization code with a venue ID, a debug flag, a token model and a Response flag;
 * AuthToken stays null until assigned.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct VCSEpayAPIAuth
    {
        public string Code { get; set; }
        public int VenueID { get; set; }
        public bool IsDebug { get; set; }
        public OnlineAuthTokenModel AuthToken { get; set; }
        public bool Response { get; set; }
    }
}
