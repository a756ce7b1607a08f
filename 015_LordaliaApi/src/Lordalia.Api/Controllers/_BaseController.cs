using Microsoft.AspNetCore.Mvc;
using Lordalia.Domain.DTOs.Other;

namespace Lordalia.Api.Controllers
{
    /// <summary>
    /// The base of every Lordalia API controller: the caller's session (from the claims that
    /// <see cref="Lordalia.Api.Attributes.LordaliaAuthorizeAttribute" /> sets) and the venue named in the request.
    /// </summary>
    public abstract class _BaseController : ControllerBase
    {
        /// <summary>
        /// The session of the signed in caller.
        /// </summary>
        protected LoginSession Session => new LoginSession(User);

        /// <summary>
        /// The venue of the x-VenueID header, or -1 when there is none.
        /// </summary>
        protected int GetHeaderVenueID()
        {
            string lHeader = Request?.Headers["x-VenueID"].FirstOrDefault();
            return int.TryParse(lHeader, out int lVenueID) && lVenueID > 0 ? lVenueID : -1;
        }
    }
}
