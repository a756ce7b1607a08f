/*
 * Deletion targets declared on one line: Reservation 0, Quote 1, QuoteConf 2.
 */
namespace Infrastructure.Common.Enums
{
    public enum deleteType
    {
        Reservation = 0, Quote = 1, QuoteConf = 2
    }
}
