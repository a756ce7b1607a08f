/*
 * Invoice kinds numbered 1 to 3. The zero default names no member.
 */
namespace Infrastructure.Common.Enums
{
    public enum invType
    {
        proforma = 1,
        invoice = 2,
        depositproforma = 3
    }
}
