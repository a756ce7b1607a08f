/*
 * Copies one month's per-day rate arrays for a rate name into other months, and builds and saves
 * today's per-product selling prices, cost prices and gross profit. Both copy methods load a
 * source month with Load and point each rate row at the target month and year. If the target month
 * is longer, they fill its extra days by repeating the source's last day, and they can also
 * realign values by weekday through linkDays before calling Save. For linked rate names only rows
 * with a product are kept. LoadCalculateProdRatesData reads prices at today's day index;
 * SaveCalculateAllRatesData writes edited prices back from today to the end of the arrays and
 * updates product cost prices through updateProductCostPrice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Web;
using System.Xml.XPath;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Ionic.Zip;
using Logging;

namespace BelraBex
{
	public partial class SdhMonthRates
	{
		//==============================================================================================================
		public static async Task<ResponseStruct> CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, int pMonths, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
		{
			string message		= "";
			bool saved			= false;
			DateTime tmpDate	= pStartDate.Date;
			// The null-conditional gives null when no model is found, and null > 0 is false, so
			// isLinkedRate is true only for a found model whose LinkedRateID is positive.
			bool isLinkedRate   = SdhRateName.GetRateNameModel(pRateNameID)?.LinkedRateID > 0;
			List<SdhRateNameModel> rateNames = ((await SdhRateName.HasLinkedRates(pRateNameID)) ? await RoomRateWizard.GetChildMonthRates(pRateNameID) : null);
			// The source month is loaded once and deep-copied for each target month, so changes
			// made for one target never reach the base or the next target.
			SdhMonthRatesModel baseMonthRate = await Load(pRateNameID, pFromDate.Month, pFromDate.Year);
		  
			for(int i = 0;i < pMonths;i++)
			{
				SdhMonthRatesModel monthRateToSave = SdlCache.DeepCopy<SdhMonthRatesModel>(baseMonthRate);
				for(int x = 0;x < baseMonthRate.mRateVals.Count;x++)
				{
					// Each row is copied on its own as well, then changed and put back at the same
					// index x in the target copy.
					SdhMonthRatesModel.kRateVals rateVal = SdlCache.DeepCopy<SdhMonthRatesModel.kRateVals>(baseMonthRate.mRateVals[x]);
					rateVal.mMonth = tmpDate.Month;
					rateVal.mYear  = tmpDate.Year;
					//Covers case where baseMonth has less days than the month coper to
					int initMonthDays   = DateTime.DaysInMonth(pFromDate.Year, pFromDate.Month);
					int newMonthDays    = DateTime.DaysInMonth(tmpDate.Year, tmpDate.Month);
					// Days are only filled, never trimmed. From a 28-day month to a 31-day month,
					// extraDays is 3 and d = 1..3 writes indices 30, 29 and 28 from index 27, so
					// days 29 to 31 repeat day 28.
					if(initMonthDays < newMonthDays)
					{
						int extraDays = newMonthDays - initMonthDays;
						for(int d = 1;d <= extraDays;d++)
						{
							int copyFromIndex   = initMonthDays - 1;
							int copyToIndex     = newMonthDays - d;
							rateVal.mQuantity[copyToIndex]		= rateVal.mQuantity[copyFromIndex];
							rateVal.mAdult1[copyToIndex]		= rateVal.mAdult1[copyFromIndex];
							rateVal.mAdult2[copyToIndex]		= rateVal.mAdult2[copyFromIndex];
							rateVal.mAdult3[copyToIndex]		= rateVal.mAdult3[copyFromIndex];
							rateVal.mAdult4[copyToIndex]		= rateVal.mAdult4[copyFromIndex];
							rateVal.mAdult5[copyToIndex]		= rateVal.mAdult5[copyFromIndex];
							rateVal.mAdult6[copyToIndex]		= rateVal.mAdult6[copyFromIndex];
							rateVal.mAdult7[copyToIndex]		= rateVal.mAdult7[copyFromIndex];
							rateVal.mAdult8[copyToIndex]		= rateVal.mAdult8[copyFromIndex];
							rateVal.mAdult9p[copyToIndex]		= rateVal.mAdult9p[copyFromIndex];
							rateVal.mChild1[copyToIndex]		= rateVal.mChild1[copyFromIndex];
							rateVal.mChild2[copyToIndex]		= rateVal.mChild2[copyFromIndex];
							rateVal.mChild3[copyToIndex]		= rateVal.mChild3[copyFromIndex];
							rateVal.mUnit[copyToIndex]			= rateVal.mUnit[copyFromIndex];
							rateVal.mAdultpp[copyToIndex]		= rateVal.mAdultpp[copyFromIndex];
							rateVal.mChild1pp[copyToIndex]		= rateVal.mChild1pp[copyFromIndex];
							rateVal.mChild2pp[copyToIndex]		= rateVal.mChild2pp[copyFromIndex];
							rateVal.mChild3pp[copyToIndex]		= rateVal.mChild3pp[copyFromIndex];
						}
					}
					monthRateToSave.mRateVals[x] = rateVal;
					// Weekday realignment overwrites every day of the new month, padded days
					// included. It reads from a fresh deep copy of the base, so it sees the source
					// values untouched by padding.
					if(pRetainPattern)
					{
						await linkDays(monthRateToSave.mRateVals[x], SdlCache.DeepCopy<SdhMonthRatesModel>(baseMonthRate));
					}
				}
				// Linked rate names save only rows with a product ID; if none remain, Save is
				// skipped for that month.
				if(isLinkedRate)
				{
					monthRateToSave.mRateVals = monthRateToSave.mRateVals.Where(RV => RV.mProductID > 0).ToList();

					if(monthRateToSave.mRateVals != null && monthRateToSave.mRateVals.Count > 0)
						monthRateToSave = await Save(monthRateToSave, false, -1, true, false, true, null);
				}
				else
				{
					monthRateToSave = await Save(monthRateToSave, pIsAccom, -1, false, monthRateToSave.IsPackage, true, null, false, pFromDate);
				}
				// saved becomes true if any single month saved, even when others did not.
				if(monthRateToSave.Saved)
				{
					saved = true;
				}
				// Only Month and Year of tmpDate are read, so any clamping of the day by AddMonths
				// has no effect.
				tmpDate = tmpDate.AddMonths(1);
			}
		  
			if(saved)
			{
				if(baseMonthRate.IsPackage)
				{
					message = "Package successfully Copied";
				}
				else
				{
					message = "Rate successfully Copied";
				}
		  
				// Logging runs in a discarded task; the method returns without waiting for it, and
				// its errors do not reach the caller.
				_ = Task.Run(async () =>
				{
					SdhRateNameModel rateName = SdhRateName.LoadRateName(pRateNameID);
					string logMessage = "User selected to copy rates from '" + rateName.Name + "', " + new DateTime(pFromDate.Year, pFromDate.Month, 1).ToString("MMM yyyy");
					if(pMonths == 1)
					{
						logMessage += " to " + pStartDate.ToString("MMM yyyy");
					}
					else if(pMonths > 1)
					{
						// For three months starting in January, this gives "to date range Jan ...
						// to Mar ...": the end month is pMonths - 1 months after the start.
						logMessage += " to date range " + pStartDate.ToString("MMM yyyy") + " to " + pStartDate.AddMonths(pMonths-1).ToString("MMM yyyy");
					}
					// The text adds " and products" only when the rate name has at least one
					// product ID.
					logMessage += " for all room types" + (rateName.ProductIDs.Count > 0 ? " and products" : "") + ".";
				   
					await SdlActivityLog.AddActivity(logMessage, ActivityCategory.Sales_Rates_History_Log, pRateNameID, pActiveUserID);
				});
			}

			// The rate name cache is reloaded whether or not anything was saved.
			SdlCache.RateNames = await SdhRateName.LoadAll(false);
		  
			// Result is true if at least one month saved; MessageText stays empty when none did.
			return new ResponseStruct { ID = pRateNameID, Result = saved, CaptionText = "", MessageText = message };
		}

		//==============================================================================================================
		public static async Task<List<CalculateProdRatesItem>> LoadCalculateProdRatesData(int pRateNameID)
		{
			List<CalculateProdRatesItem> rows = new List<CalculateProdRatesItem>();
			List<RecipeStruct> recipes		  = new List<RecipeStruct>();
			// Prices are read at today's day index (dayOfMonth - 1) in the current month's arrays,
			// so rows show only today's rates.
			DateTime currentDate			  = Methods.GetCurrentDate().Date;
			int dayOfMonth					  = currentDate.Day;
			// lastCostPrice is shared across loop iterations, and each branch below assigns it
			// before it is used.
			decimal lastCostPrice			  = 0.00M;
			int decimalPlaces               = 2;
			SdhMonthRatesModel monthRates = await Load(pRateNameID, currentDate.Month, currentDate.Year);

			// A month with no rows, null or empty, gives an empty list.
			if(monthRates.mRateVals == null)
			{
				return new List<CalculateProdRatesItem>();
			}

			if(monthRates.mRateVals.Count <= 0)
			{
				return new List<CalculateProdRatesItem>();
			}
		  
			//Get Recipe Prices
			recipes = await Recipes.LoadAll(true, currentDate);
		  
			for(int x = 0; x < monthRates.mRateVals.Count; x++)
			{   
				SdhMonthRatesModel.kRateVals rateVal	= monthRates.mRateVals[x];
				RateTypeConsts rateType					= (RateTypeConsts)rateVal.mRateType;
				// Rows without a product (product type rows) and Charge rows are left out, as are
				// inactive or never-sold products below.
				if(rateVal.mProductID <= 0 || rateType == RateTypeConsts.Charge)
				{
					continue;
				}
				SdhProductModel product				= SdhProduct.GetProduct(rateVal.mProductID);

				if(!product.IsActive || product.NeverSold)
				{
					continue;
				}
				CalculateProdRatesItem row = new CalculateProdRatesItem();
				// A row with no month rate ID gets -1; SaveCalculateAllRatesData finds the row to
				// update by this value.
				row.MonthRateID				= rateVal.mMonthRateID > 0 ? rateVal.mMonthRateID : -1;
				row.ProductName				= product.Name;
				row.ProductDescription		= product.Description;
				row.ProductTypeID			= product.ProductTypeID;
				row.SubCategoryID			= product.SubCategoryID;
				row.ProductID				= product.ProductID;
				row.IsTaxable				= product.IsTaxable;
				row.IsStockItem				= product.IsStockItem;
				row.IsRecipe				= product.IsRecipe;
				row.RateType				= rateType;
				// Rate types other than PerPerson and PerUnit leave the selling prices at the
				// row's defaults.
				switch(rateType)
				{
					case RateTypeConsts.PerPerson:
					  row.SellingPriceIncl					= Math.Round(rateVal.mAdultpp[dayOfMonth-1],decimalPlaces);
					  row.SellingPriceInclChild1			= Math.Round(rateVal.mChild1pp[dayOfMonth-1],decimalPlaces);
					  row.SellingPriceInclChild2			= Math.Round(rateVal.mChild2pp[dayOfMonth-1],decimalPlaces);
					  row.SellingPriceInclChild3			= Math.Round(rateVal.mChild3pp[dayOfMonth-1],decimalPlaces);
					  break;
					case RateTypeConsts.PerUnit:
					  row.SellingPriceIncl					= Math.Round(rateVal.mUnit[dayOfMonth-1],decimalPlaces);
					  row.SellingPriceInclChild1			= 0.00M;
					  row.SellingPriceInclChild2			= 0.00M;
					  row.SellingPriceInclChild3			= 0.00M;
					  break;
				}
				// A small product costs its share of the master's last price. With sales
				// quantities 250 and 750 and a master price of 90, cost is (250/750)*90 = 30. If
				// either the master quantity or the price is not positive, the master price is
				// used unchanged.
				if(product.IsSmallProduct && product.MasterProductID > 0)
				{
					SdhProductModel masterProduct		= SdhProduct.GetProduct(product.MasterProductID);
					decimal masterLastCostPrice			= await SdhProduct.GetProductLastPrice(product.MasterProductID);
					if(masterProduct.SalesQuantity > 0.00M && masterLastCostPrice > 0.00M)
					{
						lastCostPrice					= (product.SalesQuantity/masterProduct.SalesQuantity)*masterLastCostPrice;
					}
					else
					{
						lastCostPrice					= masterLastCostPrice;
					}
				}
				else if(product.IsRecipe)
				{
					lastCostPrice						= 0.00M;
					bool recipeFound					= false;
					if(recipes != null)
					{
						foreach(RecipeStruct recipe in recipes)
						{
							if(recipe.RecipeID != product.ProductID)
							{
								continue;
							}
							lastCostPrice				= recipe.CostPrice;
							recipeFound					= true;
							break;
						}
					}
					if(!recipeFound)
					{
						List<int> rrProductIDs			= await Recipes.GetRecipeProductIDs(product.ProductID, Methods.GetCurrentDate());
						foreach(int prID in rrProductIDs)
						{
							SdhProductModel prodIng		= SdhProduct.GetProduct(prID);
							decimal recipeProdQty		= await Recipes.GetRecipeProductQty(product.ProductID, prID, Methods.GetCurrentDate());
							// The recipe quantity is divided by the ingredient's sales quantity,
							// or by 1 when that is zero, giving a count of sales units.
							recipeProdQty				= Convert.ToDecimal(recipeProdQty)/(prodIng.SalesQuantity > 0.00M ? prodIng.SalesQuantity : 1.00M);
							decimal ingrCostPrice		= await SdhProduct.GetProductLastPrice(prodIng.ProductID);
							if(prodIng.IsBulkProduct)
							{
								// Bulk ingredients divide the cost by a divisor that depends on
								// whether the measurement type is Volume.
								lastCostPrice			+= (ingrCostPrice*recipeProdQty)/(prodIng.MeasurementTypeID==(int)MeasurementTypes.Volume ? 1000 : 1000000);
							}
							else if(!prodIng.IsSmallProduct)
							{
								// Normal ingredients add last price times quantity; a small
								// ingredient with no master adds nothing.
								lastCostPrice			+= ingrCostPrice*recipeProdQty;
							}
							else if(prodIng.IsSmallProduct && prodIng.MasterProductID > 0)
							{
								SdhProductModel prodIngMaster = SdhProduct.GetProduct(prodIng.MasterProductID);
								if(prodIngMaster.IsBulkProduct)
								{
									decimal ingrMasterCostPrice = await SdhProduct.GetProductLastPrice(prodIng.MasterProductID);
									// For a small ingredient of a bulk master, the master's
									// divisor is scaled down by the small ingredient's sales
									// quantity.
									lastCostPrice			+= (ingrMasterCostPrice*recipeProdQty)/(prodIngMaster.MeasurementTypeID==(int)MeasurementTypes.Volume ? 1000/prodIng.SalesQuantity : 1000000/prodIng.SalesQuantity);
								}
								else
								{
									decimal ingrMasterCostPrice = await SdhProduct.GetProductLastPrice(prodIng.MasterProductID);
									// For a non-bulk master, the master's price is divided by the
									// ratio of the master's sales quantity to the ingredient's.
									lastCostPrice			+= (ingrMasterCostPrice*recipeProdQty)/(prodIngMaster.SalesQuantity/prodIng.SalesQuantity);
								}
							}
						}//foreach(int prID in rrProductIDs)
					}
				}
				else
				{
					// Non-recipe, non-stock products always use product.CostPrice. Stock items use
					// their last price and fall back to CostPrice only when it is zero or below.
					decimal getProductLastPrice = await SdhProduct.GetProductLastPrice(product.ProductID);
					lastCostPrice				= getProductLastPrice;
					if(lastCostPrice <= 0.00M || (!product.IsRecipe && !product.IsStockItem))
					{
						lastCostPrice			= product.CostPrice;
					}
				}
				row.CostPriceExcl				= Math.Round(lastCostPrice,decimalPlaces);
				row.TaxPercentage				= 0.00M;
				decimal taxPerc					= 0.00M;
				if(row.IsTaxable)
				{
					// If the tax text does not parse, taxPerc stays 0, and the amounts below are
					// worked out with no tax.
					decimal.TryParse(await SdhProduct.GetProductTaxPerc(product.ProductTypeID), out taxPerc);
					row.TaxPercentage			= taxPerc;
				}
				// The unrounded cost is used here; only the shown CostPriceExcl is rounded.
				CalculationType rates			= ProductCalculationType.CalculateAmountsFromPriceIncl(row.SellingPriceIncl, lastCostPrice, taxPerc, true);
				row.SellingPriceExcl			= rates.mPriceExcl;
				// A GP percentage of 100 or more is shown as 99.99.
				row.GrossProfitPercentage		= rates.mGpPercentage >= (new decimal(100)) ? (new decimal(99.99)) : rates.mGpPercentage;
				// Gross profit is forced to zero unless the product has a profit margin or the GP
				// percentage is positive.
				row.GrossProfit					= product.ProfitMargin > 0.00 || row.GrossProfitPercentage > 0.00M ? row.SellingPriceExcl - lastCostPrice : 0.00M;
				row.SellingPriceExcl			= Math.Round(row.SellingPriceExcl,decimalPlaces);
				row.GrossProfit					= Math.Round(row.GrossProfit,decimalPlaces);
				// The percentage is truncated, not rounded, to two places: 45.678 becomes 45.67.
				row.GrossProfitPercentage		= Math.Truncate(100 * row.GrossProfitPercentage) / 100;

				// Any measurement type other than Volume or Weight is shown as "Units".
				row.MeasurementStr              = "Units";
				switch((MeasurementTypes)product.MeasurementTypeID)
				{
					case MeasurementTypes.Volume:
						row.MeasurementStr      = "Volume";
						break;
					case MeasurementTypes.Weight:
						row.MeasurementStr      = "Weight";
						break;
				}
				rows.Add(row);
			  
				row = new CalculateProdRatesItem();
			}
		  
			// Rows come back sorted by product name, not in month-rate order.
			rows = rows.OrderBy((row) => row.ProductName).ToList();
		  
			return rows;
		}

		//==============================================================================================================
		public static async Task<bool> SaveCalculateAllRatesData(List<CalculateProdRatesItem> pProducts, int pRateNameID, int pActiveUserID)
		{
			// A missing rate name, an empty list or a month with no rows returns false before
			// anything is written.
			if(pRateNameID <= 0)
			{
				return false;
			}

			if(pProducts.Count <= 0)
			{
				return false;
			}
		  
			// New prices go from today's index to the end of each array; days before today are
			// unchanged.
			DateTime currentDate				= Methods.GetCurrentDate().Date;
			int day							    = currentDate.Day;
			int monthRateIdx				    = 0;
			int dayIdx						    = day - 1;
			SdhMonthRatesModel monthRates		= await Load(pRateNameID, currentDate.Month, currentDate.Year);
		  
			if(monthRates.mRateVals == null)
			{
				return false;
			}

			if(monthRates.mRateVals.Count <= 0)
			{
				return false;
			}
		  
			foreach(var product in pProducts)
			{
				//Update Product Cost Price In Products Table
				await updateProductCostPrice(product);
				// The row is matched on the MonthRateID produced by LoadCalculateProdRatesData,
				// and the first match is used.
				SdhMonthRatesModel.kRateVals rateVal  = monthRates.mRateVals.Where(m => m.mMonthRateID == product.MonthRateID).FirstOrDefault();
				monthRateIdx						  = monthRates.mRateVals.IndexOf(rateVal);
				dayIdx							      = day - 1;
				if(product.RateType == RateTypeConsts.PerUnit)
				{
					// Both branches use the length of mUnit as the loop bound, including the
					// per-person arrays.
					for(int d = dayIdx; d < monthRates.mRateVals[monthRateIdx].mUnit.Count; d++)
					{
						monthRates.mRateVals[monthRateIdx].mUnit[d]	= product.SellingPriceIncl;
					}
				}
				else if(product.RateType == RateTypeConsts.PerPerson)
				{
					for(int d = dayIdx; d < monthRates.mRateVals[monthRateIdx].mUnit.Count; d++)
					{
						monthRates.mRateVals[monthRateIdx].mAdultpp[d]  = product.SellingPriceIncl;
						monthRates.mRateVals[monthRateIdx].mChild1pp[d] = product.SellingPriceInclChild1;
						monthRates.mRateVals[monthRateIdx].mChild2pp[d] = product.SellingPriceInclChild2;
						monthRates.mRateVals[monthRateIdx].mChild3pp[d] = product.SellingPriceInclChild3;
					}
				}
				// Save runs once per product, and its result replaces monthRates, so each later
				// product builds on the saved state.
				monthRates = await Save(monthRates, false, product.ProductID, true);
			}
			// true is returned once the loop ends; the results of Save and of the cost price
			// update are not checked.
			return true;
		}
		
		//==============================================================================================================
		private static async Task<bool> updateProductCostPrice(CalculateProdRatesItem pProduct)
		{
			decimal costPrice	= pProduct.CostPriceExcl;
			// A zero cost price is written; only a negative one, or a missing product ID, is
			// refused.
			if(pProduct.ProductID <= 0 || costPrice < 0.00M)
			{
				return false;
			}
		  
			// Recipes and stock items keep their stored cost price, since their costs come from
			// recipe prices or last prices.
			if(pProduct.IsRecipe || pProduct.IsStockItem)
			{
				return false;
			}
		  
			try
			{
	  
				string sql = "UPDATE SdlProducts SET "
				  + " CostPrice=@CostPrice,"
				  + "CostPriceDate=@CostPriceDate "
				  + "WHERE ProductID=@ProductID";
			  
				// The using block disposes of the handler after the update, including when it
				// throws.
				using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql);
					DB.AddParameter("@CostPrice",DbType.Decimal,costPrice,ParameterDirection.Input);
					DB.AddParameter("@CostPriceDate",DbType.DateTime,Methods.GetCurrentDate(),ParameterDirection.Input);
					DB.AddParameter("@ProductID",DbType.Int32,pProduct.ProductID,ParameterDirection.Input);
					// true only when at least one product row was changed.
					return await DB.ExecuteNonQuery() > 0;
				}
			}
			catch(Exception ex)
			{       
				// Errors are logged and false is returned; nothing is rethrown.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
			}
		  
			return false;
		}

		//==============================================================================================================
		private static async Task linkDays(SdhMonthRatesModel.kRateVals newRate, SdhMonthRatesModel oldMonthRate)
		{
			bool found							= false;
			SdhMonthRatesModel.kRateVals oldRate = new SdhMonthRatesModel.kRateVals();
		  
			if(oldMonthRate.mRateVals == null)
			{
				oldMonthRate = await Load(newRate.mRateNameID, oldRate.mMonth, oldRate.mYear);
			}
		  
			if(oldMonthRate != null)
			{
				// A row with a product type and no product is matched by product type; a row with
				// a product and no type is matched by product ID. Any other combination returns
				// without changes, and the first match wins.
				for(int x = 0;x < oldMonthRate.mRateVals.Count;x++)
				{
					if(newRate.mProductTypeID > 0 && newRate.mProductID <= 0)
					{
						if(newRate.mProductTypeID != oldMonthRate.mRateVals[x].mProductTypeID)
						{
							continue;
						}
						oldRate = oldMonthRate.mRateVals[x];
						found   = true;
						break;
					}
					else if(newRate.mProductTypeID <= 0 && newRate.mProductID > 0)
					{
						if(newRate.mProductID != oldMonthRate.mRateVals[x].mProductID)
						{
							continue;
						}
						oldRate = oldMonthRate.mRateVals[x];
						found   = true;
						break;
					}
					else
					{
						return;
					}
				}
			}
		  
			if(!found)
			{
				return;
			} 
			// The first seven days of the old month cover each weekday once. Each one's values go
			// to every day of the new month with the same weekday; if the old month began on a
			// Monday, index 0 fills all Mondays.
			for(int x = 0;x < 7;x++)
			{
				DateTime oldDate = new DateTime(oldRate.mYear, oldRate.mMonth, x + 1);
				for(int d = 0;d < 31;d++)
				{
					// The inner loop stops at the new month's length, so shorter months never
					// index past their last day.
					if(d + 1 > DateTime.DaysInMonth(newRate.mYear, newRate.mMonth))
					{
						break;
					}
					DateTime newDate = new DateTime(newRate.mYear, newRate.mMonth, d + 1);
					if(oldDate.DayOfWeek == newDate.DayOfWeek)
					{
						newRate.mQuantity[d]	            = oldRate.mQuantity[x];
						newRate.mAdult1[d]		            = oldRate.mAdult1[x];
						newRate.mAdult2[d]		            = oldRate.mAdult2[x];
						newRate.mAdult3[d]		            = oldRate.mAdult3[x];
						newRate.mAdult4[d]		            = oldRate.mAdult4[x];
						newRate.mAdult5[d]		            = oldRate.mAdult5[x];
						newRate.mAdult6[d]		            = oldRate.mAdult6[x];
						newRate.mAdult7[d]		            = oldRate.mAdult7[x];
						newRate.mAdult8[d]		            = oldRate.mAdult8[x];
						newRate.mAdult9p[d]		            = oldRate.mAdult9p[x];
						newRate.mChild1[d]		            = oldRate.mChild1[x];
						newRate.mChild2[d]		            = oldRate.mChild2[x];
						newRate.mChild3[d]		            = oldRate.mChild3[x];
						newRate.mUnit[d]		            = oldRate.mUnit[x];
						newRate.mAdultpp[d]		            = oldRate.mAdultpp[x];
						newRate.mChild1pp[d]	            = oldRate.mChild1pp[x];
						newRate.mChild2pp[d]	            = oldRate.mChild2pp[x];
						newRate.mChild3pp[d]	            = oldRate.mChild3pp[x];
					}
				}
			}
		}

		//==============================================================================================================
		public static async Task<ResponseStruct> CopyFromOtherMonth(DateTime pRatesDate, DateTime pFromDate, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
		{
			string message = "";
			bool saved = false;
			bool isLinkedRate = SdhRateName.GetRateNameModel(pRateNameID)?.LinkedRateID > 0;
			// monthRate is the source whose rows are retargeted and saved; tmprate, a second load
			// of the same month, is what linkDays reads from.
			SdhMonthRatesModel monthRate = await Load(pRateNameID, pFromDate.Month, pFromDate.Year);
		  
			if(monthRate.mRateVals != null)
			{
				SdhMonthRatesModel tmprate = await Load(pRateNameID, pFromDate.Month, pFromDate.Year);

				for(int x = 0;x < monthRate.mRateVals.Count;x++)
				{
					SdhMonthRatesModel.kRateVals rateVal = monthRate.mRateVals[x];
					rateVal.mMonth = pRatesDate.Month;
					rateVal.mYear = pRatesDate.Year;
				   
					//Covers case where baseMonth has less days than the month coper to
					int newMonthDays = DateTime.DaysInMonth(pRatesDate.Year, pRatesDate.Month);
					int oldMonthDays = DateTime.DaysInMonth(pFromDate.Year, pFromDate.Month);
					if(oldMonthDays < newMonthDays)
					{
						int extraDays = newMonthDays - oldMonthDays;
						for(int d = 1; d <= extraDays; d++)
						{
							int copyFromIndex = oldMonthDays - 1;
							int copyToIndex = newMonthDays - d;
							rateVal.mQuantity[copyToIndex]		= rateVal.mQuantity[copyFromIndex];
							rateVal.mAdult1[copyToIndex]		= rateVal.mAdult1[copyFromIndex];
							rateVal.mAdult2[copyToIndex]		= rateVal.mAdult2[copyFromIndex];
							rateVal.mAdult3[copyToIndex]		= rateVal.mAdult3[copyFromIndex];
							rateVal.mAdult4[copyToIndex]		= rateVal.mAdult4[copyFromIndex];
							rateVal.mAdult5[copyToIndex]		= rateVal.mAdult5[copyFromIndex];
							rateVal.mAdult6[copyToIndex]		= rateVal.mAdult6[copyFromIndex];
							rateVal.mAdult7[copyToIndex]		= rateVal.mAdult7[copyFromIndex];
							rateVal.mAdult8[copyToIndex]		= rateVal.mAdult8[copyFromIndex];
							rateVal.mAdult9p[copyToIndex]		= rateVal.mAdult9p[copyFromIndex];
							rateVal.mChild1[copyToIndex]		= rateVal.mChild1[copyFromIndex];
							rateVal.mChild2[copyToIndex]		= rateVal.mChild2[copyFromIndex];
							rateVal.mChild3[copyToIndex]		= rateVal.mChild3[copyFromIndex];
							rateVal.mUnit[copyToIndex]			= rateVal.mUnit[copyFromIndex];
							rateVal.mAdultpp[copyToIndex]		= rateVal.mAdultpp[copyFromIndex];
							rateVal.mChild1pp[copyToIndex]		= rateVal.mChild1pp[copyFromIndex];
							rateVal.mChild2pp[copyToIndex]		= rateVal.mChild2pp[copyFromIndex];
							rateVal.mChild3pp[copyToIndex]		= rateVal.mChild3pp[copyFromIndex];
						}//for(int d = 1; d <= extraDays; d++)
					}//if(oldMonthDays < newMonthDays)
				
					// The changed row is written back to its index before linkDays is given it.
					monthRate.mRateVals[x] = rateVal;

					if(pRetainPattern)
					{
						await linkDays(monthRate.mRateVals[x], tmprate);
					}
				}
				// Unlike CopyToOtherMonths, Save is called here even when no product rows remain
				// after filtering.
				if(isLinkedRate) //Is LinkRateName
				{
					monthRate.mRateVals = monthRate.mRateVals.Where(RV => RV.mProductID > 0).ToList();
					monthRate = await Save(monthRate, false, -1, true, false, true);
				}
				else
				{
					monthRate = await Save(monthRate, pIsAccom, -1, false, monthRate.IsPackage, true);
				}
				
				if(monthRate.Saved)
				{
					saved = true;
				}
			  
				// The "imported" message is set whether or not Save succeeded; only Result reports
				// the outcome.
				if(monthRate.IsPackage)
				{
					message = "Package successfully imported";
				}
				else
				{
					message = "Rate successfully imported";
				}
			  
				_ = Task.Run(async () =>
				{
					string logMessage = "User selected to copy rates from " + new DateTime(pFromDate.Year, pFromDate.Month, 1).ToString("MMM yyyy");
					logMessage += " to " + new DateTime(pRatesDate.Year, pRatesDate.Month, 1).ToString("MMM yyyy") + " for rate '" + SdhRateName.GetRateName(pRateNameID) + "'";
				   
					await SdlActivityLog.AddActivity(logMessage, ActivityCategory.Sales_Rates_History_Log, pRateNameID, pActiveUserID);
				});
			}
			else if(monthRate.IsPackage)
			{
				// This branch is reached only when the source month has no rows, so nothing is
				// saved and Result stays false.
				message = "Package not found";
			}
			else
			{
				message = "Rate not found";
			}
		  
			// The rate name cache is reloaded on every path, including when the rate or package is
			// not found.
			SdlCache.RateNames = await SdhRateName.LoadAll(false);
		  
			return new ResponseStruct { ID = pRateNameID, Result = saved, CaptionText = "", MessageText = message };
		}
	}
}
