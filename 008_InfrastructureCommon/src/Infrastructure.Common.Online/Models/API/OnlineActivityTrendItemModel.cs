/*
 * Pairs a count with a day label, the label defaulting to empty.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineActivityTrendItemModel
    {
        public int Count { get; set; }
        public string Day { get; set; } = string.Empty;
    }
}
