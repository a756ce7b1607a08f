/*
 * Pairs an agent's auto-cancel on/off switch with the auto-cancel settings model that goes with
 * it.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;

namespace Infrastructure.Common.Structs
{
    public struct AgentAutoCancelReservationsStruct
    {
        public bool IsAutoCancelActive { get; set; }
        public AutoCancelReservationsModel AutoCancelSettings { get; set; }
    }
}
