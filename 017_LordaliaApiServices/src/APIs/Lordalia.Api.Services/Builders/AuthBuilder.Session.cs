using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.Builders
{
    public partial class AuthBuilder
    {
        /// <summary>
        ///     For the session checks only (IsSessionActiveAttribute, IsServerSessionActiveAttribute), which map nothing.
        /// </summary>
        public AuthBuilder(IDataFactory context)
        {
            dataFactory = context;
        }
    }
}
