namespace Infrastructure.Common.Enums
{
    public enum TransactionViewConsts
    {
        Summary = 0,
        Detailed = 1,
        Invoice = 2,
    }
}
