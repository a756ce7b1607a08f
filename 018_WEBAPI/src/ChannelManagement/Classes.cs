namespace ChannelManagement.Classes
{
    /// <summary>A channel discount (Booking.com deals) of a channel property.</summary>
    public class ChannelDiscount
    {
        public decimal Amount { get; set; }
        public string Category { get; set; }
        public int ChannelPropertyID { get; set; }
        public int DiscountID { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public bool Seasonal { get; set; }
        public DateTime StartDate { get; set; }
        public int Threshold { get; set; }
        public string Type { get; set; }
        public int VenueID { get; set; }
    }

    /// <summary>The texts a channel shows for a room type, per language.</summary>
    public class RoomTypeDescription
    {
        public string Name { get; set; }
        public string Locale { get; set; }
        public string Summary { get; set; }
        public string Access { get; set; }
        public string Interaction { get; set; }
        public string NeighborOverview { get; set; }
        public string Notes { get; set; }
        public string Space { get; set; }
        public string Transit { get; set; }
        public string HouseRules { get; set; }
    }

    /// <summary>What a guest must expect of a room type (Airbnb expectations).</summary>
    public class RoomTypeExpectation
    {
        public string Details { get; set; }
        public string Type { get; set; }
    }

    /// <summary>A reason Airbnb accepts for a host's cancellation.</summary>
    public class AirbnbCancelReason
    {
        public string Reason { get; set; }
        public List<string> SubReasons { get; set; }
    }

    /// <summary>The channel manager's answer to an agent mapping upload.</summary>
    public class AgentMappingUploadResponseModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int MappedAgentID { get; set; }
    }
}
