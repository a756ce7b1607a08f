/*
 * When the app is hosted, an action filter reads the x-VenueID request header; a positive integer
 * clears every SdlCache entry and sets the static DatabaseHandler.VenueID before the action runs.
 */
using Infrastructure.Common.Utilities;
using Infrastructure.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Threading.Tasks;
using System;
using DatabaseHandlers;
using BelraBex;

namespace WEBAPI.Attributes
{
    /// <summary>
    /// Can be placed on a controller class or on a single action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ReloadCacheAttribute : System.Attribute, IAsyncActionFilter
    {
        /// <summary>
        /// The action always runs via next, whether or not the header was applied.
        /// </summary>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            #region Live Version - Reset Cache
            
            //Check if this is the live version I need to check the header
            if (Methods.IsHosted())
            {
                // A missing, non-numeric, zero or negative header skips both steps; for example
                // "12" applies venue 12, "0" changes nothing.
                if(context.HttpContext.Request.Headers.TryGetValue("x-VenueID", out var _vVenueID) && int.TryParse(_vVenueID, out int _vVenueIDInt) && _vVenueIDInt > 0)
                {
                    //Reload the cache
                    SdlCache.ResetAll();
                    DatabaseHandler.VenueID = _vVenueIDInt;
                }
            }

            #endregion Live Version - Reset Cache

            //Execute the next action
            await next();
        }
    }
}
