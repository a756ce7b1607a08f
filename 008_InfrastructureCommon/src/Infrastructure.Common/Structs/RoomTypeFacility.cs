/*
 * RoomTypeFacility links a facility's ID and description to two external facility IDs.
 * DBScriptInfo records one database script: its ID, name and text, whether it was executed or
 * written, and whether it is for replication only. It also keeps the execution date and any error
 * message.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using System;
    #endregion using

    public struct RoomTypeFacility
    {
        public int RoomTypeFacilityID { get; set; }
        public string Description { get; set; }
        public int BookingComFacilityID { get; set; }
        public int TripAdvisorFacilityID { get; set; }
    }

    //--------------------------------------------------------------
    public struct DBScriptInfo
    {
        #region properties

        public int mScriptID { get; set; }
        public bool mExecuted { get; set; }
        public bool mWritten { get; set; }
        public bool mReplicationOnly { get; set; }
        public string mName { get; set; }
        public string mScript { get; set; }
        public string mErrorMessage { get; set; }
        public DateTime mDateExecuted { get; set; }

        #endregion properties
    }
}
