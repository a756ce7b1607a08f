namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A guest added to a reservation at (e-guest) check-in
    /// </summary>
    public class EGuestAdditionalGuest
    {
        public int ContactID { get; set; } = -1;
        public int TitleID { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string IDNo { get; set; }
    }
}
