namespace Infrastructure.Common.Models
{
    public partial class SdhReservationModel
    {
        /// <summary>The reservation's ID (ReservationID).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ID => ReservationID;
    }
}
