/*
 * Records an Activitar booking as a transaction against a reservation. ProcessAndSaveNewBooking
 * first makes sure an active "Activities" product category and sales category exist. It then finds
 * or creates a product named after the booked service, with any staff suffix removed, and links
 * that product to the Activities sales category. Finally it either edits the transaction whose ID
 * the booking carries or saves a new one. Categories and products are looked up in the SdlCache
 * lists, and each creation or reactivation is written to the activity log under the venue's
 * interface user. UnlinkTransaction reverses the link by clearing the three Activitar fields on a
 * transaction.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SdActivitarBookings
    {
        /// <summary>
        /// Name shared by the product category and the sales category. Lookups lower-case both
        /// sides, so an existing category spelled "ACTIVITIES" or "activities" is reused rather
        /// than duplicated.
        /// </summary>
        private static string ACTIVITIES_CATEGORY_NAME
        {
            get { return "Activities"; }
        }

        /// <summary>
        /// Returns the same booking object it was given, with Saved taken from the edited or newly
        /// saved transaction. A TransactionID above zero selects the edit path; zero or below
        /// creates a new transaction. Category, product and sales-category setup run before either
        /// path, so they take effect even when the transaction save itself fails.
        /// </summary>
        public static async Task<ActivitarBookingInfoModel> ProcessAndSaveNewBooking(ActivitarBookingInfoModel pBookingData, int pActiveUserID)
        {
            // Cleared first so that a path which throws before assigning Saved never leaves an
            // earlier true value behind.
            pBookingData.Saved = false;

            // create activities product category
            SdhProductTypeModel product_type = await getActivitiyCategory();

            // create/get service product
            var product = await getActivitiyServiceProduct(getProductServiceName(pBookingData.ServiceName), product_type.ProductTypeID, pActiveUserID);

            // add product to activities sales category
            await addProductToActivitySalesCategory(product, pActiveUserID);

            // create/update transactions
            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Product);
            if (pBookingData.TransactionID > 0)
            {
                // existing transaction
                tran = await SdhTransaction.Load(pBookingData.TransactionID);
                tran.ActivitarIntegratorReference = pBookingData.LordaliaIntegratorReference;
                tran.ActivitarBasketToken = pBookingData.BasketToken;
                tran.ActivitarBookingToken = pBookingData.BookingToken;
                // The comments text is also reused in the audit and activity-log messages, so the
                // bookings are identified in the logs by service name, date and times.
                tran.Comments = getTranCommentsFromService(pBookingData);
                tran.DateEffective = pBookingData.ActivityDate;

                // don't update the package transactions
                if (tran.PackageID <= 0)
                {
                    // Only non-package transactions have their quantity, amount, product, category
                    // and tax replaced. Package transactions keep those values and receive only
                    // the Activitar tokens, comments and date set above.
                    tran.Quantity = 1;
                    tran.Amount = pBookingData.TotalAmount;
                    tran.ProductID = product.ProductID;
                    tran.CategoryID = product_type.ProductTypeID;
                    // Taxes are looked up by the Activities category and the reservation, and only
                    // the first entry returned is ever applied.
                    var taxes = await SdhTaxes.GetTaxInfos(product_type.ProductTypeID, pBookingData.ReservationID);

                    // These defaults mean "no tax". If the list is null, empty, or its first entry
                    // is inactive, the transaction keeps Tax1 0, Tax1ID -1, percentage 0 and an
                    // empty label.
                    int tax_id = -1;
                    decimal tax1 = 0;
                    double tax1_perc = 0;
                    string tax_label = "";
                    var longstay = false;

                    if (taxes != null && taxes.Count > 0)
                    {
                        if (taxes[0].mIsActive)
                        {
                            tax_id = taxes[0].mTaxID;
                            // CalcTax reports through longstay whether the long-stay rule applied
                            // and fills tax_label by reference. Quantity is 1 here, and RateNameID
                            // is whatever the loaded transaction already holds.
                            tax1 = SdhTransaction.CalcTax(tran.Amount, taxes[0].mTaxID, tran.ProductID, tran.RateNameID, tran.DateEffective, out longstay, ref tax_label, tran.Quantity);
                            // The stored percentage follows the same long-stay decision as the
                            // amount: the rule percentage when long-stay applied, otherwise the
                            // normal percentage.
                            tax1_perc = longstay ? taxes[0].mRulePercentage : taxes[0].mPercentage;
                        }
                    }

                    tran.Tax1 = tax1;
                    tran.Tax1ID = tax_id;
                    tran.Tax1Perc = tax1_perc;
                    tran.TaxLabel = tax_label;
                    tran.IsLongStay = longstay;
                }
                // The audit text names the booking, for example "Linking transaction to Activitar
                // booking 'Yoga (dd/MM/yyyy start-end)'". The edited copy replaces tran, so Saved
                // reflects the result of the edit.
                tran = await SdhTransaction.EditTransaction(tran, "Linking transaction to Activitar booking '" + tran.Comments + "'", pActiveUserID);
                pBookingData.Saved = tran.Saved;
            }
            else
            {
                // new transaction
                tran.TransactionID = -1;
                // New transactions are sent with -1 for both the transaction and account IDs; the
                // reservation and contact come from the booking.
                tran.AccountID = -1;
                tran.ReservationID = pBookingData.ReservationID;
                tran.ContactID = pBookingData.ContactID;
                tran.ActivitarIntegratorReference = pBookingData.LordaliaIntegratorReference;
                tran.ActivitarBasketToken = pBookingData.BasketToken;
                tran.ActivitarBookingToken = pBookingData.BookingToken;
                tran.Comments = getTranCommentsFromService(pBookingData);
                tran.DateEffective = pBookingData.ActivityDate;
                tran.Quantity = 1;
                tran.Amount = pBookingData.TotalAmount;
                tran.ProductID = product.ProductID;
                tran.CategoryID = product_type.ProductTypeID;
                // Same tax lookup and first-entry rule as the edit path. The two blocks are
                // duplicated and must be kept in step when tax handling changes.
                var taxes = await SdhTaxes.GetTaxInfos(product_type.ProductTypeID, pBookingData.ReservationID);

                int tax_id = -1;
                decimal tax1 = 0;
                double tax1_perc = 0;
                string tax_label = "";
                var longstay = false;

                if (taxes != null && taxes.Count > 0)
                {
                    if (taxes[0].mIsActive)
                    {
                        tax_id = taxes[0].mTaxID;
                        tax1 = SdhTransaction.CalcTax(tran.Amount, taxes[0].mTaxID, tran.ProductID, tran.RateNameID, tran.DateEffective, out longstay, ref tax_label, tran.Quantity);
                        tax1_perc = longstay ? taxes[0].mRulePercentage : taxes[0].mPercentage;
                    }
                }

                tran.Tax1 = tax1;
                tran.Tax1ID = tax_id;
                tran.Tax1Perc = tax1_perc;
                tran.TaxLabel = tax_label;
                tran.IsLongStay = longstay;
                // SaveNew is given the reservation and product IDs explicitly, in addition to the
                // values already set on tran.
                tran = await SdhTransaction.SaveNew(tran, -1, pBookingData.ReservationID, product.ProductID, -1, false, pActiveUserID);
                pBookingData.Saved = tran.Saved;
                // Only a successful save is logged, under the Accounts category with the
                // reservation ID as the reference.
                if (tran.Saved)
                {
                    await SdlActivityLog.AddActivity("Activitar booking '" + tran.Comments + "' created", Infrastructure.Common.Enums.ActivityCategory.Accounts, pBookingData.ReservationID, pActiveUserID);
                }
            }
            return pBookingData;
        }

        /// <summary>
        /// Returns the name without the 'with {staff}'.
        /// </summary>
        /// <param name="pServiceName"></param>
        /// <returns></returns>
        private static string getProductServiceName(string pServiceName)
        {
            // cut of " with {staff}"...
            if (pServiceName.Contains(" with ")) { pServiceName = pServiceName.Substring(0, pServiceName.IndexOf(" with ")); }
            // A name containing " with " has been cut at its first occurrence, so "Deep Massage
            // with {staff}" becomes "Deep Massage". Other names come back unchanged, which makes
            // every staff variant of a service map to a single product.
            return pServiceName;
        }

        /// <summary>
        /// Builds text such as "ServiceName (dd/MM/yyyy Start-End)". The date uses a fixed
        /// day/month/year pattern, while the start and end times appear in their own string form.
        /// </summary>
        private static string getTranCommentsFromService(ActivitarBookingInfoModel pBookingData)
        {
            return string.Format("{0} ({1:dd/MM/yyyy} {2}-{3})", pBookingData.ServiceName, pBookingData.ActivityDate, pBookingData.StartTime, pBookingData.EndTime);
        }

        /// <summary>
        /// Gets/Creates/Activates the activities product category
        /// </summary>
        /// <returns></returns>
        private static async Task<SdhProductTypeModel> getActivitiyCategory()
        {
            // The product category and the sales category are handled independently. Each is found
            // by a case-insensitive name match in its cache, reactivated if inactive, or created
            // if missing. Only the product category is returned.
            SdhProductTypeModel productType = null;
            SalesProductTypeModel salesProductType = null;

            // The first match wins if several cached categories share the name.
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
            {
                if (pt.Name.ToLower() == ACTIVITIES_CATEGORY_NAME.ToLower())
                {
                    productType = pt;
                    break;
                }
            }

            foreach (SalesProductTypeModel pt in SdlCache.SalesProductTypes)
            {
                if (pt.Name.ToLower() == ACTIVITIES_CATEGORY_NAME.ToLower())
                {
                    salesProductType = pt;
                    break;
                }
            }

            if (productType != null)
            {
                // check if it's active
                if (!productType.IsActive)
                {
                    // it's pre-existing, but not active, reset it now
                    productType.IsActive = true;
                    // The object returned by Save replaces the cached instance in productType, so
                    // the caller receives whatever Save returns.
                    productType = await SdhProductType.Save(productType);
                    await SdlActivityLog.AddActivity("Reactivated product category '" + productType.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, -1, SdlCache.ActiveVenue.InterfaceUserID);
                }
                // else leave it... should be good to go
            }
            else
            {
                // needs to be created
                SdhProductTypeModel act_product_type = new SdhProductTypeModel();
                act_product_type.ProductTypeID = -1;
                act_product_type.Name = ACTIVITIES_CATEGORY_NAME;
                act_product_type.Description = ACTIVITIES_CATEGORY_NAME;
                act_product_type.VenueID = SdlCache.ActiveVenue.VenueID;
                // Sent with ProductTypeID -1. The returned object's ProductTypeID is what the
                // caller uses for the service product, the tax lookup and the transaction's
                // CategoryID.
                act_product_type = await SdhProductType.Save(act_product_type);
                await SdlActivityLog.AddActivity("Created product category '" + act_product_type.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, -1, SdlCache.ActiveVenue.InterfaceUserID);

                productType = act_product_type;
            }

            if (salesProductType != null)
            {
                // check if it's active
                if (!salesProductType.IsActive)
                {
                    // it's pre-existing, but not active, reset it now
                    salesProductType.IsActive = true;
                    // The result of Save is not kept for the sales category, because this method
                    // returns only the product category.
                    await SalesProductType.Save(salesProductType);
                    await SdlActivityLog.AddActivity("Reactivated Sales category '" + salesProductType.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, -1, SdlCache.ActiveVenue.InterfaceUserID);
                }
                // else leave it... should be good to go
            }
            else
            {
                // needs to be created
                SalesProductTypeModel act_product_type = new SalesProductTypeModel();
                act_product_type.SalesProductTypeID = -1;
                act_product_type.Name = ACTIVITIES_CATEGORY_NAME;
                act_product_type.Description = ACTIVITIES_CATEGORY_NAME;
                act_product_type.VenueID = SdlCache.ActiveVenue.VenueID;
                await SalesProductType.Save(act_product_type);
                await SdlActivityLog.AddActivity("Created Sales category '" + act_product_type.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, -1, SdlCache.ActiveVenue.InterfaceUserID);
            }

            return productType;
        }

        /// <summary>
        /// Get/Create/Activate the service product
        /// </summary>
        /// <param name="pServiceName"></param>
        /// <param name="pActivitiesProductTypeID"></param>
        /// <returns></returns>
        private static async Task<SdhProductModel> getActivitiyServiceProduct(string pServiceName, int pActivitiesProductTypeID, int pActiveUserID)
        {
            // A null or empty name throws. ProcessAndSaveNewBooking does not catch this, so the
            // booking fails before any transaction work begins.
            if (string.IsNullOrEmpty(pServiceName)) { throw new Exception("pServiceName may not be empty"); }

            SdhProductModel product = null;
            // The escaped SQL string form of the name has its surrounding single quotes trimmed
            // and is lower-cased. It is then compared, ignoring case, with each cached product
            // name after trimming its spaces.
            string search_name = (await Tables.SQLString("SdlProducts", "Name", pServiceName)).ToLower().Trim('\'');
            foreach (SdhProductModel p in SdlCache.Products)
            {
                if (string.Equals(p.Name.ToLower().Trim(), search_name, StringComparison.OrdinalIgnoreCase))
                {
                    product = p;
                    break;
                }
            }

            if (product != null)
            {
                // already exists
                if (!product.IsActive)
                {
                    // needs to be reactivated
                    product.IsActive = true;
                    // Reactivation also sets MaySwopForActivity, matching the flag that newly
                    // created service products receive.
                    product.MaySwopForActivity = true;
                    product = await SdhProduct.Save(product);
                    await SdlActivityLog.AddActivity("Reactivated product '" + product.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, product.ProductID, SdlCache.ActiveVenue.InterfaceUserID);
                }
                // else leave it, should be good to go
            }
            else
            {
                // needs to be created
                SdhProductModel serviceProduct = new SdhProductModel(SdlCache.ActiveVenue.VenueID);
                serviceProduct.ProductID = -1;
                // New service products are placed in the Activities product category passed in by
                // the caller.
                serviceProduct.ProductTypeID = pActivitiesProductTypeID;
                serviceProduct.Name = pServiceName;
                serviceProduct.Description = pServiceName;
                serviceProduct.MaySwopForActivity = true;
                serviceProduct = await SdhProduct.Save(serviceProduct);
                await SdlActivityLog.AddActivity("Created product '" + serviceProduct.Name + "' for activitar", Infrastructure.Common.Enums.ActivityCategory.System, serviceProduct.ProductID, SdlCache.ActiveVenue.InterfaceUserID);

                product = serviceProduct;
            }
            return product;
        }

        /// <summary>
        /// Adds the created service product to the sales category to avoid it not showing up there when the operator goes into Sales product linking
        /// </summary>
        /// <param name="pProduct"></param>
        /// <returns></returns>
        private static async Task<bool> addProductToActivitySalesCategory(SdhProductModel pProduct, int pActiveUserID)
        {
            // Any exception is logged and turned into a false result. The caller ignores that
            // result, so a failure here never stops the booking transaction from being saved.
            try
            {
                // The sales list entry is stored under this lower-cased, escaped name, while its
                // Description keeps the product's original case.
                string productName = (await Tables.SQLString("SxSalesCategoryProducts", "Name", pProduct.Name)).ToLower().Trim('\'');

                // Add product to sales product type
                var activitySalesCategory = SdlCache.SalesProductTypes.Find(R => R.Name.ToLower().Trim() == "activities");

                // if it doesn't exist, create it
                if (activitySalesCategory == null)
                {
                    // When no cached sales category is named "activities" (trimmed, in any case),
                    // one is created with the current date and used directly for the link.
                    activitySalesCategory = await SalesProductType.SaveWebSalesProductType(new SalesProductTypeModel() { Name = ACTIVITIES_CATEGORY_NAME, Description = ACTIVITIES_CATEGORY_NAME, DateCreated = Methods.GetCurrentDate() }, pActiveUserID);
                }

                bool hiasProduct = false;
                // Loads the category's existing products. The product is added only if no entry
                // has its ProductID, so repeat bookings of the same service do not add duplicate
                // links.
                var items = await SdhProduct.GetSalesProducts(activitySalesCategory.SalesProductTypeID, -1, true);
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.ProductID == pProduct.ProductID)
                    {
                        hiasProduct = true;
                        break;
                    }
                }
                if (!hiasProduct)
                    await SdhProduct.SaveSalesCategoryProducts(new List<Infrastructure.Common.Structs.SalesProductsList>() { new Infrastructure.Common.Structs.SalesProductsList() { Name = productName, Description = pProduct.Description.Trim(), SalesCategoryID = activitySalesCategory.SalesProductTypeID, SalesSubCategoryID = -1, ProductID = pProduct.ProductID } });
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exception, string.Empty, ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.Desktop);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlinks a transaction from Activitar
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> UnlinkTransaction(int pTransactionID, int pActiveUserID)
        {
            // Returns false without writing anything when the transaction cannot be loaded, has no
            // positive ID, or carries no booking token. Otherwise it clears all three Activitar
            // fields and returns whether that edit saved.
            var model = await SdhTransaction.Load(pTransactionID);
            if(model == null || model.TransactionID <= 0) { return false; }

            // The token and comments are captured before clearing, so the audit text can still
            // name the booking being unlinked.
            var old_token = model.ActivitarBookingToken;
            var comments = model.Comments;

            if(string.IsNullOrEmpty(old_token)) { return false; }

            model.ActivitarIntegratorReference = string.Empty;
            model.ActivitarBasketToken = string.Empty;
            model.ActivitarBookingToken = string.Empty;
            model = await SdhTransaction.EditTransaction(model, "Removing links to the Activitar booking '" + old_token + "', '" + comments + "'", pActiveUserID);
            return model.Saved;
        }
    }
}
