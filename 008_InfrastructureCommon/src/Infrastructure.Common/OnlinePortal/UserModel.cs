/*
 * Adds a Password string to whatever UserModel inherits from UserBaseModel.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    public class UserModel : UserBaseModel
    {
        public string Password { get; set; }
    }
}
