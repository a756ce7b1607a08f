/*
 * A portal contact's title, names, email and cell number, as plain settable properties with no
 * defaults or checks.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    public class ContactModel
    {
        public int RowContactID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Cell { get; set; }
    }
}
