using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public static class GarletorTrans
    {
        /// <summary>The first payment among a document's transaction lines (a payment type set); an empty line when there is none.</summary>
        public static sTransDispInfo GetPaymentTransaction(List<sTransDispInfo> pTrans)
        {
            if (pTrans != null)
            {
                foreach (sTransDispInfo T in pTrans)
                {
                    if (T.mPaymentTypeID > 0)
                        return T;
                }
            }
            return new sTransDispInfo();
        }
    }
}
