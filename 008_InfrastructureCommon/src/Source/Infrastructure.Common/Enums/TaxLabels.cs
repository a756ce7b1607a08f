namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Tax Rate Regions
    /// </summary>
    public enum TaxLabels
    {
        A = 0,
        B = 1,
        C1 = 2,
        C2 = 3,
        C3 = 4,
        D = 5,
        I = 6,
        T = 7,
        // the labels that the ESD postings write as text (TaxLabel = X.ToString(), so each has a number of its own;
        // no number in the code: the next free ones, in this order): the LPO (tax-exempt buyer) label C, the
        // zero-rated label, the LPO label O, the FBR discount label
        C = 8,
        Zero = 9,
        O = 10,
        Discount = 11,
    }
}
