/*
 * Product type grades valued from Doubles (0) to SpecialSuites (5).
 */
namespace Infrastructure.Common.Enums
{
    public enum ShProductTypeGrading
    {
        Doubles = 0,
        Twins = 1,
        Units = 2,
        Singles = 3,
        Suites = 4,
        SpecialSuites = 5
    }
}
