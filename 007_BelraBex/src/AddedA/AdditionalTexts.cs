namespace BelraBex
{
    /// <summary>
    /// The ten free-text answers a guest gives at (pre-)check-in, kept on the guest's reservation link (SxReservationContacts.Additional1..10).
    /// </summary>
    public class AdditionalTexts
    {
        public string Additional1 { get; set; } = "";
        public string Additional2 { get; set; } = "";
        public string Additional3 { get; set; } = "";
        public string Additional4 { get; set; } = "";
        public string Additional5 { get; set; } = "";
        public string Additional6 { get; set; } = "";
        public string Additional7 { get; set; } = "";
        public string Additional8 { get; set; } = "";
        public string Additional9 { get; set; } = "";
        public string Additional10 { get; set; } = "";
    }
}
