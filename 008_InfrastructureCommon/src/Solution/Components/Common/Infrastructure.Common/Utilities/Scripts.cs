/*
 * Gives the partial Scripts class an empty public parameterless constructor.
 */
#region using
using Microsoft.Win32;
#endregion

namespace Infrastructure.Common.Utilities
{
    public partial class Scripts 
    {
        #region constructor
        public Scripts()
        {
        }
        #endregion constructor
    }
}
