using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Whether every extra of the rates linked to this one (its child rates) has rates from the date on, as copying the parent to its children
        /// (RoomRateWizard.ApplyParentToChildren) needs; the message names each child rate and the extras it lacks.
        /// </summary>
        public static async Task<ResponseStruct> ValidateChildRateExtras(int pRateNameID, DateTime pFromDate)
        {
            var missing = new List<string>();
            List<SdhRateNameModel> childRateNames = await SdhRateName.LoadChildMonthRates(pRateNameID) ?? new List<SdhRateNameModel>();
            foreach (SdhRateNameModel childRateName in childRateNames.Where(R => R.ProductIDs != null && R.ProductIDs.Count > 0))
            {
                List<SdhMonthRatesModel.kRateVals> extrasRateVals = await LoadExtrasRateVals(childRateName, pFromDate) ?? new List<SdhMonthRatesModel.kRateVals>();
                List<string> extras = childRateName.ProductIDs.Where(P => !extrasRateVals.Any(RV => RV.mProductID == P)).Select(P => SdhProduct.GetProductDescription(P)).ToList();
                if (extras.Count > 0)
                {
                    missing.Add(childRateName.Name + ": " + string.Join(", ", extras));
                }
            }

            return new ResponseStruct()
            {
                Result = missing.Count == 0,
                MessageText = missing.Count == 0 ? "" : "These linked rates have no rates from " + pFromDate.ToString("dd MMM yyyy") + " for their extras:" + Environment.NewLine + string.Join(Environment.NewLine, missing)
            };
        }
    }
}
