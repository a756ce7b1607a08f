using System.Threading.Tasks;

namespace BelraBex
{
    public static class SdhRate
    {
        /// <summary>The package a rate stands for: the rate name itself when it is a package (SdlRateNames.IsPackage), else -1.</summary>
        public static async Task<int> GetPackageID(int pRateNameID)
        {
            return await SdhRateName.IsPackageFromDB(pRateNameID) ? pRateNameID : -1;
        }
    }
}
