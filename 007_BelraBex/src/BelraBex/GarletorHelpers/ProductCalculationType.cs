/*
 * Works out a product's prices and gross profit from either a tax-exclusive or a tax-inclusive
 * price. Each method takes the supplied price, derives the other one from the tax percentage when
 * the product is taxable, then computes gross profit as exclusive price minus cost, and as a
 * percentage of the exclusive price. Any exception inside a calculation zeroes all four result
 * fields instead of propagating.
 */
namespace BelraBex
{
    using Infrastructure.Common.Structs;

    public class ProductCalculationType
    {
        public static CalculationType CalculateAmountsFromPriceExcl(decimal pPriceExcl, 
                                                                    decimal pCostPrice, 
                                                                    decimal pTaxPercentage,
                                                                    bool pIsTaxable)
        {
            CalculationType lResult = new CalculationType();
              
            try
            {
                lResult.mPriceExcl = pPriceExcl;

                // Example: 100 exclusive at 15% tax gives 100 × 1.15 = 115 inclusive.
                if (pIsTaxable) { lResult.mPriceIncl = lResult.mPriceExcl * (1 + (pTaxPercentage / 100)); }
                else { lResult.mPriceIncl = lResult.mPriceExcl; }
                lResult.mGpAmount = lResult.mPriceExcl - pCostPrice;
                // A zero exclusive price divides by 1 instead; with cost 5 the percentage becomes
                // -5 × 100 = -500.
                lResult.mGpPercentage = lResult.mGpAmount / (lResult.mPriceExcl == 0 ? 1 : lResult.mPriceExcl) * 100;
            }
            catch 
            {
                // Reached for example on decimal overflow; all four fields reset together.
                lResult.mGpAmount = 0;
                lResult.mGpPercentage = 0;
                lResult.mPriceExcl = 0;
                lResult.mPriceIncl = 0;
            }
            return lResult; 
        }

        public static CalculationType CalculateAmountsFromPriceIncl(decimal pPriceIncl,
                                                                    decimal pCostPrice,
                                                                    decimal pTaxPercentage,
                                                                    bool pIsTaxable)
        {
            CalculationType lResult = new CalculationType();

            try
            {
                lResult.mPriceIncl = pPriceIncl;
                // Zero or negative cost is replaced by 0.0001, so gross profit comes out just
                // below the exclusive price.
                if (pCostPrice <= 0) { pCostPrice = 0.0001M; }
                // Example: 115 inclusive at 15% gives 115 / 1.15 = 100 exclusive.
                if (pIsTaxable) { lResult.mPriceExcl = pPriceIncl / (1 + (pTaxPercentage / 100)); }
                else { lResult.mPriceExcl = lResult.mPriceIncl; }
                lResult.mGpAmount = lResult.mPriceExcl - pCostPrice;
                // With no zero guard here, a zero exclusive price throws DivideByZeroException and
                // the catch zeroes every field.
                lResult.mGpPercentage = lResult.mGpAmount / lResult.mPriceExcl * 100;
            }
            catch
            {
                lResult.mGpAmount = 0;
                lResult.mGpPercentage = 0;
                lResult.mPriceExcl = 0;
                lResult.mPriceIncl = 0;
            }
            return lResult;
        }
    }
}
