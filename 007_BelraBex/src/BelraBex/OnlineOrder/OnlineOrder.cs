/*
 * Stores online orders in the OnlineOrders table and turns a stored order into an open POS tab
 * with its charges, payment, tip, contact, delivery record, note and notifications. Save and Load
 * read and write one order row plus its products through OnlineOrderProduct, and Save does this
 * inside a single transaction. ConvertToPOSTable is the main flow. It loads the online ordering
 * setup and terminal, creates the tab, and then calls the private helpers in sequence, each
 * writing its own transaction rows against the new PosTabID. Product charges recurse one level for
 * modifiers that carry their own product, while modifiers without a product only become comment
 * text. The notification helpers build guest and venue message text and send it by SMS and email,
 * logging failures instead of passing them on.
 */
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using Logging;
using Infrastructure.Common.Enums;
using System;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;
using Wrapper;
using System.Text;
using System.Linq;
using System.Data;

namespace BelraBex
{
    /// <summary>
    /// Static only, with no state of its own: venue details come from SdlCache, and each method
    /// opens its own database handler, except that Save passes its handler and transaction on to
    /// the product save.
    /// </summary>
    public class SdlOnlineOrder
    {
        /// <summary>
        /// Inserts or updates the order row depending on OrderID, then saves its products in the
        /// same transaction. Returns the same model with Saved set and, for a new order, with
        /// OrderID filled in.
        /// </summary>
        public static async Task<OnlineOrderModel> Save(OnlineOrderModel pModel)
        {
            // Reset first, so a failed or zero-row write leaves Saved false even when the model
            // arrived already marked as saved.
            pModel.Saved = false;

            string SQLStr;

            // A positive OrderID means the row already exists; zero or negative means a new order.
            if (pModel.OrderID > 0)
            {
                // The UPDATE also assigns OrderID to itself, so one parameter list serves both
                // statements.
                SQLStr = "UPDATE OnlineOrders SET " +
                    " OrderID=@OrderID" +
                    ",Delivery=@Delivery" +
                    ",DeliveryFee=@DeliveryFee" +
                    ",TipAmount=@TipAmount" +
                    ",Total=@Total" +
                    ",PaymentOption=@PaymentOption" +
                    ",DateCreated=@DateCreated" +
                    ",FirstName=@FirstName" +
                    ",LastName=@LastName" +
                    ",EmailAddress=@EmailAddress" +
                    ",CellNumber=@CellNumber" +
                    ",AddressCountry=@AddressCountry" +
                    ",AddressProvince=@AddressProvince" +
                    ",AddressCity=@AddressCity" +
                    ",AddressStreetNumber=@AddressStreetNumber" +
                    ",AddressStreet=@AddressStreet" +
                    ",AddressSuburb=@AddressSuburb" +
                    ",AddressCode=@AddressCode" +
                    ",AddressBuilding=@AddressBuilding" +
                    ",SpecialInstruction=@SpecialInstruction" +
                    ",ContactID=@ContactID" +
                    " WHERE OrderID=@OrderID";
            }
            else
            {
                // The new ID is taken from the OnlineOrders sequence before the INSERT runs and is
                // written onto the model, so the product rows saved below can reference it.
                pModel.OrderID = await SdlSequence.GetNextValue("OnlineOrders");
                SQLStr = "INSERT INTO OnlineOrders (" +
                    " OrderID" +
                    ",Delivery" +
                    ",DeliveryFee" +
                    ",TipAmount" +
                    ",Total" +
                    ",PaymentOption" +
                    ",DateCreated" +
                    ",FirstName" +
                    ",LastName" +
                    ",EmailAddress" +
                    ",CellNumber" +
                    ",AddressCountry" +
                    ",AddressProvince" +
                    ",AddressCity" +
                    ",AddressStreetNumber" +
                    ",AddressStreet" +
                    ",AddressSuburb" +
                    ",AddressCode" +
                    ",AddressBuilding" +
                    ",SpecialInstruction" +
                    ",ContactID" +
                    ") VALUES ( " +
                    " @OrderID" +
                    ",@Delivery" +
                    ",@DeliveryFee" +
                    ",@TipAmount" +
                    ",@Total" +
                    ",@PaymentOption" +
                    ",@DateCreated" +
                    ",@FirstName" +
                    ",@LastName" +
                    ",@EmailAddress" +
                    ",@CellNumber" +
                    ",@AddressCountry" +
                    ",@AddressProvince" +
                    ",@AddressCity" +
                    ",@AddressStreetNumber" +
                    ",@AddressStreet" +
                    ",@AddressSuburb" +
                    ",@AddressCode" +
                    ",@AddressBuilding" +
                    ",@SpecialInstruction" +
                    ",@ContactID" +
                    ")";
            }

            // One handler and one transaction cover the order row and its products, so they are
            // committed or rolled back together.
            DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            var dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLStr, dbTran);
                DB.AddParameter("@OrderID", DbType.Int32, pModel.OrderID, ParameterDirection.Input);
                DB.AddParameter("@Delivery", DbType.Boolean, pModel.Delivery, ParameterDirection.Input);
                DB.AddParameter("@DeliveryFee", DbType.Decimal, pModel.DeliveryFee, ParameterDirection.Input);
                DB.AddParameter("@TipAmount", DbType.Decimal, pModel.TipAmount, ParameterDirection.Input);
                DB.AddParameter("@Total", DbType.Decimal, pModel.Total, ParameterDirection.Input);
                DB.AddParameter("@PaymentOption", DbType.String, (int)pModel.PaymentOption, ParameterDirection.Input);
                DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);
                DB.AddParameter("@FirstName", DbType.String, pModel.FirstName, ParameterDirection.Input);
                DB.AddParameter("@LastName", DbType.String, pModel.LastName, ParameterDirection.Input);
                DB.AddParameter("@EmailAddress", DbType.String, pModel.EmailAddress, ParameterDirection.Input);
                DB.AddParameter("@CellNumber", DbType.String, pModel.CellNumber, ParameterDirection.Input);
                DB.AddParameter("@AddressCountry", DbType.Int32, pModel.DeliveryAddress.Country, ParameterDirection.Input);
                DB.AddParameter("@AddressProvince", DbType.String, pModel.DeliveryAddress.Province, ParameterDirection.Input);
                DB.AddParameter("@AddressCity", DbType.String, pModel.DeliveryAddress.City, ParameterDirection.Input);
                DB.AddParameter("@AddressBuilding", DbType.String, pModel.DeliveryAddress.Building, ParameterDirection.Input);
                DB.AddParameter("@AddressStreetNumber", DbType.String, pModel.DeliveryAddress.Number, ParameterDirection.Input);
                DB.AddParameter("@AddressStreet", DbType.String, pModel.DeliveryAddress.Street, ParameterDirection.Input);
                DB.AddParameter("@AddressSuburb", DbType.String, pModel.DeliveryAddress.Suburb, ParameterDirection.Input);
                DB.AddParameter("@AddressCode", DbType.String, pModel.DeliveryAddress.Code, ParameterDirection.Input);
                DB.AddParameter("@SpecialInstruction", DbType.String, pModel.SpecialInstruction, ParameterDirection.Input);
                DB.AddParameter("@ContactID", DbType.String, pModel.ContactID, ParameterDirection.Input);

                // Saved is true only when at least one row changed. An UPDATE for an OrderID with
                // no matching row affects zero rows and leaves Saved false.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;

                // Products are written only once the order row exists. The same handler and
                // transaction are passed on, so the product rows join the commit below.
                if (pModel.Saved)
                {
                    //Save products
                    await OnlineOrderProduct.SaveProducts(pModel.Products, pModel.OrderID, DB, dbTran);
                }
                // Commit also runs when Saved is false; in that case no rows were written.
                dbTran.Commit();
            }
            catch (Exception E)
            {
                // Logs against the active venue and rolls back when the transaction still holds a
                // connection. It then rethrows wrapped, so callers see one message with the
                // database error as the inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "Could not save Online Order", E);
                if (dbTran?.Connection != null) dbTran.Rollback();
                throw new Exception("Could not save Online Order", E);
            }
            finally
            {
                // Both are disposed on every path, the transaction first and then the handler.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return pModel;
        }
        /// <summary>
        /// Reads one order row by ID into a new model and then loads its products. An ID of zero or
        /// less returns an empty model without touching the database.
        /// </summary>
        public static async Task<OnlineOrderModel> Load(int pOrderID)
        {
            OnlineOrderModel model = new OnlineOrderModel();
            if (pOrderID <= 0) return model;

            try
            {
                // The column order here fixes the ordinals read below. AddressBuilding comes
                // before AddressCode, so the reads must follow this list and not the one in Save.
                // NOLOCK reads the row without waiting on locks held by writers.
                string m_SQLStr =
                    "SELECT " +
                    "OrderID" +
                    ",Delivery" +
                    ",DeliveryFee" +
                    ",TipAmount" +
                    ",Total" +
                    ",PaymentOption" +
                    ",DateCreated" +
                    ",FirstName" +
                    ",LastName" +
                    ",EmailAddress" +
                    ",CellNumber" +
                    ",AddressCountry" +
                    ",AddressProvince" +
                    ",AddressCity" +
                    ",AddressStreetNumber" +
                    ",AddressStreet" +
                    ",AddressSuburb" +
                    ",AddressBuilding" +
                    ",AddressCode" +
                    ",SpecialInstruction" +
                    ",ContactID" +
                    " FROM OnlineOrders WITH (NOLOCK) " +
                    " WHERE " +
                    $"OrderID={pOrderID}";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(m_SQLStr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // At most one row is read. When none matches, the model keeps its defaults
                        // and no DeliveryAddress is created here.
                        if (await SQLdta.ReadAsync())
                        {
                            model.OrderID = await DB.SQLGetId(SQLdta, 0);
                            model.Delivery = await DB.SQLGetBoolean(SQLdta, 1);
                            model.DeliveryFee = await DB.SQLGetDecimal(SQLdta, 2);
                            model.TipAmount = await DB.SQLGetDecimal(SQLdta, 3);
                            model.Total = await DB.SQLGetDecimal(SQLdta, 4);
                            // PaymentOption is stored as its numeric value and cast back to the
                            // enum.
                            model.PaymentOption = (OnlineOrderPaymentOption)await DB.SQLGetId(SQLdta, 5);
                            model.DateCreated = await DB.SQLGetDateTime(SQLdta, 6);
                            model.FirstName = await DB.SQLGetString(SQLdta, 7);
                            model.LastName = await DB.SQLGetString(SQLdta, 8);
                            model.EmailAddress = await DB.SQLGetString(SQLdta, 9);
                            model.CellNumber = await DB.SQLGetString(SQLdta, 10);
                            // A new address object is created before filling, so ordinals 11 to 18
                            // land in it.
                            model.DeliveryAddress = new OnlineOrderModel.DeliveryAddressClass();
                            model.DeliveryAddress.Country = await DB.SQLGetString(SQLdta, 11);
                            model.DeliveryAddress.Province = await DB.SQLGetString(SQLdta, 12);
                            model.DeliveryAddress.City = await DB.SQLGetString(SQLdta, 13);
                            model.DeliveryAddress.Number = await DB.SQLGetString(SQLdta, 14);
                            model.DeliveryAddress.Street = await DB.SQLGetString(SQLdta, 15);
                            model.DeliveryAddress.Suburb = await DB.SQLGetString(SQLdta, 16);
                            // Ordinal 17 is AddressBuilding and 18 is AddressCode, matching the
                            // SELECT order.
                            model.DeliveryAddress.Building = await DB.SQLGetString(SQLdta, 17);
                            model.DeliveryAddress.Code = await DB.SQLGetString(SQLdta, 18);
                            model.SpecialInstruction = await DB.SQLGetString(SQLdta, 19);
                            model.ContactID = await DB.SQLGetId(SQLdta, 20);
                        }
                    }
                }

                //Get products
                if (model.OrderID > 0)
                {
                    // Products load only after the reader and handler are disposed, and only when
                    // a row gave a positive OrderID.
                    model.Products = await OnlineOrderProduct.LoadProducts(model.OrderID);
                }

            }
            catch (Exception E)
            {
                // Logged against the active venue, then rethrown wrapped with a fixed message.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "Could not load Online Order", E);
                throw new Exception("Could not load Online Order", E);
            }
            return model;
        }
        /// <summary>
        /// Writes only the ContactID column for the order, on its own connection and outside any
        /// transaction. Returns true when a row changed. Failures are logged and rethrown with the
        /// same message that Save uses.
        /// </summary>
        static async Task<bool> updateContactID(OnlineOrderModel pModel, int pContactID)
        {
            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLStr = "UPDATE OnlineOrders SET " +
                        " ContactID=@ContactID" +
                        " WHERE OrderID=@OrderID";

                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@OrderID", DbType.Int32, pModel.OrderID, ParameterDirection.Input);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);

                    int nRowsAffected = await DB.ExecuteNonQuery();

                    return nRowsAffected > 0;
                }
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "Could not save Online Order", E);
                throw new Exception("Could not save Online Order", E);
            }
        }
        /// <summary>
        /// Creates an open POS tab for a stored online order and books everything that belongs to
        /// it. Returns the tab name, or an empty string when the order already has an open tab,
        /// another open tab has the same name, or the tab was not saved.
        /// </summary>
        public static async Task<string> ConvertToPOSTable(OnlineOrderModel pModel)
        {
            SdhPosTabModel table = new SdhPosTabModel();
            // Setup and terminal are loaded outside the try, so errors from these two calls are
            // not logged or wrapped here.
            OnlineOrderingSetupModel onlineOrderSetup = await OnlineOrderingSetup.LoadOnlineOrderingExistingSettings();
            SdhTerminalModel terminal = await SdhTerminal.Load(onlineOrderSetup.TerminalID);

            try
            {
                // Thrown inside the try, so it reaches the caller wrapped in the general exception
                // below.
                if (pModel.OrderID <= 0) throw new ArgumentException("Order ID not specified");

                // Stops the same order from being converted twice: an open tab already linked to
                // this order ID ends the call with an empty string.
                if (await DBUtils.Exists("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND OnlineOrderID=" + pModel.OrderID)) return string.Empty;

                table.OnlineOrderID = pModel.OrderID;
                table.OpenTerminalID = terminal.TermNo.Trim();
                // Online orders always open with a single cover and under the setup's responsible
                // employee.
                table.Covers = 1;
                table.UserID = onlineOrderSetup.ResponsibleEmpID;
                // Delivery orders get tab type 4 and the name Delivery. Collection orders get type
                // 3, the name Take Out and the guest's full name as contact details.
                if (pModel.Delivery)
                {
                    table.Name = "Delivery";
                    table.TableTypeID = 4;
                }
                else
                {
                    table.Name = "Take Out";
                    table.TableTypeID = 3;
                    table.TakeOutContactDetails = pModel.FirstName + " " + pModel.LastName;
                }

                //If same table name, do not process
                if (await DBUtils.Exists("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND Name='" + table.Name.Trim() + "'")) return string.Empty;

                // The tab name is fixed per order type, and the name check just above returns
                // early. So only one open Delivery tab and one open Take Out tab can exist at a
                // time, and a second order of the same kind is not converted while the first stays
                // open.
                table = await SdhPosTab.Save(table);

                // Everything below runs only for a saved tab. Each helper writes its own rows with
                // no shared transaction, so a failure part-way leaves the rows already written in
                // place.
                if (table.Saved)
                {
                    //Create Contact
                    SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                    // A new contact model is filled from the order's guest details and marked with
                    // guest consent and personal authorisation.
                    contact.Firstname = pModel.FirstName;
                    contact.Lastname = pModel.LastName;
                    contact.EmailAddress = pModel.EmailAddress;
                    contact.TelNumberCell = pModel.CellNumber;
                    contact.GuestConsent = true;
                    contact.PersonalAuth = true;
                    // When the new model has no positive ContactID, it is flagged as a partner
                    // contact.
                    if (contact.ContactID <= 0) contact.ContactFlag = (byte)ContactFlags.PartnerContact;

                    // Home address fields are filled only when the order carries a country. The
                    // country string is resolved to an ID, and GetAddress joins the street parts.
                    if (!string.IsNullOrEmpty(pModel.DeliveryAddress.Country))
                    {
                        contact.AddressHomeCntryID = SdlCountry.CountryGet(pModel.DeliveryAddress.Country).ID;
                        contact.AddressHomeProv = pModel.DeliveryAddress.Province;
                        contact.AddressHomeCity = pModel.DeliveryAddress.City;
                        contact.AddressHomeAddress = pModel.DeliveryAddress.GetAddress();
                        contact.AddressHomeCode = pModel.DeliveryAddress.Code;
                    }

                    // Saved under the venue's interface user.
                    contact = await SdlContact.Save(contact, SdlCache.ActiveVenueFromDB.InterfaceUserID);
                    if (contact.Saved)
                    {
                        // The contact ID is set on the in-memory model and written to the order
                        // row through updateContactID; its result is not checked.
                        pModel.ContactID = contact.ContactID;
                        await updateContactID(pModel, contact.ContactID);
                    }

                    // A payment is booked now only for orders paid online; the other payment
                    // options book nothing here.
                    if (pModel.PaymentOption == OnlineOrderPaymentOption.Online)
                    {
                        await savePayment(table, onlineOrderSetup, terminal, pModel, (int)EPaymentType.Online);
                    }

                    //Save Tip
                    await addGratuity(table, pModel);

                    //Generate SD Charges for Order
                    await generatePOSCharges(pModel, onlineOrderSetup, terminal, table.PosTabID);

                    // The fee charged comes from the setup's DeliveryFee, not from the fee stored
                    // on the order.
                    if (table.TableTypeID == (int)EPOSTabTypes.Delivery)
                    {
                        //Punt delivery charge
                        await generateDeliveryFee(onlineOrderSetup, terminal, table.PosTabID, onlineOrderSetup.DeliveryFee, onlineOrderSetup.ResponsibleEmpID);
                    }

                    //Save delivery table
                    if (table.TableTypeID == (int)EPOSTabTypes.Delivery)
                    {
                        // Links the contact and the order's special instruction to the tab as its
                        // delivery record. After this, notifications start without being awaited,
                        // so the method goes on without waiting for SMS or email, and their errors
                        // are logged inside sendNotifications.
                        bool deliverySaved = (await PosDelivery.Save(new PosDeliveryModel()
                        {
                            ContactID = contact.ContactID,
                            PosTabID = table.PosTabID,
                            SpecialRequirements = pModel.SpecialInstruction
                        }, SdlCache.ActiveVenueFromDB.InterfaceUserID)).Saved;
                    }

                    //Notification
                    sendNotifications(pModel, onlineOrderSetup, table.Name);

                    //Activity Log
                    await SdlActivityLog.AddActivity("Table : " + table.Name + " - Created", ActivityCategory.Table, table.PosTabID, onlineOrderSetup.ResponsibleEmpID);

                    //Create Note
                    SdlNoteModel note = new SdlNoteModel();
                    // The note starts out assigned to the responsible employee and is due now; a
                    // configured group replaces this below.
                    note.UserID = onlineOrderSetup.ResponsibleEmpID;
                    note.IsReminded = false;
                    note.DueDate = Methods.GetCurrentDate();
                    string prodTxt = string.Empty;
                    // Builds one product name per line. Modifiers and quantities are left out of
                    // the note.
                    foreach (var product in pModel.Products)
                    {
                        prodTxt += SdhProduct.GetProductName(product.ProductID) + "\r\n";
                    }
                    // DateCreated comes from the saved tab. The format mixes 24-hour hours with an
                    // AM/PM designator, so 14:30 prints as 14:30 PM in an English culture.
                    note.Description = $"Table Name : {table.Name}\r\nDate & Time : {table.DateCreated.ToString("dd/MM/yyyy HH:mm tt")}\r\nProducts ordered : {prodTxt}";

                    // With an employee group configured, the note goes to the group and is
                    // completed by whoever finishes it first. UserID -1 is then also passed as the
                    // saving user.
                    if (onlineOrderSetup.GroupID > 0)
                    {
                        note.UserID = -1;
                        note.FirstEmployeeCompletes = true;
                        note.EmployeeGroupID = onlineOrderSetup.GroupID;
                    }


                    note = await SdlNote.Save(note, note.UserID);

                }
            }
            catch (Exception E)
            {
                // Logged with the default log type and an empty message, then rethrown wrapped.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", E);
                throw new Exception("Error saving online order - ConvertToPOSTable", E);
            }

            // Also reached when the tab save failed; a PosTabID of zero or less gives an empty
            // string.
            return table.PosTabID > 0 ? table.Name : string.Empty;

        }
        /// <summary>
        /// Books the order's tip as an expense transaction on the tab. A tip of zero or less books
        /// nothing and counts as success.
        /// </summary>
        static async Task<bool> addGratuity(SdhPosTabModel pTable, OnlineOrderModel pModel)
        {
            if (pModel.TipAmount <= 0) return true;
            try
            {
                decimal amount = pModel.TipAmount;
                SdhTransactionModel tranModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expense);
                tranModel.TransactionType = TransactionTypes.Expense;
                // The comment text is the description of the online order gratuity expense type.
                tranModel.Comments = SdlExpenseType.GetExpenseTypeDescription((int)EExpenseTypes.Online_Order_Gratuity);
                tranModel.TransactionID = -1; // Doesn't exists now
                // -1 leaves levy, payment type and product unset for this expense.
                tranModel.LevyID = tranModel.PaymentTypeID = tranModel.ProductID = -1;
                tranModel.Amount = amount;
                tranModel.ExpenseTypeID = (int)EExpenseTypes.Online_Order_Gratuity;
                tranModel.PosTabID = pTable.PosTabID;

                // Only the first tax entry is applied, and only when it is active; the i == 0
                // check passes over any later entries. Tax is worked out from the tip amount on
                // today's date.
                List<TaxInfo> taxInfoAll = SdhTaxes.GetExpenseTaxInfos((int)EExpenseTypes.Online_Order_Gratuity);
                if (taxInfoAll != null)
                {
                    for (int i = 0; i < taxInfoAll.Count; ++i)
                    {
                        if (i == 0)
                        {
                            if (taxInfoAll[i].mIsActive)
                            {
                                tranModel.Tax1ID = taxInfoAll[i].mTaxID;
                                string msg = tranModel.TaxLabel;
                                bool isLongStay;
                                tranModel.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tranModel.Amount,
                                                                       taxInfoAll[i].mTaxID,
                                                                       tranModel.ProductID,
                                                                       Methods.GetCurrentDate().Date, ref msg,
                                                                       tranModel.Quantity, false, tranModel.RateNameID);
                                tranModel.TaxLabel = msg;
                                tranModel.Tax1Perc = taxInfoAll[i].mPercentage;
                                tranModel.IsLongStay = isLongStay;
                            }
                        }
                    }
                }
                tranModel.CreditCardReference = string.Empty;

                // Saved under the tab's user.
                tranModel = await SdhTransaction.SaveNew(tranModel, -1, -1, -1, -1, true, pTable.UserID);
                return tranModel.Saved;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Books the order total as a sales transaction on the tab, paid with the given payment
        /// type, dated now and flagged as already printed on the setup terminal.
        /// </summary>
        static async Task<bool> savePayment(SdhPosTabModel pTable, OnlineOrderingSetupModel pOnlineOrderSetup, SdhTerminalModel pTerminal, OnlineOrderModel pOnlineOrder, int pPaymentTypeID)
        {
            // generate POS payment 
            try
            {
                SdhTransactionModel tranModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Sales);

                tranModel.Comments = SdlPaymentType.GetPaymentTypeDescription(pPaymentTypeID);

                tranModel.PaymentTypeID = pPaymentTypeID;
                tranModel.CashChangeAmount = 0;
                tranModel.PosTabID = pTable.PosTabID;
                tranModel.DateEffective = Methods.GetCurrentDate();
                tranModel.IsPOSPrinted = true;
                tranModel.POSTerminalID = pTerminal.TermNo;
                tranModel.CreditCardReference = string.Empty;

                decimal amount = pOnlineOrder.Total;
                // Payments are stored as negative amounts, so a total of 150.00 becomes -150.00. A
                // zero or negative total is stored unchanged.
                if (amount > 0.0m)
                {
                    tranModel.Amount = -1M * amount;
                }
                else
                {
                    tranModel.Amount = amount;
                }

                // The payment type ID is passed to SaveNew as well as being set on the model.
                tranModel = await SdhTransaction.SaveNew(tranModel, -1, -1, -1, tranModel.PaymentTypeID, true, pTable.UserID);
                return tranModel.Saved;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Charges every ordered product to the tab under the setup's rate name. Whether that rate
        /// is a package is worked out once for all products.
        /// </summary>
        static async Task generatePOSCharges(OnlineOrderModel pModel, OnlineOrderingSetupModel pOnlineOrderSetup, SdhTerminalModel pTerminal, int pPosTabID)
        {
            bool isPackageRate = SdhRateName.IsPackage(pOnlineOrderSetup.RateNameID);
            foreach (var orderProduct in pModel.Products)
            {
                int storageID = -1;
                // The product's type ID serves as its category, both for the storage lookup and
                // for the charge.
                int categoryID = SdhProduct.GetProductTypeID(orderProduct.ProductID);

                // Looks up the terminal's storage area for the category; storageID stays -1 unless
                // a matching entry has a positive StorageAreaID.
                var catStorage = pTerminal.CategoryStoragePrinterList.FirstOrDefault(a => a.CategoryID == categoryID);
                if (catStorage.StorageAreaID > 0) storageID = catStorage.StorageAreaID;

                // Price and quantity come from the online order line, not from the product record.
                // The two -1 arguments mark this as a top-level charge with no parent modifier.
                await chargePOSProduct(SdhProduct.GetProduct(orderProduct.ProductID), orderProduct.SpecialInstruction, orderProduct.Modifiers, orderProduct.Quantity,
                     orderProduct.Price, storageID, -1, -1, categoryID, pPosTabID, isPackageRate, pOnlineOrderSetup.RateNameID, pOnlineOrderSetup.ResponsibleEmpID, pOnlineOrderSetup,
                     pTerminal);
            }
        }
        /// <summary>
        /// Books one sales transaction for a product, then books each product-backed modifier as
        /// its own transaction linked to it. Modifier charges are made with an empty modifier list,
        /// so the recursion goes only one level deep.
        /// </summary>
        static async Task chargePOSProduct(SdhProductModel prod, string pProcessMessage, List<int> pModifiersIDs, decimal pQuantity,
            decimal pPrice, int pStorageAreaID, int pModifierProdID, int pModifierTranID, int pCategoryID, int pPosTabID,
            bool pIsPackage, int pRateNameID, int pUserID, OnlineOrderingSetupModel pOnlineOrderSetup, SdhTerminalModel pTerminal, int pModifierID = -1)
        {
            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Sales);

            tran.POSComment = "";

            List<SdhTransactionModel> trans = null;

            // POSComment collects only the modifiers that have no product of their own, as text
            // lines.
            tran.POSComment += addSellingOption(prod, pStorageAreaID, prod.IsRecipe, -1, pModifiersIDs);
            if (tran.POSComment.Trim().Length > 0)
            {
                // Takes the whole trimmed string, so the result is just the trimmed comment.
                tran.POSComment = tran.POSComment.Trim().Substring(0, tran.POSComment.Trim().Length);
            }

            // Quantity is stored as a short and forced to 1 when zero or negative, while Amount
            // below multiplies by the value as passed. Price 25 with quantity 2 gives Amount 50;
            // price 25 with quantity 0 gives Quantity 1 and Amount 0.
            tran.Quantity = (short)(pQuantity <= 0 ? 1 : pQuantity);
            tran.ProcessMessage = pProcessMessage;
            // A negative price charges nothing.
            tran.Amount = pPrice < 0 ? 0 : pPrice * pQuantity;
            tran.ProductID = prod.ProductID;
            // CategoryID comes from the product's type, and it also selects the tax infos below.
            tran.CategoryID = prod.ProductTypeID;

            // A modifier charge gets a single-star comment naming its selling option, or the
            // product description when the option ID is not in the cache. The quantity argument is
            // 0, so no count prefix is added.
            if (pModifierProdID > 0)
            {
                var so = SdlCache.SellingOptions.FirstOrDefault(a => a.CommentID == pModifierID);
                tran.Comments = buildModifierStr(0, so != null ? so.Comment : prod.Description, SdhProduct.GetProductName(pModifierProdID), true);
            }
            else
            {
                tran.Comments = prod.Description;
            }
            // Links a modifier charge to its parent transaction; top-level products pass -1.
            tran.Modifier_TransactionID = pModifierTranID;

            // Tax follows the same rule as the tip: only the first entry, and only when it is
            // active.
            List<TaxInfo> taxInfoAll =
                    await SdhTaxes.GetTaxInfos(tran.CategoryID, -1, false);
            if (taxInfoAll != null)
            {
                for (int i = 0; i < taxInfoAll.Count; ++i)
                {

                    if (i == 0)
                    {
                        if (taxInfoAll[i].mIsActive)
                        {
                            tran.Tax1ID = taxInfoAll[i].mTaxID;
                            string msg = tran.TaxLabel;
                            bool isLongStay;
                            tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount,
                                                              taxInfoAll[i].mTaxID,
                                                              tran.ProductID,
                                                              Methods.GetCurrentDate().Date, ref msg,
                                                              tran.Quantity, false, tran.RateNameID);
                            tran.TaxLabel = msg;

                            tran.Tax1Perc = taxInfoAll[i].mPercentage;
                            tran.IsLongStay = isLongStay;
                        }
                    }
                }
            }

            tran.PosTabID = pPosTabID;
            tran.IsPOSPrinted = false;

            // A package rate is stored as PackageID and any other rate as RateNameID, never both.
            if (pIsPackage)
            {
                tran.PackageID = pRateNameID;
            }
            else
            {
                tran.RateNameID = pRateNameID;
            }

            tran.POSTerminalID = pTerminal.TermNo;
            tran.StorageAreaID = pStorageAreaID;
            // The charge is marked as not stock-updated and excluded from stock.
            tran.StockUpdated = false;
            tran.StockExcluded = true;
            tran.CreditCardReference = string.Empty;

            // The product ID is passed to SaveNew alongside the model.
            tran = await SdhTransaction.SaveNew(tran, -1, -1, prod.ProductID, -1, true, pUserID);

            if (tran.Saved)
            {
                // Modifiers are booked only after the parent is saved, because each one needs the
                // parent's TransactionID.
                if (pModifiersIDs.Count > 0)
                {
                    foreach (int modifierID in pModifiersIDs)
                    {
                        SellingOptionsModel so = SdlCache.SellingOptions.Find(S => S.CommentID == modifierID);
                        // Only modifiers linked to a product are charged here; those with a
                        // negative ProductID went into POSComment instead. Quantity scales with
                        // the parent, so an option quantity of 2 on 3 ordered items charges 6 at
                        // the option price.
                        if (so.ProductID >= 0)
                        {
                            var prodModifier = SdhProduct.GetProduct(so.ProductID);
                            await chargePOSProduct(prodModifier, string.Empty, new List<int>(), so.Quantity * pQuantity, so.Price, pStorageAreaID,
                                prodModifier.ProductID, tran.TransactionID, -1, pPosTabID, pIsPackage, pRateNameID, pUserID, pOnlineOrderSetup, pTerminal,
                                so.CommentID);
                        }
                    }
                }

                if (trans != null && trans.Count > 0) //have modifier expenses
                {
                    for (int i = 0; i < trans.Count; i++)
                    {
                        var Tran = trans[i];
                        Tran.ModifierExpenseTranID = tran.TransactionID; //set modifier expense to modifier transaction

                        await SdhTransaction.SaveNew(Tran,
                        -1, -1, -1, -1, true, pUserID);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the requested modifier IDs into comment lines for active selling options that have
        /// no product of their own. Returns an empty string when the product is missing or has no
        /// selling options.
        /// </summary>
        static string addSellingOption(SdhProductModel prod, int pStorageAreaID, bool pIsRecipe, int pRoomProductID, List<int> pModifiers)
        {
            if (prod == null)
                return "";

            if (prod.SellingOptions == null)
                return "";

            // The product's own option list only decides whether matching happens; the matching
            // itself runs against the cached venue-wide list.
            if (prod.SellingOptions.Count <= 0)
                return "";

            string modifiersStr = "";

            foreach (int modifierID in pModifiers)
            {
                foreach (var sellingOption in SdlCache.SellingOptions)
                {
                    // The first active, product-less option with the same CommentID wins. An ID
                    // with no match adds nothing.
                    if (sellingOption.IsActive && sellingOption.ProductID < 0) //add only modifiers that does not have product
                    {
                        if (modifierID == sellingOption.CommentID)
                        {
                            modifiersStr += buildModifierStr(sellingOption.Quantity, sellingOption.Comment, prod.Name);
                            break;
                        }
                    }
                }
            }

            return modifiersStr;
        }
        /// <summary>
        /// Builds one line per modifier: a single star for options with a product, two stars
        /// otherwise, and a count prefix only when the quantity is above zero. Quantity 2 with the
        /// text Extra sauce and no product gives **2 X Extra sauce followed by a newline.
        /// </summary>
        static string buildModifierStr(decimal pQty, string pModifierText, string pProductName, bool pModifierHasProductID = false)
        {
            return (pModifierHasProductID ? "*" : "**") + (pQty > 0 ? pQty.ToString() + " X " : "") + pModifierText + "\n";
        }
        /// <summary>
        /// Books the delivery fee as one unit of the default delivery-fee product in the sales
        /// category on the tab, dated now and flagged as printed. The saved result is not returned.
        /// </summary>
        static async Task generateDeliveryFee(OnlineOrderingSetupModel pOnlineOrderSetup, SdhTerminalModel pTerminal, int pPosTabID, decimal pDeliveryFee, int pUserID)
        {
            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Sales);
            tran.Quantity = 1;
            tran.Amount = pDeliveryFee;
            tran.ProductID = (int)EPOSDefaultProducts.Delivery_Fee;
            tran.CategoryID = (int)EProdCategories.Sales;
            tran.PosTabID = pPosTabID;
            tran.DateEffective = Methods.GetCurrentDate();
            tran.IsPOSPrinted = true;
            tran.POSTerminalID = pTerminal.TermNo;
            tran.CreditCardReference = string.Empty;
            tran = await SdhTransaction.SaveNew(tran, -1, -1, tran.ProductID, -1, true, pUserID);
        }
        /// <summary>
        /// Sends the SMS messages first, then a detailed email to the guest and an email to the
        /// venue's notification address. Any exception is logged and turns into false; email
        /// failures are already caught inside sendEmailNotification.
        /// </summary>
        static async Task<bool> sendNotifications(OnlineOrderModel pModel, OnlineOrderingSetupModel pOnlineOrderSetup, string pTableName)
        {
            try
            {
                await sendSMSNotification(pModel, pOnlineOrderSetup, pOnlineOrderSetup.ResponsibleEmpID, pOnlineOrderSetup.SMSNotificationNumber, pTableName);

                string emailAddress = pModel.EmailAddress;
                string subject = $"Online Order - {pTableName}";
                // The guest email always uses the detailed text, whatever the setup's SMS detail
                // setting.
                string body = await getGuestNotificationMessage(pModel, true, pTableName);
                await sendEmailNotification(emailAddress, string.Empty, subject, body);

                // The venue email is also built with the detailed text.
                await sendEmailNotification(pOnlineOrderSetup.EmailNotificationAddress, string.Empty, $"Online Order - {pTableName}", getVenueNotificationMessage(pModel, true, pTableName));
                return true;
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), string.Empty, E);
                return false;
            }
        }
        /// <summary>
        /// Texts the guest and then the venue's notification number, but only when the venue allows
        /// the SMS web service. One message object is reused: the venue send replaces its
        /// recipients and text, so the guest send has to come first.
        /// </summary>
        static async Task<bool> sendSMSNotification(OnlineOrderModel pModel, OnlineOrderingSetupModel pOnlineOrderSetup, int pUserID, string pVenueNumber, string pTableName)
        {
            bool returnValue = false;
            if (!SdlCache.ActiveVenue.AllowSMSWebservice) return returnValue;

            string guestName = pModel.FirstName + " " + pModel.LastName;
            SMSModel message = new SMSModel();

            message.customerIDField = "Lordalia CRM";
            message.senderEMailField = "sms-sender@example.com";
            message.passwordField = "<SMS_PASSWORD>";
            message.appNameField = "Lordalia CRM";
            message.appVersionField = "1.0";
            message.appBuildField = "199";
            message.senderNameField = "Online Order";
            message.senderIDField = "";
            message.sMSCIDField = "";
            message.typeField = SMSModel.MessageTypeModel.TEXT;
            // The level of detail follows the setup's SMSNotificationDetailed flag.
            message.dataField = await getGuestNotificationMessage(pModel, pOnlineOrderSetup.SMSNotificationDetailed, pTableName);
            message.dataHeaderField = "";
            message.dataEncodingField = "A";
            message.dataClassField = "1";
            message.tTLField = 6;
            message.toSendDateField.Add(new TimeSpan(0));

            // The guest is texted only when both a cell number and a first name are present.
            if (!string.IsNullOrEmpty(pModel.CellNumber))
            {
                if (!string.IsNullOrEmpty(pModel.FirstName))
                {
                    List<SMSModel.RecipientModel> recipients = new List<SMSModel.RecipientModel>()
                    {
                        new SMSModel.RecipientModel
                        {
                            nameField = guestName,
                            mobileField = pModel.CellNumber,
                            seq_NoField = 1
                        }
                    };

                    message.recipientField = recipients;
                    await GuestOnlineAccount.SendSMS(message, pUserID, guestName, pModel.CellNumber);
                }
            }
            // The venue is texted whenever a notification number is set, whether or not the guest
            // was texted.
            if (!string.IsNullOrEmpty(pVenueNumber))
            {
                List<SMSModel.RecipientModel> recipients = new List<SMSModel.RecipientModel>()
                    {
                        new SMSModel.RecipientModel
                        {
                            nameField = SdlCache.ActiveVenue.Name,
                            mobileField = pVenueNumber,
                            seq_NoField = 1
                        }
                    };

                message.recipientField = recipients;
                message.dataField = getVenueNotificationMessage(pModel, pOnlineOrderSetup.SMSNotificationDetailed, pTableName);
                await GuestOnlineAccount.SendSMS(message, pUserID, SdlCache.ActiveVenue.Name, pVenueNumber);
            }
            return returnValue;
        }
        /// <summary>
        /// Posts one email to the base API's send endpoint. Returns false for an empty address or
        /// any failure, and failures are logged instead of thrown.
        /// </summary>
        static async Task<bool> sendEmailNotification(string pToEmail, string pFrom, string pSubject, string pBody)
        {
            if (string.IsNullOrEmpty(pToEmail)) return false;

            bool returnValue = false;
            try
            {
                string[] toAdds = new List<string>() { pToEmail }.ToArray();

                OnlineMailModel.MailAttributes mailAttributes = new OnlineMailModel.MailAttributes();
                mailAttributes.ToAddresses.Add(new OnlineMailModel.Address() { EmailAddress = toAdds[0] });
                mailAttributes.IsBodyHtml = true;
                mailAttributes.Subject = pSubject;
                // The body is sent as HTML, so plain newlines become line breaks.
                mailAttributes.Body = pBody.Replace("\n", "<br/>");
                // The sender name is the venue; the address is whatever pFrom holds, which the
                // callers here pass as empty.
                mailAttributes.Sender = new OnlineMailModel.Address() { Name = SdlCache.ActiveVenue.Name, EmailAddress = pFrom };

                mailAttributes.VenueID = SdlCache.ActiveVenue.VenueID;

                var response = await new CommunicationWrapper(APIs.Base).PostAsync<OnlineMailModel.SendResponse>("/Utility/SendEmail", mailAttributes);

                // An unsuccessful response is thrown so it goes through the same logging path as
                // transport errors.
                if (!response.Success)
                {
                    throw new Exception(response.ErrorMessage);
                }
                returnValue = response.Success;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), string.Empty, e);
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// Builds the guest text: a greeting, a receipt line with the setup's display name and
        /// delivery or collection, the table name as reference, optional details, then the total.
        /// </summary>
        static async Task<string> getGuestNotificationMessage(OnlineOrderModel pModel, bool pDetailed, string pTableName)
        {
            var messageText = new StringBuilder();
            string guestName = pModel.FirstName + " " + pModel.LastName;

            messageText.AppendLine("Dear " + guestName);
            messageText.AppendLine();
            messageText.AppendLine("Your online order has been received at " + await OnlineOrderingSetup.LoadSetupDisplayName() + " for " + (pModel.Delivery ? "delivery" : "collection"));
            messageText.AppendLine("Reference - " + pTableName);
            messageText.AppendLine();

            if (pDetailed)
            {
                if (pModel.Delivery)
                {
                    messageText.AppendLine("Delivery Address : " + pModel.DeliveryAddress.GetAddress());
                }

                // The label ends its own line, so the chosen option text starts on the next line.
                // An option outside these four adds nothing.
                messageText.AppendLine("Payment Option : ");
                switch (pModel.PaymentOption)
                {
                    case OnlineOrderPaymentOption.Online:
                        messageText.Append("Online Payment");
                        break;
                    case OnlineOrderPaymentOption.CardOnDelivery:
                        messageText.Append("Card On Delivery");
                        break;
                    case OnlineOrderPaymentOption.CashOnDelivery:
                        messageText.Append("Cash On Delivery");
                        break;
                    case OnlineOrderPaymentOption.PaymentOnCollection:
                        messageText.Append("Payment On Collection");
                        break;
                }
                messageText.AppendLine();
                messageText.AppendLine("Order Details : ");

                addProductsListToMessage(pModel, ref messageText);

                messageText.AppendLine();
                if (pModel.Delivery)
                {
                    // Amounts use the format ##,###0.00 after the venue's currency symbol, so
                    // 1234.5 shows as 1,234.50 in a culture with comma grouping.
                    messageText.AppendLine("Delivery Fee : " + SdlCache.ActiveVenue.CurrencySymbol + pModel.DeliveryFee.ToString("##,###0.00"));
                }
            }

            // The total is included whether or not details were requested.
            messageText.AppendLine("Total : " + SdlCache.ActiveVenue.CurrencySymbol + pModel.Total.ToString("##,###0.00"));

            return messageText.ToString();
        }
        /// <summary>
        /// Builds the venue text, which always carries the guest's name, cell number, email and
        /// payment option. Products and delivery fee are added only when detailed, and the total
        /// always.
        /// </summary>
        static string getVenueNotificationMessage(OnlineOrderModel pModel, bool pDetailed, string pTableName)
        {
            StringBuilder messageText = new StringBuilder();
            string guestName = pModel.FirstName + " " + pModel.LastName;

            messageText.AppendLine("Online order has been placed for " + (pModel.Delivery ? "delivery" : "collection"));
            messageText.AppendLine("Reference - " + pTableName);
            messageText.AppendLine();

            messageText.AppendLine("Name : " + guestName);
            messageText.AppendLine("Cell Number : " + pModel.CellNumber);
            messageText.AppendLine("EmailAddress : " + pModel.EmailAddress);
            if (pModel.Delivery)
            {
                messageText.AppendLine("Delivery Address : " + pModel.DeliveryAddress.GetAddress());
            }

            messageText.AppendLine("Payment Option : ");
            switch (pModel.PaymentOption)
            {
                case OnlineOrderPaymentOption.Online:
                    messageText.Append("Online Payment");
                    break;
                case OnlineOrderPaymentOption.CardOnDelivery:
                    messageText.Append("Card On Delivery");
                    break;
                case OnlineOrderPaymentOption.CashOnDelivery:
                    messageText.Append("Cash On Delivery");
                    break;
                case OnlineOrderPaymentOption.PaymentOnCollection:
                    messageText.Append("Payment On Collection");
                    break;
            }

            // The AppendLine here also ends the payment option line.
            if (pDetailed)
            {
                messageText.AppendLine();
                messageText.AppendLine("Order Details : ");

                addProductsListToMessage(pModel, ref messageText);

                messageText.AppendLine();
                if (pModel.Delivery)
                {
                    messageText.AppendLine("Delivery Fee : " + SdlCache.ActiveVenue.CurrencySymbol + pModel.DeliveryFee.ToString("##,###0.00"));
                }
            }

            messageText.AppendLine("Total : " + SdlCache.ActiveVenue.CurrencySymbol + pModel.Total.ToString("##,###0.00"));

            return messageText.ToString();
        }
        /// <summary>
        /// Appends one line per product with its quantity, name and unit price, followed by one
        /// starred line for each matching selling option.
        /// </summary>
        static void addProductsListToMessage(OnlineOrderModel pModel, ref StringBuilder pStringBuilder)
        {
            foreach (var product in pModel.Products)
            {
                pStringBuilder.AppendLine(product.Quantity + " x " + SdhProduct.GetProductName(product.ProductID) + " " + SdlCache.ActiveVenue.CurrencySymbol +
                    product.Price.ToString("##,###0.00"));
                if (product.Modifiers.Count > 0)
                {
                    foreach (int modifierID in product.Modifiers)
                    {
                        foreach (var sellingOption in SdlCache.SellingOptions)
                        {
                            if (sellingOption.CommentID == modifierID)
                            {
                                // Every cached option with the ID is listed, since there is no
                                // break after a match. The count shown is the option quantity
                                // times the product quantity, so 1 per item on 3 items prints 3,
                                // while the price shown is the option's unit price.
                                pStringBuilder.AppendLine("*" + (sellingOption.Quantity * (decimal)product.Quantity) + " x " + sellingOption.Comment + " " + SdlCache.ActiveVenue.CurrencySymbol +
                                    sellingOption.Price.ToString("##,###0.00"));
                            }
                        }
                    }
                }
            }
        }
    }
}
