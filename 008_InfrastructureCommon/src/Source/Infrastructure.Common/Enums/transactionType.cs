namespace Infrastructure.Common.Enums
{
    public enum transactionType
    {
        Reservations = 0,
        Accounts = 1,
        CasualSales = 3,
        // the Pastel export's names: reservations, accounts and the cash (casual) sales
        Res = Reservations,
        Account = Accounts,
        Cash = CasualSales,
    }
}
