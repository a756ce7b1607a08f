/*
 * Security categories numbered 1 to 3. The zero default names no member.
 */
namespace Infrastructure.Common.Enums
{
    public enum SecurityCategoryTypes
    {
        Functions = 1,
        Tables = 2,
        Reports = 3,
    }
}
