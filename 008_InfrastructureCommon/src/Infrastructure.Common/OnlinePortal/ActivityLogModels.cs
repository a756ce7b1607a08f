/*
 * Holds one logged action: the agent and agent user who acted, when it happened, the local and web
 * references involved, and its category. The category is kept both as the ActivityCategory value
 * and as a separate name string, and nothing here keeps the two in step.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    using System;
    using Infrastructure.Common.Enums;

    public class ActivityLogModel
    {
        public int Tag { get; set; }

        public int AgentID { get; set; }

        public int AgentUserID { get; set; }

        public string UserName { get; set; }

        public DateTime ActionDate { get; set; }

        public string ReferenceLocal { get; set; }

        public string ReferenceWeb { get; set; }

        public ActivityCategory CategoryEnum { get; set; }

        public string CategoryName { get; set; }

        public string Description { get; set; }
    }
}
