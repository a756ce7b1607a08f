/*
 * Wraps one revenue centre's cash-up content with the centre's ID and name and an expanded-state
 * flag for display.
 */
namespace Infrastructure.Common.Structs
{
    public partial struct CashupContentRevenueModel
    {
        public int RevenueCentreID { get; set; }
        public string RevenueCentreName { get; set; }
        public bool RevExpanded { get; set; }
        public CashUpContentModel RevenueCentresTrans { get; set; }
    }
}
