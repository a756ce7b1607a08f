/*
 * Builds and runs the SQL behind a generic lookup-table setup screen. DoDataTablesSetup turns a
 * table type and option number into a table name, an ID column, one or two display columns, a
 * caption and a filter. LoadTableSetupList turns those into a SELECT and reads each row into a
 * TableSetupStruct. GetTableInfo holds a second, smaller map of the same options that the delete,
 * duplicate-check and save paths use, so both maps must be changed together when an option is
 * added. Deletes are soft: IsActive is updated inside a transaction, and SdlCache is reset
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Utils;
using static BelraBex.SdlSequence;
using TableSetupStruct = Infrastructure.Common.Structs.TableSetupStruct;
// ReSharper disable UnusedMemberInSuper.Global
// ReSharper disable UnusedVariable

namespace BelraBex
{
	/// <summary>
	/// Only static methods and no fields; the state they share is the database and SdlCache, and
	/// the delete path resets SdlCache after each attempt that reaches its transaction.
	/// </summary>
	public class TableSetup
	{
        /*----------------------------------------------------------------------------
		   Function: DoDataTablesSetup

		   Description:
			   This will preload the data before showing the setup form
	   ----------------------------------------------------------------------------*/
		/// <summary>
		/// Will load the background data 
		/// </summary>
		/// <param name="pTableType">What type of setup must be loaded</param>
		/// <param name="pSelectedOptionID">Which option must be loaded from the above Setup</param>
		/// <param name="pIsActive">Active</param>
		/// <param name="pColumns">The amount of columns in the background data</param>
		/// <param name="pFirstNameText">The search text</param>
		/// <param name="pLastNameText">The search text</param>
		/// <param name="pSecondaryOptionID">The secondary selected option id used when dealiing with product Type</param>
		/// <returns></returns>
		public static async Task<List<TableSetupStruct>> DoDataTablesSetup( TableType pTableType, int pSelectedOptionID,
											bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText,
											int pSecondaryOptionID)
		{
			// Every descriptor starts empty. A table type or option with no matching branch below
			// passes empty names to LoadTableSetupList, which then builds a SELECT the database
			// rejects; that failure surfaces as its "Could not load data" exception.
			var tableName = "";
			var idFieldName = "";
			var display1FieldName = "";
			var display2FieldName = "";
			var firstName = "";
			var lastName = "";
			var selectedTabText = "";
			var whereStr = "";

            // Account and supplier lists read from the table name returned by
            // SdlCache.GetSharedTableName. Only the first search text is kept, and the loader
            // matches it against Name.
            if (pTableType == TableType.ttAccounts)
            {
                tableName = SdlCache.GetSharedTableName("SdAccounts");
                idFieldName = "AccountID";
                display1FieldName = "Name";
                display2FieldName = "AccountNumber";
                firstName = pFirstNameText;

                // Each account type becomes an AccountTypeID equality filter plus a tab caption.
                // An option with no case leaves whereStr empty, so the list shows every account
                // that matches the IsActive flag, whatever its type.
                switch(pSelectedOptionID)
                {
                    case (int)Accounts.atTravelAgent:
                        whereStr = "AccountTypeID=" + (int)Accounts.atTravelAgent;
                        selectedTabText = "Travel Agents";
                        break;
                    case (int)Accounts.atCompany:
                        whereStr = "AccountTypeID=" + (int)Accounts.atCompany;
                        selectedTabText = "Companies";
                        break;
                    case (int)Accounts.atTourOperator:
                        whereStr = "AccountTypeID=" + (int)Accounts.atTourOperator;
                        selectedTabText = "Tour Operators";
                        break;
                    case (int)Accounts.atITO:
                        whereStr = "AccountTypeID=" + (int)Accounts.atITO;
                        selectedTabText = "Int. Tour Operators";
                        break;
                    case (int)Accounts.atOther:
                        whereStr = "AccountTypeID=" + (int)Accounts.atOther;
                        selectedTabText = "Other";
                        break;
                    case (int)Accounts.atPatron:
                        whereStr = "AccountTypeID=" + (int)Accounts.atPatron;
                        selectedTabText = "Patrons";
                        break;
                    case (int)Accounts.atPCO:
                        whereStr = "AccountTypeID=" + (int)Accounts.atPCO;
                        selectedTabText = "PCO";
                        break;
                    case (int)Accounts.atEmployee:
                        whereStr = "AccountTypeID=" + (int)Accounts.atEmployee;
                        selectedTabText = "Employee Account";
                        break;
                    case (int)Accounts.atInternet:
                        whereStr = "AccountTypeID=" + (int)Accounts.atInternet;
                        selectedTabText = "Internet Channels";
                        break;
                    case (int)Accounts.atDeposit:
                        whereStr = "AccountTypeID=" + (int)Accounts.atDeposit;
                        selectedTabText = "Deposit Account";
                        break;
                    // The loader recognises an owner-link request only by finding the text
                    // "AccountTypeID=" followed by this enum value inside whereStr. The format of
                    // this filter string must therefore stay exactly as built here.
                    case (int)Accounts.atOwnerLink:
                        whereStr = "AccountTypeID=" + (int)Accounts.atOwnerLink;
                        selectedTabText = "Deposit Account";
                        break;
                    // Leaves out accounts that any venue row references, and supplier-type
                    // accounts. The "<>" operator means the owner-link text test in the loader
                    // does not match this filter.
                    case (int)Accounts.atAllExceptSuppliers:
                        whereStr = "AccountID NOT IN (SELECT v.AccountID FROM SdVenues v WITH (NOLOCK) WHERE v.AccountID IS NOT NULL)";
                        whereStr += " AND AccountTypeID<>" + (int)Accounts.atSupplier;
                        selectedTabText = "All";
                        break;
                }
            }
            else if (pTableType == TableType.ttSuppliers)
            {
                tableName = SdlCache.GetSharedTableName("SdAccounts");
                idFieldName = "AccountID";
                display1FieldName = "Name";
                display2FieldName = "AccountNumber";
                firstName = pFirstNameText;
                whereStr = "AccountTypeID=" + (int)Accounts.atSupplier;
                selectedTabText = "Suppliers";
            }
            else if (pTableType == TableType.ttContacts)
			{
				// always retrieving the data from the shared table
				tableName = SdlCache.GetSharedTableName("SdContacts");

				idFieldName = "ContactID";
				display1FieldName = "Firstname";
				display2FieldName = "Lastname";
				firstName = pFirstNameText;
				lastName = pLastNameText;

				switch( pSelectedOptionID )
				{
					case (int)Contacts.ctGuest:
						// The phrase Out of Service is left unquoted here. LoadTableSetupList
						// finds that exact phrase and wraps it in single quotes before appending
						// the filter, so the wording of the two must match.
						whereStr = " Lastname != Out of Service AND ContactID != 1 AND ContactTypeID =" + (int)Contacts.ctGuest;
						// The loader compares this caption with the literal "Guests" to decide
						// whether to add the first- and last-name LIKE filters. Renaming the
						// caption turns name searching off.
						selectedTabText = "Guests";
						break;
					case (int)Contacts.ctTravelAgent:
						whereStr = " ContactTypeID =" + (int)Contacts.ctTravelAgent;
						selectedTabText = "Travel Agents";
						break;
					case (int)Contacts.ctCompany:
						whereStr = " ContactTypeID =" + (int)Contacts.ctCompany;
						selectedTabText = "Companies";
						break;
					case (int)Contacts.ctTourOperator:
						whereStr = " ContactTypeID =" + (int)Contacts.ctTourOperator;
						selectedTabText = "Tour Operators";
						break;
					case (int)Contacts.ctITO:
						whereStr = " ContactTypeID =" + (int)Contacts.ctITO;
						selectedTabText = "Int. Tour Operators";
						break;
					case (int)Contacts.ctOther:
						whereStr = " ContactTypeID =" + (int)Contacts.ctOther;
						selectedTabText = "Other";
						break;
					case (int)Contacts.ctPCO:
						whereStr = " ContactTypeID =" + (int)Contacts.ctPCO;
						selectedTabText = "PCO";
						break;
					case (int)Contacts.ctEmployee:
						whereStr = " ContactTypeID =" + (int)Contacts.ctEmployee;
						selectedTabText = "Employee";
						break;
				}
				
			}
			else if( pTableType == TableType.ttGeneralSetup )
			{
				// General setup options default to a single Name column; the cases below override
				// the columns where a table differs.
				display1FieldName = "Name";
				display2FieldName = "";
				
				switch( pSelectedOptionID )
				{
					// Option numbers come from the caller's tab index. A number with no case here,
					// such as 14 or 16, leaves the table name empty.
					case 0: // Referal
						selectedTabText = "Bussiness Source";
						tableName = "SdlReferals";
						idFieldName = "ReferalID";
						break;
					case 1: // Expense Type
						selectedTabText = "Expense Types";
						tableName = "SdlExpenseTypes";
						idFieldName = "ExpenseTypeID";
                        display2FieldName = "Description";
						// Two expense types are excluded by id, and so are rows flagged
						// ShowRefund. DatabaseHandler.SQLBoolean renders the flag in the form the
						// database expects.
						whereStr = " ExpenseTypeID NOT IN (" + ((int)Expense.etEngineering).ToString() + "," +
								   ((int)Expense.etRefund).ToString() + ") AND ShowRefund= " + DatabaseHandler.SQLBoolean(false);
						break;
					case 2: // Product Statuses
						selectedTabText = "Product Statuses";
						tableName = "SdlProductStatuses";
						idFieldName = "ProductStatusID";
						display1FieldName = "Code";
                        display2FieldName = "Description";
                        break;
					case 3: // Reservation Statuses
						selectedTabText = "Reservation Statuses";
                        tableName = "SdlReservationStatuses";
                        idFieldName = "ReservationStatusID";
						display1FieldName = "Code";
                        display2FieldName = "Description";
                        break;
					case 4: // Reservation Types
						selectedTabText = "Reservation Types";
						tableName = "SdlReservationTypes";
						idFieldName = "ReservationTypeID";
						display1FieldName = "Code";
                        display2FieldName = "Description";
                        break;
					case 5: // Titles		
						selectedTabText = "Titles";
						tableName = "SdlTitles";
                        idFieldName = "TitleID";
						break;
					case 6: // Bank Account Types
						selectedTabText = "Bank Account Types";
						tableName = "SdlBankAccountTypes";
						idFieldName = "BankAccountTypeID";
						break;
					case 7: // Credit Card Types
						selectedTabText = "Credit Card Types";
						tableName = "SdlCCardTypes";
						idFieldName = "CCardTypeID";
						break;
					case 8: // Payment Types
						selectedTabText = "Payment Types";
						tableName = "SdlPaymentTypes";
						idFieldName = "PaymentTypeID";
						display2FieldName = "Description";
						// Payment types and refund types (case 12) both read SdlPaymentTypes. They
						// are separated only by the ShowRefund flag, so one table backs two lists.
						whereStr = " ShowRefund= " + DatabaseHandler.SQLBoolean(false);
						break;
					case 9: // Res Text1
						// The caption comes from the active venue's configurable label, not from a
						// fixed string.
						selectedTabText = SdlCache.ActiveVenue.ReservationText1;
						tableName = "SdlMarketCategories";
						idFieldName = "MarketCategoryID";
						break;
					case 10: // Res Text3
						selectedTabText = SdlCache.ActiveVenue.ReservationText3;
						tableName = "SdlReservationText3s";
						idFieldName = "ReservationText3ID";
						break;
					case 11: // Res Reasons
						selectedTabText = "Reservation Reasons";
						tableName = "SdlReservationReasons";
						idFieldName = "ReservationReasonID";
						display1FieldName = "Description";
						break;
					case 12: // Refund Types
						selectedTabText = "Refund Types";
						tableName = "SdlPaymentTypes";
						idFieldName = "PaymentTypeID";
						display2FieldName = "Description";
						whereStr = " PaymentTypeID NOT IN (" + ((int)PaymentType.ptCash).ToString() + "," + ((int)PaymentType.ptCharge).ToString() + ")";
						whereStr += " AND ShowRefund =" + DatabaseHandler.SQLBoolean(true);
						break;
					case 13: // Levies
						selectedTabText = "Levies";
						tableName = "SdlLevies";
						idFieldName = "LevyID";
                        display2FieldName = "Description";
                        break;
                    case 15: // Taxes
                        selectedTabText = "Taxes";
                        tableName = "SdlTaxes";
                        idFieldName = "TaxID";
                        display1FieldName = "Name";
                        display2FieldName = "Description";
                        break;
                    // For terminals the loader adds a subquery column with the revenue centre
                    // name. With two columns that name ends up in Field3.
                    case 17: // Terminals 
						selectedTabText = "Terminals Setup";
						tableName = "SdPosTerminals";
						idFieldName = "PosTerminalID";
						display1FieldName = "TerminalName";
						display2FieldName = "TerminalNo";
						break;
					case 18: // Meal Category 
						selectedTabText = "Meal Category";
						tableName = "SdlMealCategory";
						idFieldName = "MealCategoryID";
						display1FieldName = "Description";
						break;
					case 19: // Discount Reasons 
						selectedTabText = "Discount Reasons";
						tableName = "SdlDiscountReasons";
						idFieldName = "DiscountReasonID";
						display1FieldName = "DiscountReason";
						break;
					case 20: // Payment Devices 
						selectedTabText = "Payment Devices";
						tableName = "PaymentDevices";
						idFieldName = "PaymentDeviceID";
						// The provider column is bracketed. The loader keys on the table name
						// "PaymentDevices" to turn the provider id into a display name.
						display2FieldName = "[Provider]";
						break;
					case 21: // Revenue Centres 
						selectedTabText = "Revenue Centres";
						tableName = "SdlPosRevenueCentres";
						idFieldName = "POSRevenueID";
						break;
					case 22: //Company Source
						selectedTabText = "Company Source";
						tableName = "SdlCompanySources";
						idFieldName = "CompanySourceID";
						break;
					case 23: //Housekeeping Locations
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Housekeeping Locations";
						tableName = "SdlHousekeepingLocations";
						idFieldName = "LocationID";
						break;
				}

			}
			else if( pTableType == TableType.ttRooms )
			{
				// Rooms are filtered by pSecondaryOptionID. For example, a secondary option of 5
				// gives the filter "ProductTypeID=5", so only rooms of that room type load.
				switch( pSelectedOptionID )
				{
					case 1: // Room Types
						selectedTabText = "Room Types";
						tableName = "SdlProductTypes";
						idFieldName = "ProductTypeID";
						display1FieldName = "Name";
						display2FieldName = "Description";
						// The Room Types list keeps product types of both the accommodation and
						// the conference kind, combined with OR inside parentheses.
						whereStr = "(" + "ProductTypeType=" + (int)ProductTypeTypes.ttAccommodation + " OR " +
								   "ProductTypeType=" + (int)ProductTypeTypes.ttConference + ")";
						break;
					case 2: // Rooms 
						selectedTabText = "Rooms";
						tableName = "SdlProducts";
						idFieldName = "ProductID";
						display1FieldName = "Name";
						display2FieldName = "Description";
						whereStr = "ProductTypeID=" + pSecondaryOptionID.ToString();
						break;
				}

			}
			else if( pTableType == TableType.ttContactsSetup )
			{
				// Every contact-setup option uses a single display column; captions for options 1
				// and 2 come from the venue's configurable labels.
				switch( pSelectedOptionID )
				{
					case 1: // Ctext1
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = SdlCache.ActiveVenue.ContactText1;
						tableName = "SdlContactText1s";
						idFieldName = "ContactText1ID";
						break;
					case 2: // Ctext2
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = SdlCache.ActiveVenue.ContactText2;
						tableName = "SdlContactText2s";
						idFieldName = "ContactText2ID";
						break;
					case 3: // Relationship
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Relationships";
						tableName = "SdlRelationshipTypes";
						idFieldName = "RelationshipTypeID";
						break;
					case 4: // Speciality
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Specialities";
						tableName = "SdlSpecialities";
						idFieldName = "SpecialityID";
						break;
					case 5: // Request
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Requests";
						tableName = "SdlRequests";
						idFieldName = "RequestID";
						break;
					case 6: // Ethnicity
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Ethnicities";
						tableName = "SdlEthnicities";
						idFieldName = "EthnicityID";
						break;
					case 7: // Reason
						display1FieldName = "Reason";
						display2FieldName = "";
						selectedTabText = "Visit Reasons";
						tableName = "SdlVisitReasons";
						idFieldName = "VisitReasonID";
						break;
					case 8: // Language
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Languages";
						tableName = "SdlLanguages";
						idFieldName = "LanguageID";
						break;
					case 9: // Religion
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Religions";
						tableName = "SdlReligions";
						idFieldName = "ReligionID";
						break;
					case 10: // TaskType
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Task Types";
						tableName = "SlTaskTypes";
						idFieldName = "TaskTypeID";
						break;
					case 11: // Person Status
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Person Status";
						tableName = "SlStatus";
						idFieldName = "StatusID";
						break;
				}

			}
			else if( pTableType == TableType.ttPOSSetup )
			{
				switch( pSelectedOptionID )
				{
					case 1: // Storage Areas
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Storage Areas";
						tableName = "SdlStorageAreas";
						idFieldName = "AreaID";
						break;
					case 2: // Modifiers
						// For modifiers the second column is Price. The loader also appends
						// GroupID and ProductID, so they arrive at ordinals 3 and 4.
						display1FieldName = "POSComment";
						display2FieldName = "Price";
						selectedTabText = "Modifiers";
						tableName = "SdlPOSComments";
						idFieldName = "POSCommentID";
						break;
					case 3: // Revenue Centres
						display1FieldName = "Name";
						display2FieldName = "";
						selectedTabText = "Revenue Centres";
						tableName = "SdlPosRevenueCentres";
						idFieldName = "POSRevenueID";
						break;
					case 4: // Terminals
						display1FieldName = "TerminalName";
						display2FieldName = "TerminalNo";
						selectedTabText = "Terminals";
						tableName = "SdPosTerminals";
						idFieldName = "PosTerminalID";
						break;
					case 5: // Void Reasons
						display1FieldName = "POSVoidReason";
						display2FieldName = "";
						selectedTabText = "POS Void Reasons";
						tableName = "SdlPOSVoidReasons";
						idFieldName = "POSVoidReasonID";
						break;
					case 6: // Pre-Defined Table
						display1FieldName = "Name";
						// The second display column here is the IsActive bit, which the loader
						// shows as "Yes" or "No".
						display2FieldName = "IsActive";
						selectedTabText = "Pre-Defined Table";
						tableName = "[Pre-Defined Tables]";
						idFieldName = "TableID";
						break;
					case 7: // Discount Reasons
						display1FieldName = "DiscountReason";
						display2FieldName = "";
						selectedTabText = "Discount Reasons";
						tableName = "SdlDiscountReasons";
						idFieldName = "DiscountReasonID";
						break;
					case 8: // Cash Denominations
						// The first display column holds a numeric type. The loader casts it to
						// the CashDenominationType enum and shows the enum name.
						display1FieldName = "CashDenominationType";
						display2FieldName = "Value";
						selectedTabText = "Cash Denomination";
						tableName = "SdlCashDenominations";
						idFieldName = "CashDenominationID";
						break;
                    case 9: // Issue Reasons
                        display1FieldName = "Reason";
                        display2FieldName = "";
                        selectedTabText = "Stock Issue Reasons";
                        tableName = "SdlIssueReasons";
                        idFieldName = "ReasonID";
                        break;
                    case 10: // Payout Reasons
                        display1FieldName = "Reason";
                        display2FieldName = "";
                        selectedTabText = "Payout Reasons";
                        tableName = "SdlPayoutReasons";
                        idFieldName = "PayoutID";
                        break;
                    case 11: // Volumes
                        display1FieldName = "Name";
                        display2FieldName = "";
                        selectedTabText = "Product Volumes";
                        tableName = "SdlProductVolumes";
                        idFieldName = "VolumeID";
                        break;
                    case 12: // Weights
                        display1FieldName = "Name";
                        display2FieldName = "";
                        selectedTabText = "Product Weights";
                        tableName = "SdlProductWeights";
                        idFieldName = "WeightID";
                        break;
                }
			}
			else if( pTableType == TableType.ttConferenceSetup )
			{
				// Conference setups (option 1) are filtered by pSecondaryOptionID as their setup
				// type. The other conference options load their whole table.
				switch( pSelectedOptionID )
				{
					case 1: // Set-ups
						selectedTabText = "Setups";
						idFieldName = "ConferenceSetupID";
						display1FieldName = "Description";
						display2FieldName = "";
						tableName = "SdlConferenceSetups";
						whereStr = "ConferenceSetupTypeID=" + pSecondaryOptionID.ToString();
						break;
					case 2: // Conference types
						selectedTabText = "Types";
						idFieldName = "ConferenceTypeID";
						display1FieldName = "Name";
						display2FieldName = "";
						tableName = "SdlConferenceTypes";
						break;
					case 3: // Menu items
						selectedTabText = "Menu Items";
						idFieldName = "ConferenceMenuItemID";
						display1FieldName = "Name";
						display2FieldName = "";
						tableName = "SdlConferenceMenuItems";
						break;
					case 4: // Display sequences
						selectedTabText = "Display Sequences";
						idFieldName = "ConferenceSetupTypeID";
						display1FieldName = "Name";
						display2FieldName = "";
						tableName = "SdlConferenceSetupTypes";
						break;
				}

			}

            else if(pTableType == TableType.ttDeviceSetup)
            {
                display1FieldName = "Name";
                display2FieldName = "";
                switch(pSelectedOptionID)
                {
                    case 20: // Payment Devices
                        selectedTabText = "Payment Devices";
                        tableName = "PaymentDevices";
                        idFieldName = "PaymentDeviceID";
                        display2FieldName = "[Provider]";
                        break;
                }
            }

            // Passes the resolved descriptors, together with the search texts, caption, active
            // flag and column count, to the shared loader.
            return (await LoadTableSetupList(pTableType, tableName, idFieldName, display1FieldName, display2FieldName,
                                             firstName,
                                             lastName, selectedTabText, whereStr, pIsActive, pColumns)).ToList();
        }

	    /*----------------------------------------------------------------------------
		   Function: LoadTableSetupList

		   Description:
			   Parameters and logic to load a database table
	   ----------------------------------------------------------------------------*/
		public static async Task<List<TableSetupStruct>> LoadTableSetupList(
											TableType pTableType,
											string pTableName,
											string pIDFieldName,
											string pDisplay1FieldName,
											string pDisplay2FieldName,
											string pFirstNameText,
											string pLastNameText,
											string pSelectedTabText,
											string pWhereStr,
											bool pIsActive,
											int pColumns)
		{
			// ID and the field strings are declared outside the row loop and are only overwritten
			// when a branch assigns them. A row whose branch skips a field keeps the value that
			// field held from the previous row.
			int ID = -1;
			string field1 = "";
			string field2 = "";
			string field3 = "";
            string field4 = "";
            string field5 = "";
            string field6 = "";
            string field7 = "";
            string selectStr = "";

            // The owner query is chosen only when the filter is non-blank and contains the
            // owner-link AccountTypeID text. A null or blank filter selects the generic query.
            bool isOwnerAccount = pWhereStr != null && pWhereStr.Trim() != "" && pWhereStr.Contains("AccountTypeID=" + (int)Accounts.atOwnerLink);

            var tables = new List<TableSetupStruct>();

            try
            {
                // Returns one row per owner account for each linked accommodation product. The
                // left joins keep accounts with no linked product, through the ProductID IS NULL
                // test, and the eight columns line up with field1 to field7 read below.
                if (isOwnerAccount)
                {
                    selectStr = "SELECT  SdAccounts.AccountID, SdAccounts.Name, SdlProducts.Name AS RoomName, SdlProducts.OwnerCommissionPerc AS RoomCommissionPercent, " +
                        "SdContacts.Firstname + ' ' + SdContacts.Lastname AS AdminContact, " +
                        " SdContacts.EmailAddress, " +
                        " SdContacts.TelNumberCell, SdContacts.TelNumberWork " +
                        "FROM  SdAccounts WITH (NOLOCK) " +
                        "LEFT JOIN SdlProducts WITH (NOLOCK) ON SdAccounts.AccountID = SdlProducts.OwnerAccountID " +
                        "LEFT JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                        "LEFT JOIN SdContacts WITH (NOLOCK) ON SdlProducts.AdminContactID = SdContacts.ContactID " +
                        "WHERE  SdAccounts.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) +
                        " AND AccountTypeID=" + (int)Accounts.atOwnerLink +
                        " AND ( SdlProducts.ProductID IS NULL  OR (SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.ttAccommodation + " AND SdlProducts.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " ))";
                    // The name search applies to the account name only. Because of the apostrophe
                    // replacement, a search containing a plain apostrophe matches only stored
                    // names that use the replacement character.
                    if (!string.IsNullOrEmpty(pFirstNameText))
                    {
                        var fn = pFirstNameText.Replace("'", "’"); // Replace apostrophe with a different unicode character
                        selectStr += " AND SdAccounts.Name LIKE '%" + fn + "%'";
                    }

                    // The GROUP BY collapses duplicate rows that the joins produce. Ordering by
                    // account name keeps each owner's rooms next to each other.
                    selectStr += " GROUP BY  SdlProducts.ProductID, SdlProducts.Name, SdlProducts.OwnerCommissionPerc, SdAccounts.AccountID, SdAccounts.Name, SdAccounts.AccountNumber, " +
                        "SdContacts.Firstname + ' ' + SdContacts.Lastname, " +
                        "SdContacts.EmailAddress, " +
                        "SdContacts.TelNumberCell, SdContacts.TelNumberWork " +
                        "ORDER BY  SdAccounts.Name;";
                }
                else
                {
                    // Generic column order is ID at ordinal 0, display 1 at ordinal 1, optional
                    // display 2 at ordinal 2, then extras for specific tables. The row reader
                    // below depends on these ordinals.
                    selectStr = "SELECT " + pIDFieldName + "," + pDisplay1FieldName;
                    if(!string.IsNullOrEmpty(pDisplay2FieldName))
                    {
                        // The select text always holds a comma at this point. For rooms with an
                        // empty display 1 the second column is appended without another comma, so
                        // "SELECT ProductTypeID," plus "Description" becomes valid SQL.
                        if(selectStr.Contains(",") && pTableType == TableType.ttRooms && pDisplay1FieldName == "")
                            selectStr += pDisplay2FieldName;
                        else
                            selectStr += "," + pDisplay2FieldName;
                    }
                    // Modifier extras: with ID, POSComment and Price first, GroupID lands at
                    // ordinal 3 and ProductID at ordinal 4, as the reader expects.
                    if(pTableName == "SdlPOSComments")
                    {
                        selectStr += ",GroupID";
                        selectStr += ",ProductID";
                    }
                    if(pTableName == "SdPosTerminals")
                       selectStr += ",(SELECT P.Name FROM SdlPOSRevenueCentres P WITH (NOLOCK) WHERE P.POSRevenueID = SdPosTerminals.RevGroup)";
                    // The extras are added only when the table name equals the literal
                    // "SdAccounts", which depends on what GetSharedTableName returned. They land
                    // at ordinals 3 to 6: CreditLimit, HasCreditLimit, DailyCreditLimit,
                    // HasDailyCreditLimit.
                    if(pTableName == "SdAccounts")
                    {
                        selectStr += ",CreditLimit";
                        selectStr += ",HasCreditLimit";
                        selectStr += ",DailyCreditLimit";
                        selectStr += ",HasDailyCreditLimit";
                    }
                    if(pTableName == "SdlConferenceSetups")
                    {
                        selectStr += ",QTY";
                        selectStr += ",StartTime";
                    }
                    selectStr += " FROM " + pTableName + " WITH (NOLOCK)";

                    // The IsActive filter is always applied. Passing true lists active rows and
                    // false lists deactivated rows, so the same call serves a "view deleted" mode.
                    selectStr += " WHERE IsActive=" + DatabaseHandler.SQLBoolean(pIsActive);
                    if(pWhereStr != null && pWhereStr.Trim() != "")
                    {
                        // Turns the bare phrase from the Guests filter into a quoted SQL literal
                        // before the filter is appended.
                        if(pWhereStr.Contains("Out of Service"))
                        {
                            pWhereStr = pWhereStr.Replace("Out of Service", "'Out of Service'");
                        }
                        selectStr += " AND " + pWhereStr;
                    }

                    string fn;
                    // Name filters are added only for the Guests tab of contacts, so the caption
                    // string is part of the contract with DoDataTablesSetup.
                    if(pTableType == TableType.ttContacts && pSelectedTabText == "Guests")
                    {
                        if(!string.IsNullOrEmpty(pFirstNameText))
                        {
                            fn = pFirstNameText.Replace("'", "’"); // Replace apostrophe with a different unicode character
                            selectStr += " AND FirstName LIKE '%" + fn + "%'";
                        }

                        if(!string.IsNullOrEmpty(pLastNameText))
                        {
                            fn = pLastNameText.Replace("'", "’"); // Replace apostrophe with a different unicode character
                            selectStr += " AND LastName LIKE '%" + fn + "%'";
                        }
                    }
                    // Accounts and suppliers search their Name column with the first search text.
                    // The last search text is ignored for them.
                    if(pTableType == TableType.ttAccounts || pTableType == TableType.ttSuppliers)
                    {
                        if(!string.IsNullOrEmpty(pFirstNameText))
                        {
                            fn = pFirstNameText.Replace("'", "’"); // Replace apostrophe with a different unicode character
                            selectStr += " AND Name LIKE '%" + fn + "%'";
                        }
                    }
                    // The first matching rule wins. Volumes and weights put non-negative amounts
                    // first, then negative ones, each ascending; for example, amounts -1, 500 and
                    // 250 come back as 250, 500, -1. Tables matching no rule come back unordered.
                    if(pTableName == "SdlProductVolumes")
                        selectStr += " ORDER BY CASE WHEN AmountInML >= 0 THEN 1 ELSE 2 END,AmountInML";
                    else if(pTableName == "SdlProductWeights")
                        selectStr += " ORDER BY CASE WHEN AmountInMG >= 0 THEN 1 ELSE 2 END,AmountInMG";
                    else if(pTableName == "SdlCashDenominations")
                        selectStr += " ORDER BY CashDenominationType, Value";
                    else if(pTableName == "SdlPOSComments")
                        selectStr += " ORDER BY GroupID, POSComment";
                    else if(pTableName == "SdContacts")
                        selectStr += " ORDER BY Firstname, Lastname";
                    else if(pTableType == TableType.ttGeneralSetup || pTableType == TableType.ttAccounts)
                        selectStr += " ORDER BY " + pDisplay1FieldName;
                    else if(pTableType == TableType.ttRooms)
                        selectStr += " ORDER BY Name";
                    else if(pTableName == "SdPosTerminals")
                        selectStr += " ORDER BY TerminalName";
                    else if(pTableName == "SdlConferenceSetups")
                        selectStr += " ORDER BY Description";
                    else if(pTableName == "SdlConferenceMenuItems" || pTableName == "SdlConferenceTypes")
                        selectStr += " ORDER BY Name";
                    else if (pTableType == TableType.ttSuppliers)
                        selectStr += " ORDER BY Name";

				}

				// The handler is disposed by the using block once all rows have been read.
				using(var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(selectStr);

					using(DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while(await SQLdta.ReadAsync())
						{
							var table = new TableSetupStruct();
							// Column 0 is always the row's ID, in both the owner query and the
							// generic query.
							ID = await DB.SQLGetId( SQLdta, 0);
							if( isOwnerAccount )
							{
								// Owner rows are read directly, with a null check on each column.
								// A null commission becomes 0 before it is turned into text, so it
								// shows as "0".
								field1 = SQLdta.IsDBNull( 1 ) ? string.Empty : SQLdta.GetString( 1 );
								field2 = SQLdta.IsDBNull( 2 ) ? string.Empty : SQLdta.GetString( 2 );
								field3 = (SQLdta.IsDBNull( 3 ) ? 0.0f : SQLdta.GetFloat( 3 )).ToString();
								field4 = SQLdta.IsDBNull( 4 ) ? string.Empty : SQLdta.GetString( 4 );
								field5 = SQLdta.IsDBNull( 5 ) ? string.Empty : SQLdta.GetString( 5 );
								field6 = SQLdta.IsDBNull( 6 ) ? string.Empty : SQLdta.GetString( 6 );
								field7 = SQLdta.IsDBNull( 7 ) ? string.Empty : SQLdta.GetString( 7 );
							}
							else
							{
								// A cash denomination row fills field1 and field2 only when its
								// type is positive; the value is read as a decimal at ordinal 2.
								// For a type of zero or less, both fields keep their previous
								// values.
								if( pTableName == "SdlCashDenominations" )
								{
									int fieldType = await DB.SQLGetId(SQLdta, 1);
									if (fieldType > 0)
									{
										var as1 = (CashDenominationType)fieldType;
										field1 = as1.ToString();
										decimal revenue = await DB.SQLGetDecimal(SQLdta, 2);
										field2 = revenue.ToString();
									}
								}
								else
								{
									field1 = await DB.SQLGetString(SQLdta, 1);
								}
								// Second-column values are read only when the caller asks for two
								// columns. Otherwise field2 stays empty for every table except
								// cash denominations.
								if(pColumns == 2)
								{
									// Any read failure in this block falls back to reading ordinal
									// 2 as a string in the catch below, so one unexpected column
									// layout still yields a row.
									try
									{
										if (pTableName == "SdlPOSComments")
										{
											// Price is formatted with two decimals, so 12.5
											// becomes "12.50". Group and product ids show as blank
											// unless positive, and field5 gets a product
											// description looked up by the product id.
											int prodID = await DB.SQLGetId(SQLdta, 4);
											int groupID = await DB.SQLGetId(SQLdta, 3);
											field2 = (await DB.SQLGetDecimal(SQLdta, 2)).ToString("0.00");
											if (groupID > 0)
												field3 = groupID.ToString();
											else
												field3 = "";
											if (prodID > 0)
												field4 = prodID.ToString();
											else
												field4 = "";
											field5 = SdhProduct.GetProductDescription(await DB.SQLGetId(SQLdta, 4));
										}
										else if (pTableName == "SdPosTerminals")
										{
											// Field2 takes the terminal number and field3 takes
											// the revenue centre name from the subquery column.
											field2 = await DB.SQLGetString(SQLdta, 2);
											field3 = await DB.SQLGetString(SQLdta, 3);
										}
                                        else if(pTableName == "SdAccounts" && addCreditLimitCol(pTableName))
                                        {
                                            field2 = await DB.SQLGetString(SQLdta, 2);
                                            var enUS = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                            if(await DB.SQLGetBoolean(SQLdta, 4))
                                                field3 = (await DB.SQLGetDecimal(SQLdta, 3)).ToString("##,#.00", enUS);
                                            else
                                                field3 = "";
                                            if(await DB.SQLGetBoolean(SQLdta, 6))
                                                field4 = (await DB.SQLGetDecimal(SQLdta, 5)).ToString("##,#.00", enUS);
                                            else
                                                field4 = "";
                                        }
                                        else if(pTableName == "[Pre-Defined Tables]")
                                        {
                                            // The IsActive bit at ordinal 2 becomes "Yes" or "No".
                                            if(await DB.SQLGetBoolean(SQLdta, 2))
                                                field2 = "Yes";
                                            else
                                                field2 = "No";
                                        }
                                        else if(pTableName == "PaymentDevices")
                                        {
                                            // The provider id is mapped to a fixed display name
                                            // for each known PaymentDeviceProvider value, and zero
                                            // or below shows "< None >". An unknown positive id
                                            // keeps its numeric text, and field3 always keeps the
                                            // raw id.
                                            field2 = (await DB.SQLGetId(SQLdta, 2)).ToString();

                                            if(Convert.ToInt32(field2) <= 0)
                                                field2 = "< None >";
                                            else if(Convert.ToInt32(field2) == (int)PaymentDeviceProvider.Windcave)
                                                field2 = "Windcave";
                                            else if(Convert.ToInt32(field2) == (int)PaymentDeviceProvider.TJ)
                                                field2 = "Transaction Junction";
                                            else if(Convert.ToInt32(field2) == (int)PaymentDeviceProvider.Dojo)
                                                field2 = "Dojo";
                                            else if(Convert.ToInt32(field2) == (int)PaymentDeviceProvider.PayFast)
                                                field2 = "PayFast";

                                            field3 = (await DB.SQLGetId(SQLdta, 2)).ToString();
                                        }
                                        else if(SQLdta.FieldCount > 3)
                                            field2 = await DB.SQLGetString(SQLdta, 4);
                                        else if(SQLdta.FieldCount == 3 &&
                                                (pTableType == TableType.ttRooms || pTableType == TableType.ttGeneralSetup))
                                            field2 = await DB.SQLGetString(SQLdta, 2);
                                        else if(SQLdta.FieldCount == 3 && pTableType == TableType.ttContacts)
                                            field2 = await DB.SQLGetString(SQLdta, 2);
                                    }
                                    catch
                                    {
                                        field2 = await DB.SQLGetString(SQLdta, 2);
                                    }
								}
							}
							// Field1 and Field2 are set for every row. Field3 onwards are copied
							// only for the table kinds listed below; every other table keeps
							// TableSetupStruct's own initial values there.
							table.ID = ID;
							table.Field1 = field1;
							table.Field2 = field2;
							if(isOwnerAccount)
							{
								table.Field3 = field3;
								table.Field4 = field4;
								table.Field5 = field5;
								table.Field6 = field6;
								table.Field7 = field7;
							}
							else if( pTableName == "SdlPOSComments" )
							{
								table.Field3 = field3;
								table.Field4 = field4;
								table.Field5 = field5;
							}
							else if( pTableName == "SdPosTerminals" )
							{
								table.Field3 = field3;
							}
                            else if(pTableName == "PaymentDevices")
                            {
                                table.Field3 = field3;
                            }
                            else if(pTableName == "SdAccounts" && addCreditLimitCol(pTableName))
                            {
                                table.Field3 = field3;
                                table.Field4 = field4;
                            }
                            tables.Add(table);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any failure in building, running or reading the query is rethrown with the
				// original exception attached as the inner exception.
				throw new Exception("Could not load data",ex);
			}

			return tables;
		}

		/// <summary>
		/// Delete from DataTable
		/// </summary>
		/// <param name="pTableType">The type of table</param>
		/// <param name="pSelectedOptionID">The table selected</param>
		/// <param name="pRowItemID">The Row ID</param>
		/// <param name="pActiveUserID">Active User ID</param>
		/// <param name="pIsActive">Is Active</param>
		/// <returns></returns>
        public static async Task<ResponseStruct> DoDataTablesDelete( TableType pTableType, int pSelectedOptionID,
											int pRowItemID, int pActiveUserID, bool pIsActive)
	    {
		    // Looks up the table through GetTableInfo, not through DoDataTablesSetup's map. The
		    // same TableData is passed both as the source of the name and ID column and as the
		    // object whose display name goes into the response.
		    TableData tableData = GetTableInfo( pSelectedOptionID, pTableType );
            return await DeleteDataTableListRow( tableData.mTableName, pRowItemID, pTableType, pIsActive,
                                                 tableData.mFieldNameID, tableData, pActiveUserID );
	    }

		/*----------------------------------------------------------------------------
		   Function: DeleteDataTableListRow

		   Description:
		   Deletes (set IsActive = false) on the selected database table
	   ----------------------------------------------------------------------------*/
        public static async Task<ResponseStruct> DeleteDataTableListRow( string pTableName, int pSelectedID,
                                                    TableType pTableType, bool pIsActive, string pIDFieldName,
                                                    TableData pTableData, int pActiveUserID = -1)
	    {
			// The response starts as a failure with empty texts. Each early return below therefore
			// reports failure unless a branch sets Result.
			ResponseStruct response = new ResponseStruct
									{
										Result = false, CaptionText = "", MessageText = ""
									};

			// Reservation statuses can never be deactivated or reactivated here. The call returns
			// a failure with an empty message and touches nothing.
			if( String.Compare( pTableName , "SdlReservationStatuses" , StringComparison.CurrentCulture ) == 0 )
			{
				return response;
			}

			// && binds tighter than ||, so this reads: ID above 0, or ID 0 or more when mDataName
			// is exactly "Product status", or ID 0 or more for SdlTitles. Any other ID returns the
			// default failed response.
			if ( pSelectedID > 0 || pTableData.mDataName == "Product status" && pSelectedID >= 0 || pTableName == "SdlTitles" && pSelectedID > -1)
            {
                // Only deactivation is guarded. A volume or weight that any product references
                // through MeasurementTypeID and MeasurementID cannot be deactivated.
                if(!pIsActive)
                {
                    if(pTableName == "SdlProductVolumes" && await DBUtils.Exists("SdlProducts", " WHERE MeasurementTypeID=" + ((int)MeasurementType.ProductVolume).ToString() + " AND MeasurementID=" + pSelectedID.ToString()))
                        response.MessageText =
                            "Measurement already linked to a product.\nMay not be deleted.";
                    else if(pTableName == "SdlProductWeights" &&
                            await DBUtils.Exists("SdlProducts", " WHERE MeasurementTypeID=" +
                                ((int)MeasurementType.ProductWeight).ToString() + " AND MeasurementID=" +
                                pSelectedID.ToString()))
                        response.MessageText =
                            "Measurement already linked to a product.\nMay not be deleted.";

                    // A non-empty message means a guard blocked the change. The method returns
                    // before any transaction is opened, so nothing is written and the cache is not
                    // reset.
                    if(!string.IsNullOrWhiteSpace(response.MessageText))
                    {
                        response.Result = false;
                        return response; // false
                    }
                }

                // Deactivate Set-ups on all Conf Types and save it if it is a Conf Type table
                if(pTableName == "SdlConferenceTypes")
                {
                    // Set-ups table selected
                    var confTypeRecordID = pSelectedID;

                    // Conference types change through the cached record and
                    // SdlConferenceType.Save, then return early. That skips the transaction, the
                    // cache reset and the activity log. A type missing from the cache falls
                    // through to the generic UPDATE.
                    if(SdlCache.ConferenceTypes != null)
                    {
                        // Step through the Conf Type records to find the one that has been deleted
                        for(int i = 0; i < SdlCache.ConferenceTypes.Count; i++)
                        {
                            // If this Conf Type record matches the one we are deleting...
                            if(SdlCache.ConferenceTypes[i].ConferenceTypeID == confTypeRecordID)
                            {
                                var curRec = SdlCache.ConferenceTypes[i];
                                curRec.IsActive = pIsActive;
                                await SdlConferenceType.Save(curRec); // save it
                                response.Result = true;
                                response.MessageText = pTableData.mDataName;
                                return response;
                            }
                        }
                    }
                }

				// The handler and transaction are created by hand, not with using, so the finally
				// block below must dispose both.
				var DB = DatabaseHandler.GetDatabaseHandler();
				var trans = await DB.BeginTransaction();
				try
				{
					// Deactivating a revenue centre also hard-deletes the SdlBudgets rows whose
					// TypeID equals the centre ID. This runs in the same transaction and before
					// the flag update.
					if( pTableName == "SdlPosRevenueCentres" && !pIsActive )
					{
						string SQLstr = "DELETE FROM SdlBudgets WHERE TypeID=" + pSelectedID.ToString();
						DB.CreateCommand( SQLstr , trans );
						DB.SetCommandTimeout( 0 );
						await DB.ExecuteNonQuery( );
					}

					// Set selected row to Inactive
					string SQLStr = "UPDATE " + pTableName + " SET IsActive=" + DatabaseHandler.SQLBoolean( pIsActive ) + " WHERE " + pIDFieldName + "=" + pSelectedID.ToString( );
					DB.CreateCommand( SQLStr , trans );
                    DB.SetCommandTimeout(0);
                    int rowsAffected = await DB.ExecuteNonQuery();

                    // If we are deleting (set IsActive = False) a Storage Area record
				    if (pTableType == TableType.ttPOSSetup && pTableName == "SdlStorageAreas" && !pIsActive)
				    {
                        // Find the Default Storage Area
				        var defaultStorageArea =
				            SdlCache.StorageAreas.Find(a => a.AreaID == (int) StorageMapping.saDefaultArea);

                        // If we could not find the default, find the 1st one (there should always be one...)
				        if (defaultStorageArea == null)
				            defaultStorageArea = SdlCache.StorageAreas.First();

                        // Set all mapped categories that pointed to the deleted area to the default area
                        string strSql = "UPDATE SxCategoryStorageArea SET StorageAreaID=" +
				                        DBUtils.SQLSetIdStr(defaultStorageArea.AreaID) + " WHERE StorageAreaID=" +
				                        pSelectedID.ToString();
				        DB.CreateCommand(strSql, trans);
				        DB.SetCommandTimeout(0);
				        // The method commits and returns early only if some mapping rows were
				        // moved. If none pointed at the area, it goes on to the ordinary
				        // rowsAffected check.
				        if (await DB.ExecuteNonQuery() > 0)
				        {
				            response.Result = true;
				            response.MessageText = pTableData.mDataName;
                            if (trans?.Connection != null)
				                trans.Commit();
				            return response;
				        }
				    }

					// The delete counts as successful when the flag update matched at least one
					// row. MessageText then carries the table's display name for the caller's
					// message.
					if( rowsAffected > 0 )
						{
							response.Result = true;
							response.MessageText = pTableData.mDataName;
							// Deactivating an owner-link account also unlinks its rooms and writes
							// an activity entry, both inside the same transaction. The account is
							// looked up in the cache, and a miss throws, which rolls back.
							if(pTableName == "SdAccounts" && !pIsActive)
							{
								var account = SdlCache.Accounts.FirstOrDefault(ac => ac.mAccountID == pSelectedID);
								if(account.mAccountTypeID == (int)Accounts.atOwnerLink)
								{
									await SdhProduct.UnlinkOwnerRooms(pSelectedID, DB, trans);
                                    response.Result = true;
                                    await SdlActivityLog.AddActivity("User deactivated owner account '" + account.mName + "'", ActivityCategory.ActivityCategoryParameterChanged, pSelectedID, pActiveUserID, DB, trans );
								}
							}
						}
					// The commit happens after all writes, so budget removal, remapping and room
					// unlinking succeed or fail together with the flag update.
					trans?.Commit( );
				}
				catch( Exception ex )
				{
					// Rollback is attempted only while the transaction still has a connection. The
					// error is then rethrown with the original attached as the inner exception.
					if(trans?.Connection != null)
					{
						trans?.Rollback();
					}
					throw new Exception("Could not delete data" , ex);
				}
				finally
				{
					trans?.Dispose( );
					DB.Dispose();

					// The cache is reset on every path that opened the transaction: success,
					// failure, or no matching row.
					SdlCache.ResetAll( );
				}
                // Activity logging runs after the commit, only on success and only for a positive
                // user ID. A logging failure is written to the system log and not rethrown, so it
                // never undoes the delete.
                try
                {
                    if(response.Result && pActiveUserID > 0)
                    {
                        if(pTableName == "SdlExpenseTypes")
                        {
                            // The expense type is fetched after the cache reset, and a missing
                            // record logs empty name and description.
                            var expType = SdlExpenseType.GetExpenseType(pSelectedID);
                            var nameStr = expType?.Name?.Trim() ?? "";
                            var descrStr = expType?.Description?.Trim() ?? "";

                            if(pIsActive)
                                await SdlActivityLog.AddActivity("User reactivated expense type " + nameStr + " - " + descrStr + ".", ActivityCategory.ExpenseType, -1, pActiveUserID);
                            else
                                await SdlActivityLog.AddActivity("User deactivated expense type " + nameStr + " - " + descrStr + ".", ActivityCategory.ExpenseType, -1, pActiveUserID);
                        }
                        // Payment type changes are logged with the same activity category as
                        // expense types.
                        if(pTableName == "SdlPaymentTypes")
                        {
                            var payType = SdlPaymentType.GetPaymentType(pSelectedID);
                            var nameStr = payType?.Name.Trim() ?? "";
                            var descrStr = payType?.Description.Trim() ?? "";

                            if(pIsActive)
                                await SdlActivityLog.AddActivity("User reactivated payment type " + nameStr + " - " + descrStr + ".", ActivityCategory.ExpenseType, -1, pActiveUserID);
                            else
                                await SdlActivityLog.AddActivity("User deactivated payment type " + nameStr + " - " + descrStr + ".", ActivityCategory.ExpenseType, -1, pActiveUserID);
                        }
                    }
                }
                catch(Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LogTypeSystemError, "ExpenseType activity log failed", ex );
                }
			}

			return response;
		}

		/// <summary>
		/// Load Room Types
		/// </summary>
		/// <param name="type">Room or Conf Type</param>
		/// <param name="pIncludeDesc">Include Description</param>
		/// <param name="pExcludeAllConf">Excluded All</param>
		/// <returns></returns>
		public static List<TypeStruct> LoadDataTableRoomTypes( typeType type , bool pIncludeDesc, bool pExcludeAllConf)
		{
			// Builds the list from cached product types and skips inactive ones. A typeType other
			// than the two checked returns an empty list, and the result is sorted by TypeName.
			List<TypeStruct> types = new List<TypeStruct>();

			if( type == typeType.ttRoomType || type == typeType.ttConfType )
			{
				if( SdlCache.ProductTypes != null )
				{
					
					foreach(var pt in SdlCache.ProductTypes)
					{
						TypeStruct tStruct = new TypeStruct();
						if( pt.IsActive )
						{
							// Room-type mode keeps accommodation or conference types. With
							// pExcludeAllConf it also drops conference types and conference-room
							// types, leaving plain accommodation.
							if( type == typeType.ttRoomType )
							{
								if( !pt.IsAccommodation && !pt.IsConference)
									continue;
								if(pExcludeAllConf)
								{
									if(pt.IsConference == true)
										continue;
									else if(pt.IsConferenceRoom == true)
										continue;
								}
							}
							else
							{
								// In conf-type mode, types flagged as accommodation or conference
								// are skipped, so only types with neither flag are kept.
								if( pt.IsAccommodation || pt.IsConference )
								{
									continue;
								}
							}
							tStruct.TypeID = pt.ProductTypeID;
							if( pIncludeDesc )
							{
								// With descriptions on, the name reads "Name - Description"; for
								// example, "DBL" with "Double room" gives "DBL - Double room".
								tStruct.TypeName = pt.Name + " - " + pt.Description;
							}
							else
							{
								tStruct.TypeName = pt.Name;
							}
							tStruct.IsConference = pt.IsConference;
							
							types.Add( tStruct );
						}
					}
				}
			}
			return types.OrderBy(T => T.TypeName).ToList();
		}

        public static async Task<List<TypeStruct>> LoadDataTableConferenceSetupTypes(bool pOrderByDisplaySeq = false)
		{
			List<TypeStruct> types = new List<TypeStruct>();
						
            // Order depends on the flag passed to GetConfSetupTypes. A null result gives an empty
            // list, and every entry is marked as conference.
            var confSetupTypes = await SdhConferenceSetup.GetConfSetupTypes(pOrderByDisplaySeq);
			if( confSetupTypes != null )
			{
				foreach(var cst in confSetupTypes)
				{
                    types.Add(new TypeStruct()
                        {
                            TypeID = cst.ConfSetupTypeID,
                            TypeName = cst.Name,
                            IsConference = true
                        });
				}
			}

			return types;
		}

		/// <summary>
		/// Loads a list of room types excluding hourly conference and ghost rooms
		/// </summary>
		/// <param name="pInclGhostRoom"></param>
		/// <returns></returns>
		public static List<TypeStruct> LoadRoomTypesExclHourlyConf( bool pInclGhostRoom )
		{
			// Keeps active 24-hour types that are neither conference nor conference-room types.
			// Ghost-room types are kept only when pInclGhostRoom is true, and cache order is
			// preserved without sorting.
			var types = new List<TypeStruct>( );

			if( SdlCache.ProductTypes != null )
			{
				foreach(var pt in SdlCache.ProductTypes)
				{
					if( pt.IsActive && pt.Is24Hours && !pt.IsConference && !pt.IsConferenceRoom )
					{
						if( pInclGhostRoom || !pt.IsGhostRoom )
							types.Add( new TypeStruct
										{
											TypeID = pt.ProductTypeID , TypeName = pt.Name
										} );
					}
				}
			}

			return types;
		}

		/// <summary>
		/// Check For Duplicates
		/// </summary>
		/// <param name="pTableType">Table Type</param>
		/// <param name="pSelectedOptionID">Selected Option ID</param>
		/// <param name="pSecondarySelectedOptionID">Secondary Selected Option ID</param>
		/// <param name="pItemID">Row Item ID</param>
		/// <param name="pValue">Value Searched For</param>
		/// <returns></returns>
		public static async Task<string> CheckDataTableForDuplicates(TableType pTableType, int pSelectedOptionID, int pSecondarySelectedOptionID, int pItemID, string pValue)
		{
			// Returns an empty string when the value is free, or a ready-made message when it
			// clashes. Some options are checked against cached lists; the rest fall through to a
			// database query.
			TableData tableData = new TableData();
			
			// This flag is never set to true, so every path that reaches the database check
			// resolves its table through GetTableInfo.
			var checkedHardCoded = false;
			string whereString = string.Empty;
			if( pTableType == TableType.ttRooms )
			{
				if( pSelectedOptionID == 1 ) //Room Types
				{
					// Cached checks compare names with IsSameText, so " Suite " and "suite" clash.
					// The row with ID pItemID is skipped, so an edited row never clashes with
					// itself.
					var prodType = SdlCache.ProductTypes.FirstOrDefault(x => x.ProductTypeID != pItemID &&
								   IsSameText(x.Name, pValue));
					if(prodType != null && prodType.ProductTypeID > 0)
						return GetDuplicateErrorText("Room Type", pValue, prodType.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 2 ) //Rooms
				{
					// Room names are checked only among accommodation products within the room
					// type given by pSecondarySelectedOptionID. The same name under another room
					// type is allowed.
					var prodType = SdlCache.Products.FirstOrDefault(x => x.ProductTypeType == ProductTypeTypes.ttAccommodation && x.ProductTypeID == pSecondarySelectedOptionID
																		&& x.ProductTypeID != pItemID &&
									 IsSameText(x.Name, pValue));
					if(prodType != null && prodType.ProductID > 0)
						return GetDuplicateErrorText("Room", pValue, prodType.IsActive);

					return string.Empty;
				}
			}
			else if( pTableType == TableType.ttGeneralSetup )
			{
				if( pSelectedOptionID == 1 ) //Expense Type
				{
					var expType = SdlCache.ExpenseTypes.FirstOrDefault(x => x.ExpenseTypeID != pItemID &&
								   IsSameText(x.Name, pValue));
					if(expType != null && expType.ExpenseTypeID > 0)
						return GetDuplicateErrorText("Expense Type", pValue, expType.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 2 ) //Product Status
				{
					var prodStatus = SdlCache.ProductStatuses.FirstOrDefault(x => x.ProductStatusID != pItemID &&
								   IsSameText(x.Name, pValue));
					if(prodStatus != null && prodStatus.ProductStatusID > 0)
						return GetDuplicateErrorText("Housekeeping Status", pValue, prodStatus.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 3 ) //Reservation Statuses
				{
					// Reservation statuses and types are checked on Code, matching the column that
					// GetTableInfo saves for them.
					var resStatus = SdlCache.ReservationStatuses.FirstOrDefault(x => x.ReservationStatusID != pItemID &&
								   IsSameText(x.Code, pValue));
					if(resStatus != null && resStatus.ReservationStatusID > 0)
						return GetDuplicateErrorText("Reservation Status", pValue, resStatus.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 4 ) //Reservation Types
				{
					var resType = SdlCache.ResTypes.FirstOrDefault(x => x.ReservationTypeID != pItemID &&
								   IsSameText(x.Code, pValue));
					if(resType != null && resType.ReservationTypeID > 0)
						return GetDuplicateErrorText("Reservation Type", pValue, resType.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 8 ) //Payment Types
				{
					var payType = SdlCache.PaymentTypes.FirstOrDefault(x => x.PaymentTypeID != pItemID &&
								   IsSameText(x.Name, pValue));
					if(payType != null && payType.PaymentTypeID > 0)
						return GetDuplicateErrorText("Payment Type", pValue, payType.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 11 ) //Reservation Reasons
				{
					var resReason = SdlCache.ReservationReasons.FirstOrDefault(x => x.ReservationReasonID != pItemID &&
								   IsSameText(x.Description, pValue));
					if(resReason != null && resReason.ReservationReasonID > 0)
						return GetDuplicateErrorText("Reservation Reason", pValue, resReason.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 12 ) //Refund Types
				{
					// Refund types have no cache check. The filter limits the database check to
					// refund rows, so a plain payment type with the same name does not count as a
					// clash.
					whereString = " PaymentTypeID NOT IN (" + ((int)PaymentType.ptCash).ToString() + "," + ((int)PaymentType.ptCharge).ToString() + ") AND ShowRefund =" + DatabaseHandler.SQLBoolean(true);
				}
				else if( pSelectedOptionID == 13 ) //Levies
				{
					var levy = SdlCache.Levies.FirstOrDefault(x => x.mLevyID != pItemID &&
								   IsSameText(x.mName, pValue));
					if(levy.mLevyID > 0)
						return GetDuplicateErrorText("Levy", pValue, levy.mIsActive);

					return string.Empty;
				}
                else if(pSelectedOptionID == 15) //Taxes
                {
                    var tax = SdlCache.Taxes.FirstOrDefault(x => x.mTaxID != pItemID &&
                                   IsSameText(x.mName, pValue));
                    if(tax.mTaxID > 0)
                        return GetDuplicateErrorText("Tax", pValue, tax.mIsActive);

                    return string.Empty;
                }

                else if( pSelectedOptionID == 17 ) //Terminal Setup
				{
					var terminal = SdlCache.Terminals.FirstOrDefault(x => x.PosTerminalID != pItemID &&
								   (IsSameText(x.TermName, pValue) || IsSameText(x.TermNo, pValue)));
					if(terminal != null && terminal.PosTerminalID > 0)
						return GetDuplicateErrorText("Terminal", pValue, terminal.IsActive);

					return string.Empty;
				}
				if( pSelectedOptionID == 18 ) //Meal Category
				{
					var mealCat = SdlCache.MealCategories.FirstOrDefault(x => x.MealCategoryID != pItemID &&
								   IsSameText(x.Description, pValue));
					if(mealCat != null && mealCat.MealCategoryID > 0)
						return GetDuplicateErrorText("Meal Category", pValue, mealCat.IsActive);

					return string.Empty;
				}
			}
			else if( pTableType == TableType.ttConferenceSetup )
			{
				if( pSelectedOptionID == 1 ) //Conference set-ups
				{
					// Setup names only have to be unique within their own setup type.
					whereString = " ConferenceSetupTypeID=" + pSecondarySelectedOptionID.ToString();
				}
			}

			if( !checkedHardCoded )
			{
				tableData = GetTableInfo( pSelectedOptionID , pTableType );
			}

			// Item2 carries the existing row's active flag. It decides whether the message
			// suggests reactivating that row.
			var duplicateContent = await DataTableDuplicateCheck(tableData, pValue, pItemID, whereString);

			if( duplicateContent != null && !string.IsNullOrEmpty(duplicateContent.Item1))
			{
				return GetDuplicateErrorText( tableData.mDataName, duplicateContent.Item1 , duplicateContent.Item2 );
			}
			return string.Empty;
		}

        public static async Task<ResponseStruct> SaveDataTableEntry(TableType pTableType, int pSelectedOptionID, int pItemID,  string pValue)
        {
            ResponseStruct response = new ResponseStruct();
            // The response ID starts as the given item ID. An insert replaces it with the newly
            // allocated ID.
            response.ID = pItemID;
            try
            {
                var SQLstr = "";

                var value = DBUtils.SQLString(pValue, false);

                // For titles, a null or "?" value becomes two single-quote characters. This
                // replaces both the SQL value and the text that the duplicate check searches for.
                if( pTableType == TableType.ttGeneralSetup && pSelectedOptionID == 5 )
                {
                    if(value == "NULL" || value == "'?'")
                    {
                        value = pValue = "''";
                    }
                }

                // The duplicate check runs before any write and passes -1 as the secondary option.
                // A clash returns its message with Result false and nothing is saved.
                var duplicateText = await CheckDataTableForDuplicates(pTableType, pSelectedOptionID, -1, pItemID, pValue);
                if(!string.IsNullOrEmpty(duplicateText))
                {
                    response.Result = false;
                    response.MessageText = duplicateText;
                    return response;
                }

                // Get the correct table info for the selected table
                TableData tableData = GetTableInfo( pSelectedOptionID , pTableType );
                // A negative item ID means insert: the next sequence value is taken and only the
                // ID, display column and IsActive=true are written. Any other ID updates the
                // display column alone.
                if (pItemID < 0)
                {
                    var newID = await GetNextValue(tableData.mTableName);
                    SQLstr = "INSERT INTO " + tableData.mTableName + " (" + tableData.mFieldNameID + "," + tableData.mDisplay1FieldName + ",IsActive) VALUES (" + DBUtils.SQLSetIdStr(newID) + "," + value + "," + DatabaseHandler.SQLBoolean(true) + ")";
                    response.ID = newID;
                }
                else
                {
                    SQLstr = "UPDATE " + tableData.mTableName + " SET " + tableData.mDisplay1FieldName + "=" + value + " WHERE " + tableData.mFieldNameID + "=" + pItemID.ToString();
                }
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand( SQLstr );
                    // Success depends on at least one row being written. MessageText carries the
                    // table's display name either way.
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        response.Result = true;
                        response.MessageText = tableData.mDataName;
                    }
                    else
                    {
                        response.Result = false;
                        response.MessageText = tableData.mDataName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save data", ex);
            }
            return response;
        }

	    /// <summary>
	    /// The second option map, used by delete, duplicate check and save. Options with no case
	    /// keep TableData's initial values. Accounts, suppliers, contacts and devices set no
	    /// display column here.
	    /// </summary>
	    private static TableData GetTableInfo(int pSelectedOptionID, TableType pTableType)
	    {
		    TableData tableData = new TableData();
		    if( pTableType == TableType.ttAccounts || pTableType == TableType.ttSuppliers)
		    {
			    tableData.mTableName = SdlCache.GetSharedTableName("SdAccounts");
			    tableData.mFieldNameID = "AccountID";
			    tableData.mDataName = "Account";
		    }
		    else if( pTableType == TableType.ttContacts )
		    {
			    tableData.mTableName = SdlCache.GetSharedTableName("SdContacts");
			    tableData.mFieldNameID = "ContactID";
			    tableData.mDataName = "Contact";
            }
            else if(pTableType == TableType.ttDeviceSetup)
            {
                tableData.mTableName = "PaymentDevices";
                tableData.mFieldNameID = "PaymentDeviceID";
                tableData.mDataName = "Payment Device";
            }

            else if( pTableType == TableType.ttGeneralSetup )
		    {
                // Name is the default display column for general setup; cases that store their
                // text elsewhere override it.
                tableData.mDisplay1FieldName = "Name";
                switch( pSelectedOptionID )
				{
					case 0: // Referal
						tableData.mTableName = "SdlReferals";
						tableData.mFieldNameID = "ReferalID";
						tableData.mDataName = "Business Source";
						break;
					case 1: // Expense Types
						tableData.mTableName = "SdlExpenseTypes";
						tableData.mFieldNameID = "ExpenseTypeID";
						tableData.mDataName = "Expense Type";
						break;
					case 2: // Product Statuses
						tableData.mTableName = "SdlProductStatuses";
						tableData.mFieldNameID = "ProductStatusID";
						tableData.mDisplay1FieldName = "Code";
						tableData.mDataName = "Product Status";
						break;
					case 3: // Reservation Statuses
						tableData.mTableName = "SdlReservationStatuses";
						tableData.mFieldNameID = "ReservationStatusID";
						tableData.mDisplay1FieldName = "Code";
						tableData.mDataName = "Reservation Status";
						break;
					case 4: // Reservation Types
						tableData.mTableName = "SdlReservationTypes";
						tableData.mFieldNameID = "ReservationTypeID";
						tableData.mDisplay1FieldName = "Code";
						tableData.mDataName = "Reservation Type";
						break;
					case 5: // Titles		
						tableData.mTableName = "SdlTitles";
						tableData.mFieldNameID = "TitleID";
						tableData.mDataName = "Title";
						break;
					case 6: // Bank Account Types
						tableData.mTableName = "SdlBankAccountTypes";
						tableData.mFieldNameID = "BankAccountTypeID";
						tableData.mDataName = "Bank Account";
						break;
					case 7: // Credit Card Types
						tableData.mTableName = "SdlCCardTypes";
						tableData.mFieldNameID = "CCardTypeID";
						tableData.mDataName = "Credit Card Type";
						break;
					case 8: // Payment Types
						tableData.mTableName = "SdlPaymentTypes";
						tableData.mFieldNameID = "PaymentTypeID";
						tableData.mDataName = "Payment Type";
						break;
					case 9: // Res Text1
						tableData.mTableName = "SdlMarketCategories";
						tableData.mFieldNameID = "MarketCategoryID";
						// Uses the venue's label when it is set, and a fixed fallback name when it
						// is empty.
						tableData.mDataName = !string.IsNullOrEmpty( SdlCache.ActiveVenue.ReservationText1 ) ? SdlCache.ActiveVenue.ReservationText1 : "Reservation Text 1";
						break;
					case 10: // Res Text3
						tableData.mTableName = "SdlReservationText3s";
						tableData.mFieldNameID = "ReservationText3ID";
						tableData.mDataName = !string.IsNullOrEmpty( SdlCache.ActiveVenue.ReservationText3 ) ? SdlCache.ActiveVenue.ReservationText3 : "Reservation Text 3";
						break;
					case 11: // Res Reasons
						tableData.mTableName = "SdlReservationReasons";
						tableData.mFieldNameID = "ReservationReasonID";
						tableData.mDisplay1FieldName = "Description";
						tableData.mDataName = "Reservation Reason";
						break;
					case 12: // Refund Types
						tableData.mTableName = "SdlPaymentTypes";
						tableData.mFieldNameID = "PaymentTypeID";
						tableData.mDataName = "Refund Type";
						break;
					case 13: // Levies
						tableData.mTableName = "SdlLevies";
						tableData.mFieldNameID = "LevyID";
						tableData.mDataName = "Levy";
						break;
                    case 15: // Taxes
                        tableData.mTableName = "SdlTaxes";
                        tableData.mFieldNameID = "TaxID";
                        tableData.mDataName = "Tax";
                        break;
                    case 17: // Terminals 
						tableData.mTableName = "SdPosTerminals";
						tableData.mFieldNameID = "PosTerminalID";
						tableData.mDisplay1FieldName = "TerminalName";
						tableData.mDataName = "Terminal";
						break;
					case 18: // Meal Category 
						tableData.mTableName = "SdlMealCategory";
						tableData.mFieldNameID = "MealCategoryID";
						tableData.mDisplay1FieldName = "Description";
						tableData.mDataName = "Meal Category";
						break;
					case 19: // Discount Reasons 
						tableData.mTableName = "SdlDiscountReasons";
						tableData.mFieldNameID = "DiscountReasonID";
						tableData.mDisplay1FieldName = "DiscountReason";
						tableData.mDataName = "Discount Reason";
						break;
					case 21: // Revenue Centres 
						tableData.mTableName = "SdlPosRevenueCentres";
						tableData.mFieldNameID = "POSRevenueID";
						tableData.mDataName = "Revenue Centre";
						break;
					case 22: // Company Source
						tableData.mTableName = "SdlCompanySources";
						tableData.mFieldNameID = "CompanySourceID";
						tableData.mDataName = "Company Source";
						break;
					case 23: // Housekeeping Locations
                        tableData.mDisplay1FieldName = "Name";
						tableData.mTableName = "SdlHousekeepingLocations";
						tableData.mFieldNameID = "LocationID";
						tableData.mDataName = "Housekeeping Location";
						break;
				}
		    }
		    else if( pTableType == TableType.ttRooms )
		    {
			    switch( pSelectedOptionID )
			    {
				    case 1: // Room Types
					    tableData.mTableName = "SdlProductTypes";
					    tableData.mFieldNameID = "ProductTypeID";
					    tableData.mDataName = "Room Type";
					    break;
				    case 2: // Rooms 
					    tableData.mTableName = "SdlProducts";
					    tableData.mFieldNameID = "ProductID";
					    tableData.mDataName = "Room";
					    break;
			    }
		    }
		    else if( pTableType == TableType.ttContactsSetup )
		    {
			    switch( pSelectedOptionID )
			    {
				    case 1: // Ctext1
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlContactText1s";
					    tableData.mFieldNameID = "ContactText1ID";
					    tableData.mDataName = SdlCache.ActiveVenue.ContactText1;
					    break;
				    case 2: // Ctext2
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlContactText2s";
					    tableData.mFieldNameID = "ContactText2ID";
					    tableData.mDataName = SdlCache.ActiveVenue.ContactText2;
					    break;
				    case 3: // Relationship
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlRelationshipTypes";
					    tableData.mFieldNameID = "RelationshipTypeID";
					    tableData.mDataName = "Relationship";
					    break;
				    case 4: // Speciality
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlSpecialities";
					    tableData.mFieldNameID = "SpecialityID";
					    tableData.mDataName = "Speciality";
					    break;
				    case 5: // Request
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlRequests";
					    tableData.mFieldNameID = "RequestID";
					    tableData.mDataName = "Request";
					    break;
				    case 6: // Ethnicity
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlEthnicities";
					    tableData.mFieldNameID = "EthnicityID";
					    tableData.mDataName = "Ethnicity";
					    break;
				    case 7: // Reason
					    tableData.mDisplay1FieldName = "Reason";
					    tableData.mTableName = "SdlVisitReasons";
					    tableData.mFieldNameID = "VisitReasonID";
					    tableData.mDataName = "Visit Reason";
					    break;
				    case 8: // Language
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlLanguages";
					    tableData.mFieldNameID = "LanguageID";
					    tableData.mDataName = "Language";
					    break;
				    case 9: // Religion
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlReligions";
					    tableData.mFieldNameID = "ReligionID";
					    tableData.mDataName = "Religion";
					    break;
				    case 10: // TaskType
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SlTaskTypes";
					    tableData.mFieldNameID = "TaskTypeID";
					    tableData.mDataName = "Task Type";
					    break;
				    case 11: // Status
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SlStatus";
					    tableData.mFieldNameID = "StatusID";
					    tableData.mDataName = "Person Status";
					    break;
			    }
		    }
		    else if( pTableType == TableType.ttPOSSetup )
		    {
			    switch( pSelectedOptionID )
			    {
				    case 1: // Storage Areas
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlStorageAreas";
					    tableData.mFieldNameID = "AreaID";
					    tableData.mDataName = "Storage Area";
					    break;
				    case 2: // Modifiers
					    tableData.mDisplay1FieldName = "POSComment";
					    tableData.mTableName = "SdlPOSComments";
					    tableData.mFieldNameID = "POSCommentID";
					    tableData.mDataName = "Modifier";
					    break;
				    case 3: // Revenue Centres
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlPosRevenueCentres";
					    tableData.mFieldNameID = "POSRevenueID";
					    tableData.mDataName = "Revenue Centre";
					    break;
				    case 4: // Terminals
					    tableData.mDisplay1FieldName = "TerminalName";
					    tableData.mTableName = "SdPosTerminals";
					    tableData.mFieldNameID = "PosTerminalID";
					    tableData.mDataName = "Terminal";
					    break;
				    case 5: // Void Reasons
					    tableData.mDisplay1FieldName = "POSVoidReason";
					    tableData.mTableName = "SdlPOSVoidReasons";
					    tableData.mFieldNameID = "POSVoidReasonID";
					    tableData.mDataName = "POS Void Reason";
					    break;
				    case 6: // Pre-Defined Table
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "[Pre-Defined Tables]";
					    tableData.mFieldNameID = "TableID";
					    tableData.mDataName = "Pre-Defined Table";
					    break;
				    case 7: // Discount Reasons
					    tableData.mDisplay1FieldName = "DiscountReason";
					    tableData.mTableName = "SdlDiscountReasons";
					    tableData.mFieldNameID = "DiscountReasonID";
					    tableData.mDataName = "Discount Reason";
					    break;
				    case 8: // Cash Denominations
					    tableData.mDisplay1FieldName = "CashDenominationType";
					    tableData.mTableName = "SdlCashDenominations";
					    tableData.mFieldNameID = "CashDenominationID";
					    tableData.mDataName = "Cash Denomination";
						break;
                    case 9: // Issue Reasons
                        tableData.mDisplay1FieldName = "Reason";
                        tableData.mTableName = "SdlIssueReasons";
                        tableData.mFieldNameID = "ReasonID";
                        tableData.mDataName = "Stock Issue Reason";
                        break;
                    case 10: // Payout Reasons
                        tableData.mDisplay1FieldName = "Reason";
                        tableData.mTableName = "SdlPayoutReasons";
                        tableData.mFieldNameID = "PayoutID";
                        tableData.mDataName = "Payout Reason";
                        break;
                    case 11: // Volumes
                        tableData.mDisplay1FieldName = "Name";
                        tableData.mTableName = "SdlProductVolumes";
                        tableData.mFieldNameID = "VolumeID";
                        tableData.mDataName = "Product Volume";
                        break;
                    case 12: // Weights
                        tableData.mDisplay1FieldName = "Name";
                        tableData.mTableName = "SdlProductWeights";
                        tableData.mFieldNameID = "WeightID";
                        tableData.mDataName = "Product Weight";
                        break;
                }
		    }
		    else if( pTableType == TableType.ttConferenceSetup )
		    {
			    switch( pSelectedOptionID )
			    {
				    case 1: // Setups
					    tableData.mDisplay1FieldName = "Description";
					    tableData.mTableName = "SdlConferenceSetups";
					    tableData.mFieldNameID = "ConferenceSetupID";
					    tableData.mDataName = "Setup";
					    break;
				    case 2: // Types
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlConferenceTypes";
					    tableData.mFieldNameID = "ConferenceTypeID";
					    tableData.mDataName = "Type";
					    break;
				    case 3: // Menu Items
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlConferenceMenuItems";
					    tableData.mFieldNameID = "ConferenceMenuItemID";
					    tableData.mDataName = "Menu Item";
					    break;
				    case 4: // Display Sequences
					    tableData.mDisplay1FieldName = "Name";
					    tableData.mTableName = "SdlConferenceSetupTypes";
					    tableData.mFieldNameID = "ConferenceSetupTypeID";
					    tableData.mDataName = "Display Sequence";
					    break;
			    }
		    }

		    return tableData;
	    }

	    /// <summary>
	    /// True for the three table types whose names DoDataTablesSetup and GetTableInfo resolve
	    /// through GetSharedTableName.
	    /// </summary>
	    private static bool useSharedDatabase(TableType pTableType)
		{
		    return (pTableType == TableType.ttContacts || pTableType == TableType.ttAccounts || pTableType == TableType.ttSuppliers);
		}
        /// <summary>
        /// True only for the exact name "SdAccounts". The loader uses it alongside an identical
        /// name test to decide on the credit-limit columns.
        /// </summary>
        private static bool addCreditLimitCol(string pTableName)
        {
            return pTableName == "SdAccounts";
        }

        /// <summary>
		/// Check DataTable For Duplicate Values
		/// </summary>
		/// <param name="pTableData">Table information to search</param>
		/// <param name="pValue">Value</param>
		/// <param name="pID">ID Value</param>
		/// <param name="pWhereString">Where Condition</param>
		/// <returns></returns>
		public static async Task<Tuple<string, bool>> DataTableDuplicateCheck(TableData pTableData, string pValue,
                                    int pID = -1, string pWhereString = "")
	    {
		    // The value is sent as a parameter, so its text cannot change the query. The row with
		    // ID pID, -1 by default, is excluded.
		    try
		    {
				// A null or empty value skips the query and returns an empty name with active
				// false, which callers treat as no duplicate.
				if( !string.IsNullOrEmpty( pValue ) )
				{
					string selectStr = "SELECT X." + pTableData.mDisplay1FieldName + ",X.isActive ";
					selectStr += " FROM " + pTableData.mTableName + " X WITH (NOLOCK)";
					selectStr += " WHERE X." + pTableData.mDisplay1FieldName + " = @Value AND X." + pTableData.mFieldNameID + " <> " + pID.ToString( );
					// An extra filter is ANDed on, as CheckDataTableForDuplicates does for refund
					// types and conference setups.
					selectStr += ( string.IsNullOrEmpty( pWhereString ) ? ";" : " AND " + pWhereString + ";" );

					using(var DB = DatabaseHandler.GetDatabaseHandler())
					{
						DB.CreateCommand(selectStr);
						DB.AddParameter("@Value", DbType.String, pValue);

						using(DbDataReader SQLdta = await DB.ExecuteReader(true))
						{
							while(await SQLdta.ReadAsync())
							{
								string name = await DB.SQLGetString(SQLdta, 0);
								bool isActive = await DB.SQLGetBoolean(SQLdta, 1);
								// The first matching row is returned at once. Equality is tested
								// in SQL, so case follows the column's collation, not IsSameText.
								return Tuple.Create(name, isActive);
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "Error in TableSetup.DataTableDuplicateCheck " , ex );
			}
			return Tuple.Create("", false);
		}

        /// <summary>
		/// Delete Value In A Column Of A Table By ID
		/// </summary>
		/// <param name="pTableName">Table Name for Deleting</param>
		/// <param name="pColumnName">Column Name for Deleting</param>
		/// <param name="pDelID">ID of Row to Delete</param>
		/// <returns></returns>
		public static async Task<int> DeleteIDFromColumn( string pTableName , string pColumnName , int pDelID  )
		{
			try
			{
					using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					// Hard-deletes every row whose column equals the ID and returns the number
					// removed. Failures are rethrown with the exception text in the message.
					string selectStr = "DELETE FROM " + pTableName + " WHERE " + pColumnName + "=" + pDelID.ToString( );
					DB.CreateCommand(selectStr);
					DB.SetCommandTimeout(0);
					return await DB.ExecuteNonQuery();
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "Error deleting ID for Column from Table: " + ex );
			}
		}

		/// <summary>
		/// Change Value In A Column Of A Table By ID
		/// </summary>
		/// <param name="pTableName">Table Name for Updating</param>
		/// <param name="pColumnName">Column Name for Updating</param>
		/// <param name="pNewID">New ID for Column to Use</param>
		/// <param name="pOldID">Old ID for Column to Replace</param>
		/// <returns></returns>
		public static async Task<int> ChangeIDForColumn( string pTableName , string pColumnName , int pNewID , int pOldID )
		{

			try
			{
					using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					// Repoints every row holding the old ID to the new one, for example after
					// merging records, and returns the number of rows changed.
					string selectStr = "UPDATE " + pTableName + " SET " + pColumnName + "=" + DBUtils.SQLSetIdStr(pNewID) + " WHERE " + pColumnName + "=" + pOldID.ToString();
					DB.CreateCommand(selectStr);
					DB.SetCommandTimeout(0);
					return await DB.ExecuteNonQuery();
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "Error deleting ID for Column from Table: " + ex );
			}

		}

		/// <summary>
		/// Retrieve Merge Contacts Data
		/// </summary>
		/// <param name="pDefaultContactID"></param>
		/// <returns>struct - Contact Data</returns>
		public static async Task<List<MergeContactsData>> GetMergeContactsData(int pDefaultContactID)
		{
			List<MergeContactsData> result = new List<MergeContactsData>( );
			try
			{
				string selectStr;

                // Selects guest contacts other than the default contact and the Out of Service
                // placeholder, ordered by last name, first name, then ID.
                selectStr = "SELECT C.ContactID,C.Firstname,C.Lastname,C.IDNo,C.TelNumberHome,C.AddressHomeProv,C.AddressHomeCode,C.AddressHomeAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE ContactTypeID=" + ((int)Contacts.ctGuest).ToString() + " AND C.Lastname != 'Out of Service' AND C.ContactID != " + pDefaultContactID.ToString() + " ORDER BY C.Lastname,C.Firstname,C.ContactID";

				using( var DB = DatabaseHandler.GetDatabaseHandler( ) )
				{
					DB.CreateCommand( selectStr );

					using( DbDataReader SQLdta = await DB.ExecuteReader(true) )
					{
						while( await SQLdta.ReadAsync( ) )
						{
							// GetString throws on a null column, so a guest with any of these
							// fields null fails the whole call. The address joins province, code
							// and street text with no separator.
							result.Add( new MergeContactsData
										{
											ContactID = await DB.SQLGetId( SQLdta , 0 ) ,
											Firstname = SQLdta.GetString( 1 ) ,
											Lastname = SQLdta.GetString( 2 ) ,
											IDNo = SQLdta.GetString( 3 ) ,
											TelNumberHome = SQLdta.GetString( 4 ) ,
											Address = SQLdta.GetString( 5 ) + SQLdta.GetString( 6 ) + SQLdta.GetString( 7 )
										} );
						}
					}
				}
			}
			catch( Exception ex )
			{
				throw new Exception( "Error getting Merge Contact Data: " + ex );
			}
			return result;
		}

		/// <summary>
		/// Import Revenue Projections from an Excel Spreadsheet to the the database
		/// </summary>
		/// <param name="pRevenueList">List of Revenue Data</param>
		/// <param name="pRevID">ID to set sequence number to</param>
		/// <returns>Result</returns>
		public static async Task<bool> ImportRevenueProjections(List<RevenueStruct> pRevenueList, int pRevID)
		{
			bool result = false;

			try
			{
					using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					string SQLstr = "INSERT INTO SdlRevenue " +
						"(" +
						"RevenueID, RevenueDate, " +
						"ConfirmedAmount1, ConfirmedAmount2, ConfirmedAmount3, ConfirmedAmount4, ConfirmedAmount5, ConfirmedAmount6, ConfirmedAmount7, ConfirmedAmount8, ConfirmedAmount9, ConfirmedAmount10, ConfirmedAmount11, ConfirmedAmount12, " +
						"ProvisionalAmount1, ProvisionalAmount2, ProvisionalAmount3, ProvisionalAmount4, ProvisionalAmount5, ProvisionalAmount6, ProvisionalAmount7, ProvisionalAmount8, ProvisionalAmount9, ProvisionalAmount10, ProvisionalAmount11, ProvisionalAmount12" +
						") VALUES " +
						"(" +
						"@RevenueID, @Date, " +
						"@ConfirmedAmount1, @ConfirmedAmount2, @ConfirmedAmount3, @ConfirmedAmount4, @ConfirmedAmount5, @ConfirmedAmount6, @ConfirmedAmount7, @ConfirmedAmount8, @ConfirmedAmount9, @ConfirmedAmount10, @ConfirmedAmount11, @ConfirmedAmount12, " +
						"@ProvisionalAmount1, @ProvisionalAmount2, @ProvisionalAmount3, @ProvisionalAmount4, @ProvisionalAmount5, @ProvisionalAmount6, @ProvisionalAmount7, @ProvisionalAmount8, @ProvisionalAmount9, @ProvisionalAmount10, @ProvisionalAmount11, @ProvisionalAmount12)";

					List<DBParam> parms = new List<DBParam>();

					DBParam parm;

					// One INSERT is run per revenue entry. Index 0 of each amounts array maps to
					// parameter 1 and index 11 to parameter 12, so both arrays need at least
					// twelve items.
					foreach (RevenueStruct revenue in pRevenueList)
					{
						parm = new DBParam();
						parm.Name = "@RevenueID";
						parm.DBType = DbType.Int32;
						parm.Value = revenue.RevenueID;
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount1";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[0];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount2";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[1];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount3";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[2];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount4";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[3];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount5";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[4];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount6";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[5];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount7";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[6];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount8";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[7];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount9";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[8];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount10";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[9];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount11";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[10];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ConfirmedAmount12";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ConfirmedAmounts[11];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount1";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[0];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount2";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[1];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount3";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[2];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount4";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[3];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount5";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[4];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount6";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[5];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount7";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[6];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount8";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[7];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount9";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[8];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount10";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[9];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount11";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[10];
						parms.Add(parm);

						parm = new DBParam();
						parm.Name = "@ProvisionalAmount12";
						parm.DBType = DbType.Decimal;
						parm.Value = revenue.ProvisionalAmounts[11];
						parms.Add(parm);

						// Each insert runs on its own without a transaction, so a failure part-way
						// through leaves earlier rows in place.
						DB.CreateCommand(SQLstr);
						DB.SetCommandTimeout(0);

						foreach (DBParam p in parms)
						{
							DB.AddParameter(p.Name, p.DBType, p.Value);
						}
						await DB.ExecuteNonQuery();
					}

					// Update Sequence number after import
					parms = new List<DBParam>();
					parm = new DBParam();
					parm.Name = "@RevID";
					parm.DBType = DbType.Int32;
					parm.Value = pRevID;
					parms.Add(parm);

					// After the inserts, sets the stored next value for the SdlRevenue sequence to
					// pRevID. The method returns true only if that update changed a row.
					DB.CreateCommand("UPDATE SsSequences SET NextValue=@RevID WHERE TableName='SdlRevenue'");
					DB.SetCommandTimeout(0);

					foreach (DBParam p in parms)
					{
						DB.AddParameter(p.Name, p.DBType, p.Value);
					}
					result = await DB.ExecuteNonQuery() > 0;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error Importing Revenue Projections: " + ex);
			}
			return result;
		}

		/// <summary>
		/// Gets data and checks if a payment reason already exists
		/// </summary>
		/// <param name="pTableName">Table to check Reasons</param>
		/// <param name="pFieldName">Reason Field</param>
		/// <param name="pReason">Reason</param>
		/// <returns>Exists</returns>
		public static async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
		{
			try
			{
				// Loads every value of the column and compares in memory after trimming and
				// upper-casing; for example, " spillage " matches "SPILLAGE". A null reason throws
				// and is rethrown wrapped.
				var data = await SdlCache.GetDataSet("SELECT " + pFieldName + " FROM " + pTableName + " WITH (NOLOCK);");

				DataTable table = SdlCache.GetDataTable(data);
				foreach (DataRow r in table.Rows)
				{
					if (Convert.ToString(r[0]).ToUpper().Trim() == pReason.ToUpper().Trim())
						return true;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error checking if Reason exists: " + ex);
			}
			return false;
		}

		#region NEW DATATABLE FUNCTIONS - OVERALL DESIGN UPDATE

		/// <summary>
		/// Saves information for new General Setup Tables
		/// </summary>
		/// <param name="pData">Data to save</param>
		/// <returns>Result</returns>
		public static async Task<ResponseStruct> SaveDataTableRow(SaveDataTableRowStruct pData)
		{
			ResponseStruct response = new ResponseStruct();
			// Same insert-or-update rule as SaveDataTableEntry, but with no duplicate check and no
			// MessageText. The handler is disposed in the finally block.
			var DB = DatabaseHandler.GetDatabaseHandler();
			try
			{
				string SQLstr = "";
				var id = -1;
				if (pData.ID < 0)
				{
					id = await GetNextValue(pData.TableName);
					SQLstr = "INSERT INTO " + pData.TableName + " (" + pData.IDFieldName + "," + pData.Display1FieldName + ",IsActive) VALUES (" + DBUtils.SQLSetIdStr(id) + "," + DBUtils.SQLString(pData.Display1, false) + "," + DatabaseHandler.SQLBoolean(true) + ")";
					response.ID = id;
				}
				else
				{
					SQLstr = "UPDATE " + pData.TableName + " SET " + pData.Display1FieldName + "=" + DBUtils.SQLString(pData.Display1, false) + " WHERE " + pData.IDFieldName + "=" + pData.ID.ToString();
					response.ID = pData.ID;
				}
				DB.CreateCommand(SQLstr);
				if (await DB.ExecuteNonQuery() > 0)
				{
					response.Result = true;
				}
				else
				{
					response.Result = false;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not save data", ex);
			}
			finally
			{
				DB?.Dispose();
			}
			return response;
		}

		/// <summary>
		/// Loads a Data Table List for New General Setup Tables
		/// </summary>
		/// <param name="pData">Data</param>
		/// <returns>List of Entries</returns>
		public static async Task<List<DataTableReturnDataStruct>> LoadDataTableList(DataTableListStruct pData)
		{
			List<DataTableReturnDataStruct> result = new List<DataTableReturnDataStruct>();
			try
			{
				// Parameterised counterpart of LoadTableSetupList. The display 2 column is added
				// only when Columns is 2, and the reads below use fixed ordinals.
				string SQLstr = "SELECT " + pData.IDFieldName + "," + pData.Display1FieldName;

				if( pData.Columns == 2 )
				{
					SQLstr += "," + pData.Display2FieldName;
				}
				if(pData.TableName == "SdlPOSComments")
				{
					SQLstr += ",GroupID";
					SQLstr += ",ProductID";
				}
				if(pData.TableName == "SdPosTerminals")
				{
					SQLstr += ",(SELECT P.Name FROM SdlPOSRevenueCentres P WITH (NOLOCK) WHERE P.POSRevenueID = SdPosTerminals.RevGroup)";
				}
                if(pData.TableName == "SdAccounts")
                {
                    SQLstr += ",CreditLimit";
                    SQLstr += ",HasCreditLimit";
                    SQLstr += ",DailyCreditLimit";
                    SQLstr += ",HasDailyCreditLimit";
                }
                // When the POS application may run, the two fixed revenue-centre IDs shown are
                // deactivated before the list is read, so they never appear among active rows.
                if (pData.TableName == "SdlPosRevenueCentres" && pData.MayExecPosApp)
				{
					var data = await SdlCache.GetDataSet("UPDATE SdlPOSRevenueCentres SET IsActive = " + DatabaseHandler.SQLBoolean(false) + " WHERE POSRevenueID = 3 " +
						"UPDATE SdlPOSRevenueCentres SET IsActive = " + DatabaseHandler.SQLBoolean(false) + " WHERE POSRevenueID = 4");
				}

				SQLstr += " FROM " + pData.TableName + " WITH (NOLOCK)";

                // Payment devices are listed without an IsActive filter. For all other tables,
                // ViewDeleted true lists inactive rows.
                if (pData.TableName != "PaymentDevices")
                {
                    SQLstr += " WHERE IsActive=" + DatabaseHandler.SQLBoolean(!pData.ViewDeleted);
				}
				if (pData.Where != null && pData.Where.Trim() != "")
				{
					SQLstr += " AND " + pData.Where;
				}

				// Guest name filters go in as parameters wrapped in wildcards, so "an" is sent as
				// "%an%". Apostrophes therefore need no replacement here.
				bool searchGuests = pData.TableTypeInfo == TableType.ttContacts && pData.SelectedTab == "Guests";
				if (searchGuests)
				{
					if (!string.IsNullOrEmpty(pData.FirstNameText))
					{
						SQLstr += " AND FirstName LIKE @FirstName";
					}

					if (!string.IsNullOrEmpty(pData.LastNameText))
					{
						SQLstr += " AND LastName LIKE @LastName";
					}
				}

				// Only these four tables get an explicit order. Every other table comes back in
				// whatever order the database returns.
				if (pData.TableName == "SdlProductVolumes")
					SQLstr += " ORDER BY CASE WHEN AmountInML >= 0 THEN 1 ELSE 2 END,AmountInML";
				else if (pData.TableName == "SdlProductWeights")
					SQLstr += " ORDER BY CASE WHEN AmountInMG >= 0 THEN 1 ELSE 2 END,AmountInMG";
				else if (pData.TableName == "SdlCashDenominations")
					SQLstr += " ORDER BY CashDenominationType, Value";
				else if (pData.TableName == "SdlPOSComments")
					SQLstr += " ORDER BY GroupID, POSComment";

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLstr);
					DB.SetCommandTimeout(0);
					if (searchGuests)
					{
						if (!string.IsNullOrEmpty(pData.FirstNameText))
							DB.AddParameter("@FirstName", DbType.String, "%" + pData.FirstNameText + "%");
						if (!string.IsNullOrEmpty(pData.LastNameText))
							DB.AddParameter("@LastName", DbType.String, "%" + pData.LastNameText + "%");
					}

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							DataTableReturnDataStruct item = new DataTableReturnDataStruct();
							var id = await DB.SQLGetId(SQLdta, 0);
							item.ID = id;
							// For cash denominations ordinal 1 is read as a numeric type ID. For
							// other tables it is kept as text in TypeIDString.
							if (pData.TableName == "SdlCashDenominations")
							{
								id = await DB.SQLGetId(SQLdta, 1);
								item.CashDenominationsTypeID = id;
							}
							else
							{
								string field1 = await DB.SQLGetString(SQLdta, 1);
								item.TypeIDString = field1;
							}

							// Ordinal 2 is read into Field2 for every table, whatever the column
							// count.
							string field2 = await DB.SQLGetString(SQLdta, 2);
							item.Field2 = field2;
                            // Ordinals 3 to 6 are the credit-limit amounts and flags that were
                            // appended for accounts.
                            if(pData.TableName == "SdAccounts")
                            {
                                decimal limit = await DB.SQLGetDecimal(SQLdta, 3);
                                item.CreditLimit = limit;
                                bool hasLimit = await DB.SQLGetBoolean(SQLdta, 4);
                                item.HasCreditLimit = hasLimit;
                                limit = await DB.SQLGetDecimal(SQLdta, 5);
                                item.DailyLimit = limit;
                                hasLimit = await DB.SQLGetBoolean(SQLdta, 6);
                                item.HasDailyLimit = hasLimit;
                            }
							else if (pData.TableName == "SdlPOSComments")
							{
								field2 = await DB.SQLGetString(SQLdta, 3);
								item.Field3String = field2;
								id = await DB.SQLGetId(SQLdta, 4);
								item.Field4ID = id;
							}
							else
							{
								// Any other table reads ordinal 3 as text; for terminals, that is
								// the revenue centre name from the subquery.
								string field3 = await DB.SQLGetString(SQLdta, 3);
								item.Field3String = field3;
							}

							result.Add(item);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error in LoadDataTableList: " + ex);
			}
			return result;
		}

        /// <summary>
        /// Set all payment devices to inactive except this that we are saving
        /// </summary>
        /// <param name="pProvider">The provider for the payment device we are saving</param>
        /// <returns></returns>
        public static async Task<bool> DeactivateAllDevicesExceptProvider(int pProvider)
        {
            bool result = false;

            // Deactivates every device of any other provider. Devices of the given provider are
            // left as they are.
            string strSql = "UPDATE PaymentDevices SET IsActive=0 WHERE Provider != " + pProvider.ToString() + ";";

            using(var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strSql);
                DB.SetCommandTimeout(0);

                result = await DB.ExecuteNonQuery() > 0;
            }

            // The cached device list is cleared only when some row changed.
            if(result)
            {
                // Force reload of all terminals
                SdlCache.PaymentDevices = null;
            }

            return result;
        }

        /// <summary>
        /// Check if there are any mathcing payment device details in the database
        /// </summary>
        /// <param name="pID">The device ID (Device serial)</param>
        /// <param name="pName">The name of the device</param>
        /// <param name="pProvider">The provider for the Payment device</param>
        /// <returns>string "" if false or  the find item to display</returns>
        public static async Task<string> CheckDeviceDetailExists(string pID, string pName, int pProvider)
        {
            string result = "";
            // Single quotes are doubled so each value stays a valid SQL string literal.
            var sqlName = pName?.Replace("'", "''");
            var sqlID = pID?.Replace("'", "''");

            // Check for the name first
            bool name = false;
            // A name clashes only with a device of the same provider. The ID is checked against
            // both device-ID columns, across all providers.
            if(await DBUtils.Exists("PaymentDevices", " WHERE [Name] = '" + sqlName + "' AND [Provider] = " + pProvider.ToString()))
            {
                result = "'" + pName + "'";
                name = true;
            }

            // Then check for the ID
            if(await DBUtils.Exists("PaymentDevices", " WHERE WCStationID = '" + sqlID + "' OR TJPosID = '" + sqlID + "'"))
            {
                // if we found a name as well us an "and" for the messgae
                if(name == true)
                    result += " and ";
                // Returns an empty string when nothing clashes. Otherwise it returns the quoted
                // matches, for example "'Till 1' and 'ABC123'" when both the name and the ID
                // already exist.
                result += "'" + pID + "'";
            }

            return result;
        }


        #endregion

        /// <summary>
        /// For example, ("Levy", "Tourism", false) gives: Levy "Tourism" already exists but is
        /// inactive. Please either reactivate the existing levy or change the levy name first. With
        /// no type name, only the value is used. The text always ends with a space.
        /// </summary>
        internal static string GetDuplicateErrorText(string typeStr, string pVal, bool pIsActive = true)
        {
            string text;
            if (string.IsNullOrEmpty(typeStr))
            {
                text = pVal + " already exists" +
                       (pIsActive ? ". Please" : " but is inactive. Please either reactivate the existing record or") +
                       " change the name first.";
            }
            else
            {
                text = typeStr + " \"" + pVal + "\" already exists" +
                       (pIsActive ? ". Please" : " but is inactive. Please either reactivate the existing " + typeStr.ToLower() + " or") +
                       " change the " + typeStr.ToLower() + " name first.";
            }
            return text + " ";
        }

        internal static bool IsSameText(string pFirst, string pSecond)
        {
            // Compares after trimming and lower-casing with the current culture. Two nulls count
            // as equal, and a null against any string does not.
            return pFirst?.Trim().ToLower() == pSecond?.Trim().ToLower();
        }
	}
}
