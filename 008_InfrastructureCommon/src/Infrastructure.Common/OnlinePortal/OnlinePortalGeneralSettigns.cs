namespace Infrastructure.Common.OnlinePortal
{
    public class OnlinePortalGeneralSettigns
    {
        public int OnlinePortalRateID { get; set; } = -1;

        public bool AgentMayConfirmFolio { get; set; }
    }
}
