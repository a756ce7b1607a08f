namespace Infrastructure.Common.Enums
{
    public enum ServerEnvironment
    {
        FullHosted = 1,
        SelfHosted = 2,
        StandalonePOS = 3,
        // the names the Server gives them
        LordaliaOnsite = SelfHosted,
        HybridPOS = StandalonePOS,
        Production = FullHosted
    }
}
