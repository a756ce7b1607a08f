/*
 * Value option kinds numbered 0 to 6. NoValues is the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum ValueOption
    {
        NoValues = 0,
        UserValue = 1,
        DateValue = 2,
        BooleanValues = 3,
        LookupValues = 4,
        SearchValues = 5,
        ProfileValues = 6,
    }
}
