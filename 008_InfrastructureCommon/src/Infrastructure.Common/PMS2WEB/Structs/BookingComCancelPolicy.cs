/*
 * Three strings: the charge before a deadline, the deadline itself, and the charge after it.
 */
namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct BookingComCancelPolicy
    {
        public string ChargeBeforeDeadline { get; set; }
        public string Deadline { get; set; }
        public string ChargeAfterDeadline { get; set; }
    }
}
