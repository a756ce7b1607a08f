namespace Shsrv2
{
    /// <summary>
    /// The Server's environments as the Shsrv2 code names them (values of LordaliaConfig.ServerEnvironment)
    /// </summary>
    public static class Sdl
    {
        public enum Environment
        {
            // cloud (fully) hosted: the services run in the cloud
            Resc = Infrastructure.Common.Enums.ServerEnvironment.FullHosted,
            // self hosted: this Server runs Lordalia WEB, Lordalia API and WEBAPI
            Severs = Infrastructure.Common.Enums.ServerEnvironment.SelfHosted,
            // the standalone POS: this Server runs the POS API
            WASPScheduler = Infrastructure.Common.Enums.ServerEnvironment.StandalonePOS,
        }
    }
}
