namespace Infrastructure.Common.Helpers
{
    /// <summary>
    /// Shared helpers of Infrastructure.Common; also the anchor type through which callers reach this assembly's
    /// embedded resources (Assembly.GetAssembly(typeof(HelperStatics))).
    /// </summary>
    public static partial class HelperStatics
    {
    }
}
