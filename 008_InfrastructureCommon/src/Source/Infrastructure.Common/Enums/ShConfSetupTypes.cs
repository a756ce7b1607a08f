/*
 * Conference setup kinds numbered 1 to 11, declared across two lines.
 */
namespace Infrastructure.Common.Enums
{
    public enum ShConfSetupTypes
    {
        RunOrder = 1, Setup = 2, Technical = 3, Flowers = 4, Staff = 5,
        Linen = 6, Catering = 7, Bar = 8, Special = 9, Other = 10, Dietary = 11
    }
}
