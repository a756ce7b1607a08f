/*
 * Holds one online portal rate: its rate name, agent and venue IDs (each defaulting to -1), name,
 * deposit and commission percentages, starting price and a Saved flag.
 */
namespace Infrastructure.Common.Models
{
    public class OnlinePortalRate
    {
        public int RateNameID { get; set; } = -1;
        public int AgentID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public float DepositPerc { get; set; }
        public float CommissionPerc { get; set; }
        public decimal PriceFrom { get; set; }
        public bool Saved { get; set; }
    }
}
