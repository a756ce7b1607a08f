using Microsoft.AspNetCore.Mvc;
using ReservationTransFormData = Infrastructure.Common.Structs.ReservationTransFormData;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// What the reservation transactions form loaders work on: the form data they fill, the reservation and the user.
        /// (The loaders themselves stand in the other part of this class.)
        /// </summary>
        private sealed partial class ReservationTransFormLoader
        {
            public ReservationTransFormData resFormData;
            public int pReservationID;
            public int pActiveUserID;
        }
    }
}
