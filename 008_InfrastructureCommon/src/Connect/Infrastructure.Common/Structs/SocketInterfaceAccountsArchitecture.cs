/*
 * Account fields declared with no access modifier, so they are private and only code inside the
 * struct can read or set them.
 */
namespace Infrastructure.Common.Structs
{
    public struct SocketInterfaceAccounts
    {
        int AccountID { get; set; }
        string AccountName { get; set; }
        string AccountNumber { get; set; }
        bool HasCreditLimit { get; set; }
        decimal CreditLimit { get; set; }
        decimal DebtorBalance { get; set; }

    }
}
