/*
 * Three XML return choices, with Value (0) as the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum XMLReturnType
    {
        Value = 0,
        InnerXML = 1,
        InnerText = 2
    }
}
