using System.Linq;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        /// <summary>
        /// The POS terminal number the request names (pTerminalNo, as this controller's POS actions take it); none: every terminal.
        /// </summary>
        private string GetPOSTerminalID()
        {
            return Request?.Query["pTerminalNo"].FirstOrDefault() ?? string.Empty;
        }
    }
}
