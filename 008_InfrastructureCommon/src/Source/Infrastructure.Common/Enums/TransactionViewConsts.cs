namespace Infrastructure.Common.Enums
{
    public enum TransactionViewConsts
    {
        Summary = 0,
        Detailed = 1,
        Invoice = 2,
        // the layout of an ESD (fiscal) tax invoice
        ESD_TAXINVOICE = Invoice,
    }
}
