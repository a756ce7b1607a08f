/*
 * A portal user's ID, company code, user name, names, email and active flag, as plain settable
 * properties without validation.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    public class UserBaseModel
    {
        public int UserID { get; set; }
        public int CompanyCode { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsActive { get; set; }
    }
}
