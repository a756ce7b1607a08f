/*
 * Result of a contact search, holding found contacts and any error details.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.OnlinePortal
{
    public class ContactSearchResponse
    {
        /// <summary>
        /// A new response counts as successful with empty error text and an empty list, so callers
        /// set failure explicitly.
        /// </summary>
        public bool IsSuccess { get; set; } = true;
        public string ErrorMessage { get; set; } = string.Empty;
        public string ErrorHeader { get; set; } = string.Empty;
        public int FieldCount { get; set; }
        public List<OnlineContactModel> Contacts { get; set; } = new List<OnlineContactModel>();
    }
}
