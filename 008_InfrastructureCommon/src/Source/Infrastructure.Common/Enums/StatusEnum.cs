/*
 * Two-state status where Close, 0, is the default value.
 */
namespace Infrastructure.Common.Enums
{
    public enum StatusEnum
    {
        Close = 0,
        Open = 1
    }
}
