/*
 * Holds one point-of-sale login session: the user and venue IDs, role, token name and value,
 * status, start time and the identity object. It only carries data and does no validation of its
 * own.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using System;
using System.Security.Principal;

namespace BelraBex.Point_Of_Sale.Models
{
    public class POSLoginSessionModel
    {
        #region Public Properties
        public int SessionLordaliaUserID { get; set; }

        public int SessionLordaliaVenueID { get; set; }

        public string Role { get; set; }

        public string SessionTokenName { get; set; }

        public string SessionToken { get; set; }

        public string SessionStatus { get; set; }

        public DateTime SessionDateTime { get; set; }

        public IIdentity Identity { get; set; }

        #endregion Public Properties

        #region Constructor
        public POSLoginSessionModel()
        {
           
        }
        #endregion Constructor

    }
}
