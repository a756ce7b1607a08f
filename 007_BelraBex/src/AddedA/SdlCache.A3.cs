using System.Linq;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdlCache
    {
        private static SdlUserModel mActiveUser;

        /// <summary>
        /// The user this process works as: the one a program sets at log-on, else (the venue server, the services) the
        /// venue's interface user (ActiveVenue.InterfaceUserID).
        /// </summary>
        public static SdlUserModel ActiveUser
        {
            get
            {
                if (mActiveUser != null)
                {
                    return mActiveUser;
                }
                int interfaceUserID = ActiveVenue.InterfaceUserID;
                SdlUserModel user = Users?.FirstOrDefault(U => U.UserID == interfaceUserID);
                return user ?? new SdlUserModel { UserID = interfaceUserID };
            }
            set { mActiveUser = value; }
        }
    }
}
