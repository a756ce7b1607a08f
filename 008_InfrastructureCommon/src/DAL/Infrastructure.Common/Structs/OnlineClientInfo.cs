/*
 * Carries a contact's ID together with its title, name and e-mail.
 */
namespace Infrastructure.Common.Structs
{
    public struct OnlineClientInfo
    {
        public int ContactID { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
