/*
 * Status values: Active 1, Inactive 0 (the default), and Undefine -1.
 */
namespace Infrastructure.Common.Enums
{
    public enum StatusType
    {
        Active = 1,
        Inactive = 0,
        Undefine = -1
    }
}
