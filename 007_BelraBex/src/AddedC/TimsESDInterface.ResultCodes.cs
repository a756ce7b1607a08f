namespace BelraBex
{
    public partial class TimsESDInterface
    {
        /// <summary>
        /// The resultCd values the KRA eTIMS (OSCU/VSCU) API answers with that the interface acts on.
        /// </summary>
        public enum EsdResultCode
        {
            /// <summary>"000": the request succeeded.</summary>
            SUCCESS = 0,
            /// <summary>"902": the device was initialised before (its details are returned again).</summary>
            INITIALIZEDAFTER = 902
        }
    }
}
