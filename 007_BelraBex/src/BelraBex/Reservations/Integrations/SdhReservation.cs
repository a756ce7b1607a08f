/*
 * Finds reservations whose charges have not been put on an active invoice, and builds reservation
 * and contact records for a check-in. GetUnInvoicedCheckedOutReservations builds one SQL query
 * from the status flags and the active venue's AllowCheckOutWithoutInvoice setting, then reads it
 * into a list keyed by folio, or returns only the count. SaveAsync takes the next reservation ID
 * from Counters and resolves each check-in contact, either loading it by ID or filling a blank
 * model. It maps each contact and overwrites it through ContactCopyIn, then fills a Reservation
 * from the first contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using DatabaseHandlers;
using Infrastructure.Common.Structs;

namespace BelraBex
{
	public partial class SdhReservation
	{
		/// <summary>
		/// Returns a boxed int when pDoCount is true, otherwise a
		/// List&lt;UnInvoicedCheckedOutReservations&gt;, so callers must check which type they got.
		/// If all three status flags are false, no query runs and the result is an empty list or 0.
		/// </summary>
		public async Task<Object> GetUnInvoicedCheckedOutReservations(DateTime pStartDate, bool pInclInHouse, bool pInclActiveOut, bool pInclCheckedOut, bool pDoCount)
		{
			List<UnInvoicedCheckedOutReservations> vReservations = new List<UnInvoicedCheckedOutReservations>();
			List<int>                              vFolios = new List<int>();

			// A start date equal to SqlDateTime.MinValue is treated like DateTime.MinValue, so no
			// departure-date filter is added for it.
			if (pStartDate != DateTime.MinValue && (System.Data.SqlTypes.SqlDateTime)pStartDate == System.Data.SqlTypes.SqlDateTime.MinValue) {
				pStartDate = DateTime.MinValue;
			}

			if (pInclInHouse || pInclActiveOut || pInclCheckedOut) {
				// The reader uses column ordinals 0 to 8, so their order here must match the
				// SQLGet calls below. Column 7 sums the reservation's non-cancelled transactions
				// that are not on an uncancelled invoice, limited by the status condition.
				string vSql = "SELECT SdReservations.ReservationID" +
								",(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)" +
								",CASE WHEN (SdReservations.Agent_AccountID IS NOT NULL AND SdReservations.Agent_AccountID > 0) THEN A.Name + ' (' + C.Firstname + ' ' + C.Lastname + ')'" +
                                "  ELSE  (C.Firstname + ' ' + C.Lastname) END" +
                                ",SdReservations.GroupName" +
								",SdReservations.DateArrival" +
								",SdReservations.DateDepart" +
								",SdReservations.ReservationStatusID" +
								",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IS NOT NULL AND T.ReservationID=SdReservations.ReservationID AND T.TransactionID NOT IN (SELECT SX.TransactionID FROM SxInvoiceTransaction SX WITH (NOLOCK) WHERE SX.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (ReservationstatusID=" + (int)SdlReservationStatus.CheckedOut + " OR ReservationStatusID=" + (int)SdlReservationStatus.InHouse + ")) AS TotalUninvoicedBalance" +
                                ",SdReservations.Agent_AccountID";
						// The inner join on SdTransactions keeps only reservations with at least
						// one charge that is not cancelled, not an expense or payment, and not
						// linked to an uncancelled invoice. The account join matches any of three
						// account IDs, so one reservation can yield several rows.
						vSql += " FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON SdReservations.ContactID=C.ContactID LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON SdReservations.Agent_AccountID=A.AccountID OR SdReservations.Other_AccountID=A.AccountID OR SdReservations.Agent2_AccountID=A.AccountID WHERE SdTransactions.Cancel_TransactionID IS NULL AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND SdTransactions.ReservationID IS NOT NULL AND NOT EXISTS (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID)";
				if (pStartDate != DateTime.MinValue) {
					// Only the date part is bound to @Date, so a reservation qualifies only if it
					// departs before midnight at the start of that day.
					vSql += " AND SdReservations.DateDepart < @Date";
				}
                // When the venue allows check-out without an invoice, Complete is added only in
                // the branch where pInclCheckedOut is the sole flag. Example: ActiveOut true,
                // InHouse false, no such venue setting, CheckedOut true gives " AND
                // (ReservationstatusID=CheckedOut OR ReservationStatusID=Complete)".
                string vSqlSearch = string.Empty;
			    if (pInclActiveOut) {
			        if (pInclInHouse) {
			            if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice) {
			                vSqlSearch += " AND (ReservationstatusID=" + (int) SdlReservationStatus.CheckedOut + " OR ReservationStatusID=" + (int) SdlReservationStatus.InHouse + ")";
						} else {
			                vSqlSearch += " AND (ReservationstatusID=" + (int) SdlReservationStatus.CheckedOut + " OR ReservationStatusID=" + (int) SdlReservationStatus.InHouse + (pInclCheckedOut ? " OR ReservationStatusID=" + (int) SdlReservationStatus.Complete + ")" : ")");
			            }
			        } else {
			            if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice) {                            
			                vSqlSearch += " AND ReservationstatusID=" + (int)SdlReservationStatus.CheckedOut;
			            } else {
			                vSqlSearch += " AND (ReservationstatusID=" + (int)SdlReservationStatus.CheckedOut + (pInclCheckedOut ? " OR ReservationStatusID=" + (int)SdlReservationStatus.Complete + ")" : ")");
			            }
			    	}
			    } else {
			        if (pInclInHouse) {
			            if (SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice) {
			                vSqlSearch += " AND ReservationstatusID=" + (int)SdlReservationStatus.InHouse;			                
			            } else {
			                vSqlSearch += " AND (ReservationstatusID=" + (int)SdlReservationStatus.InHouse + (pInclCheckedOut ? " OR ReservationStatusID=" + (int)SdlReservationStatus.Complete + ")" : ")");
			            }                        
			        } else if (pInclCheckedOut) {			            
			            vSqlSearch += " AND ReservationstatusID=" + (int)SdlReservationStatus.Complete;
			        }
			    }

                vSql += vSqlSearch;

                // Grouping collapses the one-row-per-transaction join to one row per reservation
                // and account name.
                vSql += " GROUP BY SdReservations.ReservationID, SdReservations.ProductID, A.Name, C.Firstname, C.Lastname, SdReservations.GroupName, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ReservationStatusID, SdReservations.Agent_AccountID";
				vSql += " ORDER BY SdReservations.ReservationID";
				try {
					using (DatabaseHandlers.DatabaseInterface.IDatabase vDB = DatabaseHandler.GetDatabaseHandler(Base.pConnectionInformation)) {
						vDB.CreateCommand(vSql);
						vDB.SetCommandTimeout(0);
						if (pStartDate != DateTime.MinValue) {
							vDB.AddParameter("@Date", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
						}
						using (System.Data.Common.DbDataReader vDR = await vDB.ExecuteReader(true)) {
							while (await vDR.ReadAsync()) {
								UnInvoicedCheckedOutReservations vUnCl = new UnInvoicedCheckedOutReservations();
								// Folio is the ReservationID from column 0.
								vUnCl.Folio = await vDB.SQLGetId(vDR, 0);
								vUnCl.Room = await vDB.SQLGetString(vDR, 1);
								vUnCl.GuestName = await vDB.SQLGetString(vDR, 2);
                                vUnCl.GroupName = await vDB.SQLGetString(vDR, 3);
                                vUnCl.ArrivalDate = await vDB.SQLGetDateTime(vDR, 4);
								vUnCl.DepartureDate = await vDB.SQLGetDateTime(vDR, 5);                                
								vUnCl.ReservationStatusID = await vDB.SQLGetId(vDR, 6);
								vUnCl.Amount = await vDB.SQLGetDecimal(vDR, 7);
								vUnCl.AgentAccountID = await vDB.SQLGetId(vDR, 8);
								// Column 6 is read a second time to look up the status
								// description.
								int vStatusId = await vDB.SQLGetId(vDR, 6);
								vUnCl.ReservationStatus = SdlReservationStatus.GetReservationStatus(vStatusId).Description;								

								UnInvoicedCheckedOutReservations vUnClS = vUnCl;
								// Only the first row per folio is kept, which removes extra rows
								// from the multi-account join. When the venue allows check-out
								// without an invoice, rows with a zero uninvoiced amount are left
								// out.
								if (!vFolios.Contains(vUnClS.Folio)) {
									if (!SdlCache.ActiveVenue.AllowCheckOutWithoutInvoice || vUnClS.Amount != 0) {
										vFolios.Add(vUnClS.Folio);
										vReservations.Add(vUnClS);
									}
								}
							}
						}
					}
				} catch (Exception ex) {
					// Any failure in the query or the read is wrapped, and the original exception
					// is kept as InnerException.
					throw new Exception("Could not Get UnInvoicedCheckedOut Reservations", ex);
				}
			}

			if (pDoCount) {
				return vReservations.Count();
			}
			return vReservations;
		}
        
	    /// <summary>
	    /// Takes the next reservation ID, then turns each model contact into a Contact. The first
	    /// contact supplies the contact, product and arrival and departure times for the
	    /// Reservation. The model is returned as passed in.
	    /// </summary>
	    public async Task<SdhReservationModel> SaveAsync(SdhReservationModel pModel, DatabaseHandlers.DatabaseInterface.IDatabase DB, System.Data.Common.DbTransaction pDBTran, int pActiveUserID)
		{
            using (Counters vCountersReservation = new Counters())
	        {
	            // The counter value is cast to int.
	            int vReservationID = (int) vCountersReservation.GetCounterID(SdlCounters.SdReservationID);
	            
                List<Contact> vContacts = new List<Contact>();
	            foreach (CheckedInReservationContacts m in pModel.Contacts)
	            {
	                SdlContactModel vContactModel = null;
	                // A positive ContactID loads the stored contact through the given database and
	                // transaction. Any other value gets a model loaded with ID -1, and its address
	                // and name fields are then filled from the check-in row.
	                if (m.ContactID > 0) {
						vContactModel = await Task.Run(() => ServicesUtil.LoadHandler().GetContactParentModelAsync(m.ContactID, DB, pDBTran));
	                }
	                else {
	                    // we have a new contact here
						vContactModel = await Task.Run(() => ServicesUtil.LoadHandler().GetContactModelAsync(-1, DB, pDBTran));	                
	                    vContactModel.Address = m.Address;
	                    vContactModel.City = m.City;
	                    vContactModel.Country = m.CountryName;
	                    vContactModel.Email = m.Email;
	                    vContactModel.Firstname = m.FirstName;
	                    vContactModel.Lastname = m.LastName;
	                    vContactModel.Language = m.LanguageDescription;
	                    vContactModel.PhoneMobile = m.PhoneMobile;
	                    vContactModel.Postcode = m.Postcode;
	                    vContactModel.State = m.StateName;
					}

	                Contact vContact = Mapper.Mapper.Map(vContactModel);
	                // The mapped contact is then overwritten with the check-in values, so these
	                // take precedence over the loaded data.
	                ContactCopyIn(ref vContact, m);
	                vContacts.Add(vContact);
	            }
	        
                Reservation vReservation   = new Reservation();   
	            vReservation.Balance       = 0M;
                vReservation.CompanyID     = pModel.CompanyID;
	            // pModel.Contacts must hold at least one entry, or indexing vContacts[0] throws.
	            vReservation.ContactID     = vContacts[0].ContactID;
                // The date comes from the transaction date and the time of day from the contact.
                // For example, a transaction on any day with an arrival at 14:00 gives that day at
                // 14:00.
                vReservation.DateArrival   = pModel.TransactionDate.Date.Add(vContacts[0].Arrival.TimeOfDay);
                vReservation.DateDepart    = pModel.TransactionDate.Date.Add(vContacts[0].Departure.TimeOfDay);
                vReservation.DateEnd       = DateTime.MinValue;
                vReservation.DateStart     = DateTime.MinValue;
                vReservation.ProductID     = vContacts[0].ProductID;
                vReservation.ReservationID = vReservationID;
                vReservation.VenueID       = pModel.VenueID;
                                
				// The product is read from the cache to supply its product group ID.
				SdlProduct vProduct = SdlCache.Products.Get(vReservation.ProductID);
				
                vReservation.ProductGroupID      = vProduct.ProductGroupID;
	            vReservation.Group               = pModel.GroupName;
                // A reservation built here always starts with the InHouse status.
                vReservation.ReservationStatusID = (int)SdlReservationStatus.InHouse;		       
                return pModel; 
	        } // end using
            
        }     
        
	    /// <summary>
	    /// Copies the check-in row onto the contact field by field. AgeBands, AttendingBands,
	    /// Interests and Email must be non-null, because they are trimmed.
	    /// </summary>
	    private void ContactCopyIn(ref Contact pContactForUpdate, CheckedInReservationContacts pCheckedInReservationContactsForData) {            
            pContactForUpdate.Address = pCheckedInReservationContactsForData.Address;
            // TrimEnd removes trailing commas from the comma-separated lists, so "2,5," becomes
            // "2,5".
            pContactForUpdate.AgeBands = pCheckedInReservationContactsForData.AgeBands.TrimEnd(',');
            pContactForUpdate.Arrival = pCheckedInReservationContactsForData.Arrival;
            pContactForUpdate.AttendingBands = pCheckedInReservationContactsForData.AttendingBands.TrimEnd(',');
            pContactForUpdate.City = pCheckedInReservationContactsForData.City;
            // The check-in Note is stored as the contact's Comment, and Title as Salutation.
            pContactForUpdate.Comment = pCheckedInReservationContactsForData.Note;            
            pContactForUpdate.CountryID = pCheckedInReservationContactsForData.CountryID;
            pContactForUpdate.Department = pCheckedInReservationContactsForData.Department;
            pContactForUpdate.Departure = pCheckedInReservationContactsForData.Departure;
	        // Email is trimmed of surrounding whitespace, and the other strings are copied
	        // unchanged.
	        pContactForUpdate.Email = pCheckedInReservationContactsForData.Email.Trim();
            pContactForUpdate.Firstname = pCheckedInReservationContactsForData.FirstName;
            pContactForUpdate.Interests = pCheckedInReservationContactsForData.Interests.TrimEnd(',');
            pContactForUpdate.LanguageID = pCheckedInReservationContactsForData.LanguageID;
            pContactForUpdate.Lastname = pCheckedInReservationContactsForData.LastName;
            pContactForUpdate.NationalityID = pCheckedInReservationContactsForData.NationalityID;
            pContactForUpdate.PhoneMobile = pCheckedInReservationContactsForData.PhoneMobile;
            pContactForUpdate.Postcode = pCheckedInReservationContactsForData.Postcode;
	        pContactForUpdate.ProductID = pCheckedInReservationContactsForData.ProductID;
            pContactForUpdate.Salutation = pCheckedInReservationContactsForData.Title;            
            pContactForUpdate.StateID = pCheckedInReservationContactsForData.StateID;            
        }

	    public SdhReservation() { }
	}
}
