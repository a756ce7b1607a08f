namespace TorteBex.Companies
{
    // which date of a company deposit the report selects on (CompanyDepositsReport.getDateColumn):
    // deposits applied (DateEffective) or deposits received (DateCreated)
    public enum CompanyDepositDateFilter
    {
        Effective,
        Created
    }
}

namespace TorteBex.Patron_and_Employee_Accounts
{
    // which date of an account deposit the report selects on (AccountDepositsReport.getDateColumn):
    // deposits applied (DateEffective) or deposits received (DateCreated)
    public enum AccountDepositDateFilter
    {
        Effective,
        Created
    }
}
