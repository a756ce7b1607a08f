/*
 * Holds a venue's deposit settings: percentages, due days, flags for how deposits apply, message
 * texts, accounting codes and security deposit rules.
 */
namespace Infrastructure.Common.Structs
{
    public struct VenueDepositDetails
    {
        /// <summary>
        /// The percentages are float while SecurityDepositAmount is decimal, so combining them
        /// needs an explicit cast in C#.
        /// </summary>
        public float DepositPercentage { get; set; }
        public int DepositDue { get; set; }
        public bool ForceDeposit { get; set; }
        public bool ForceDepositPayment { get; set; }
        public float ConfDepositPercentage { get; set; }
        /// <summary>
        /// DepositDateType, DepositAccType, DepositFormat and WordDepositTemplate are int codes
        /// whose meanings are not defined here.
        /// </summary>
        public int DepositDateType { get; set; }
        public int DepositAccType { get; set; }
        public bool DepositLessComm { get; set; }
        public string DepositMessage { get; set; }
        public string DepositHeader { get; set; }
        public bool DepositBanking { get; set; }
        public bool DepositCancel { get; set; }
        public bool DepositAccomOnly { get; set; }
        public bool ConfDepositAccomConfOnly { get; set; }
        public int ConfDepositDue { get; set; }
        public bool DepositPackage { get; set; }
        public string PastelDepositCode { get; set; }
        public string PastelDepositDescription { get; set; }
        public bool SecurityDeposit { get; set; }
        public decimal SecurityDepositAmount { get; set; }
        public int DepositFormat { get; set; }
        public int WordDepositTemplate { get; set; }
        /// <summary>
        /// The security deposit collect and return methods and timings are free strings; only
        /// SecurityDepositCollectNumDays is numeric.
        /// </summary>
        public string SecurityDepositCollectMethod { get; set; }
        public string SecurityDepositCollectWhen { get; set; }
        public int SecurityDepositCollectNumDays { get; set; }
        public string SecurityDepositReturnMethod { get; set; }
        public string SecurityDepositReturnWhen { get; set; }
    }
}
