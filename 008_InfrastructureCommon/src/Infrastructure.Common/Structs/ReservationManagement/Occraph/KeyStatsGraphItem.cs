/*
 * One named point in a key stats graph, with a decimal amount.
 */
namespace Infrastructure.Common.Structs
{
    public struct KeyStatsGraphItem
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
