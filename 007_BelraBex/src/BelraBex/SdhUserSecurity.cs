/*
 * Defines the fixed catalogue of application rights and reads and writes which of those rights
 * each user holds in the SxUserAppSecurity table. Each right is identified by its numeric
 * mAppSecuretyID, and each grant row links a UserID to one such ID under its own LinkID. Rights
 * can be exchanged in two forms. One is a bool list whose positions line up with
 * GarletorCache.AppSecurities. The other is a plain list of IDs checked against that cache. Checks
 * go through UserMayExecute, which lets super users and non-positive IDs pass and otherwise looks
 * for a matching grant row. Both save methods delete every row of the user and re-insert the
 * granted ones inside one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;

using System.Data.Common;

namespace BelraBex
{
    /// <summary>
    /// Static helpers only; nothing is held per instance, and all shared state is read from
    /// GarletorCache and the database.
    /// </summary>
    public class SdhUserSecurity
    {
        /// <summary>
        /// Builds the full rights catalogue in a fixed order, grouped by mHeader. The bool-list
        /// methods below address rights by position in GarletorCache.AppSecurities, so any
        /// catalogue that feeds that cache must keep a stable order between a user's rights being
        /// read and saved back.
        /// </summary>
        public static List<AppSecurityInfo> LoadAll()
        {
            // One variable is filled and added again for every entry. Each statement sets all four
            // fields before its Add, so no entry takes a value left over from the entry before it.
            AppSecurityInfo S = new AppSecurityInfo();
            List<AppSecurityInfo> securities = new List<AppSecurityInfo>();

            // IDs mostly follow the header in blocks of a hundred (100s Accounting, 200s Calendar
            // and so on). A few entries, 305 and 524, sit under another header, so the header must
            // be read from mHeader and never worked out from the ID.
            S.mAppSecuretyID = 100; S.mHeader = "Accounting Tab"; S.mName = "Accounting"; S.mDescription = "Access functions under the Accounting tab"; securities.Add(S);
            S.mAppSecuretyID = 101; S.mHeader = "Accounting Tab"; S.mName = "Day-end"; S.mDescription = @"Process a day-end"; securities.Add(S);
            S.mAppSecuretyID = 102; S.mHeader = "Accounting Tab"; S.mName = "Debtors"; S.mDescription = "Manage all debtors"; securities.Add(S);
            S.mAppSecuretyID = 103; S.mHeader = "Accounting Tab"; S.mName = "Map GL codes"; S.mDescription = "Map accounting system GL codes for export to accounting"; securities.Add(S);
            S.mAppSecuretyID = 104; S.mHeader = "Accounting Tab"; S.mName = "Month-end"; S.mDescription = @"Process a selected month"; securities.Add(S);
            S.mAppSecuretyID = 105; S.mHeader = "Accounting Tab"; S.mName = "Refunds"; S.mDescription = "View and process all refunds due"; securities.Add(S);
            S.mAppSecuretyID = 106; S.mHeader = "Accounting Tab"; S.mName = "Reports"; S.mDescription = "Debtors only reports"; securities.Add(S);
            S.mAppSecuretyID = 107; S.mHeader = "Accounting Tab"; S.mName = "Budgets"; S.mDescription = "Budgets"; securities.Add(S);
            S.mAppSecuretyID = 108; S.mHeader = "Accounting Tab"; S.mName = "Open balance"; S.mDescription = @"Enter an opening balance for a selected month-end"; securities.Add(S);
            S.mAppSecuretyID = 110; S.mHeader = "Accounting Tab"; S.mName = "Credit notes"; S.mDescription = "Issue credit notes"; securities.Add(S);
            S.mAppSecuretyID = 111; S.mHeader = "Accounting Tab"; S.mName = "Accounting close & post"; S.mDescription = "Process exports to your accounting system"; securities.Add(S);
            S.mAppSecuretyID = 112; S.mHeader = "Accounting Tab"; S.mName = "Cash-up management"; S.mDescription = "Open cash-up management"; securities.Add(S);
            S.mAppSecuretyID = 113; S.mHeader = "Accounting Tab"; S.mName = "Reverse credit notes"; S.mDescription = "Reverse credit notes"; securities.Add(S);
            S.mAppSecuretyID = 114; S.mHeader = "Accounting Tab"; S.mName = "Overdue day-ends"; S.mDescription = @"Log in if system is locked to do day-end"; securities.Add(S);
            S.mAppSecuretyID = 115; S.mHeader = "Accounting Tab"; S.mName = "Invoice debtor transactions"; S.mDescription = @"Invoice debtor transactions (excluding payments and refunds) "; securities.Add(S);
            S.mAppSecuretyID = 116; S.mHeader = "Accounting Tab"; S.mName = "Re-allocate debtor transactions"; S.mDescription = @"Re-allcoate debtor transactions from one debtor to another"; securities.Add(S);
            // This entry shares its name with ID 108, and only the description tells them apart:
            // 108 is for a month-end, 117 for a day-end. Lookups must go by ID, not name.
            S.mAppSecuretyID = 117; S.mHeader = "Accounting Tab"; S.mName = "Open balance"; S.mDescription = @"Enter an opening balance for a selected day-end"; securities.Add(S);

            S.mAppSecuretyID = 118; S.mHeader = "Accounting Tab"; S.mName = "Perform check-out reservations function"; S.mDescription = @"Check-out all reservation(s), including no-show reservation(s)"; securities.Add(S); ;

            S.mAppSecuretyID = 119; S.mHeader = "Accounting Tab"; S.mName = "Invoice history transactions"; S.mDescription = @"Perform the invoice history transactions function"; securities.Add(S);


            // Calendar rights, 200 to 206, cover group handling and moving reservations between
            // rooms.
            S.mAppSecuretyID = 200; S.mHeader = "Calendar"; S.mName = "Add to a group"; S.mDescription = "Add the reservation to a group"; securities.Add(S);
            S.mAppSecuretyID = 201; S.mHeader = "Calendar"; S.mName = "Convert to a group reservation"; S.mDescription = "Convert a single reservation to a group"; securities.Add(S);
            S.mAppSecuretyID = 202; S.mHeader = "Calendar"; S.mName = "Make this the master room"; S.mDescription = @"Allocate the selected room as the master room for the reservation"; securities.Add(S);
            S.mAppSecuretyID = 203; S.mHeader = "Calendar"; S.mName = "Move reservation"; S.mDescription = @"Move a reservation from one room to another"; securities.Add(S);
            S.mAppSecuretyID = 204; S.mHeader = "Calendar"; S.mName = "Open group"; S.mDescription = "Open group reservation"; securities.Add(S);
            S.mAppSecuretyID = 205; S.mHeader = "Calendar"; S.mName = "Open guest"; S.mDescription = "Open guest reservation"; securities.Add(S);
            S.mAppSecuretyID = 206; S.mHeader = "Calendar"; S.mName = "Remove from group"; S.mDescription = "Remove the selected reservation from a group and convert it to a single reservation"; securities.Add(S);


            // Front Desk rights start at 300. ID 305 is left out of this block and appears later
            // under the Setup and Admin header; 312 is not used at all.
            S.mAppSecuretyID = 300; S.mHeader = "Front Desk Tab"; S.mName = "Cash-up"; S.mDescription = "Cash-up individual user"; securities.Add(S);
            S.mAppSecuretyID = 301; S.mHeader = "Front Desk Tab"; S.mName = "Cash-up Others"; S.mDescription = "Cash-up other users"; securities.Add(S);
            S.mAppSecuretyID = 302; S.mHeader = "Front Desk Tab"; S.mName = "Check-in"; S.mDescription = "View and process all reservations due to check-in today"; securities.Add(S);
            S.mAppSecuretyID = 303; S.mHeader = "Front Desk Tab"; S.mName = "Check-out"; S.mDescription = @"View and process all reservations due for checkout today"; securities.Add(S);
            S.mAppSecuretyID = 304; S.mHeader = "Front Desk Tab"; S.mName = "Front desk"; S.mDescription = @"Access functions under the Front Desk tab"; securities.Add(S);
            S.mAppSecuretyID = 306; S.mHeader = "Front Desk Tab"; S.mName = "No-show"; S.mDescription = @"View and process all no show reservations"; securities.Add(S);
            S.mAppSecuretyID = 307; S.mHeader = "Front Desk Tab"; S.mName = "Reports"; S.mDescription = @"Front desk only reports"; securities.Add(S);
            S.mAppSecuretyID = 308; S.mHeader = "Front Desk Tab"; S.mName = "Sales"; S.mDescription = @"Record sales against a reservation or a casual sale"; securities.Add(S);
            S.mAppSecuretyID = 309; S.mHeader = "Front Desk Tab"; S.mName = "Un-invoiced"; S.mDescription = @"View and process all un-invoiced reservations"; securities.Add(S);
            S.mAppSecuretyID = 310; S.mHeader = "Front Desk Tab"; S.mName = "Permit check-out with balance"; S.mDescription = @"Permitted to check-out a guest even if an outstanding balance exists"; securities.Add(S);
            // ID 311 is the right that PutUsersSecurityIDValues looks for when it decides whether
            // a user may keep the dashboard as web home page.
            S.mAppSecuretyID = 311; S.mHeader = "Front Desk Tab"; S.mName = "Daily dashboard"; S.mDescription = @"Allow access to Daily Dashboard"; securities.Add(S);
            S.mAppSecuretyID = 313; S.mHeader = "Front Desk Tab"; S.mName = "POS transactions"; S.mDescription = @"Change or reverse POS items posted to a reservation"; securities.Add(S);
            S.mAppSecuretyID = 314; S.mHeader = "Front Desk Tab"; S.mName = "Foreign exchange"; S.mDescription = @"Ability to edit and set exchange rates"; securities.Add(S);
            S.mAppSecuretyID = 315; S.mHeader = "Front Desk Tab"; S.mName = "Cash-up adjust cash denomination"; S.mDescription = @"Adjust cash denomination amounts on cash-up"; securities.Add(S);


            // General rights, 400 to 407.
            S.mAppSecuretyID = 400; S.mHeader = "General Tab"; S.mName = "All reports"; S.mDescription = @"Ability to access all reports within the system"; securities.Add(S);
            S.mAppSecuretyID = 401; S.mHeader = "General Tab"; S.mName = "Birthdays and anniversary"; S.mDescription = @"View contacts birthdays and anniversary and send email"; securities.Add(S);
            S.mAppSecuretyID = 402; S.mHeader = "General Tab"; S.mName = "General"; S.mDescription = "Access functions under the general tab"; securities.Add(S);
            S.mAppSecuretyID = 403; S.mHeader = "General Tab"; S.mName = "Interfaces"; S.mDescription = @"View information posted via the telephone and/or POS system"; securities.Add(S);
            S.mAppSecuretyID = 404; S.mHeader = "General Tab"; S.mName = "Search"; S.mDescription = @"Search reservation information"; securities.Add(S);
            S.mAppSecuretyID = 405; S.mHeader = "General Tab"; S.mName = "Surveys"; S.mDescription = @"View guest surveys"; securities.Add(S);
            S.mAppSecuretyID = 406; S.mHeader = "General Tab"; S.mName = "Marketing"; S.mDescription = @"Ability to SMS and email multiple guests simultaneously"; securities.Add(S);
            S.mAppSecuretyID = 407; S.mHeader = "General Tab"; S.mName = "ESD"; S.mDescription = @"Access to the ESD posting screen"; securities.Add(S);


            // Reservations rights run from 500 to 520, then 525 to 528. ID 524 is under the
            // Channel Management header at the end, and 521 to 523 are not defined.
            S.mAppSecuretyID = 500; S.mHeader = "Reservations"; S.mName = "Booked by - change"; S.mDescription = @"Change the booked by entity"; securities.Add(S);
            S.mAppSecuretyID = 501; S.mHeader = "Reservations"; S.mName = "Booked by contact - change"; S.mDescription = @"Select a different contact person for the travel agent, tour operator or corporate company selected"; securities.Add(S);
            S.mAppSecuretyID = 502; S.mHeader = "Reservations"; S.mName = "Booked by - rate"; S.mDescription = @"Select a different rate that will apply for this reservation"; securities.Add(S);
            S.mAppSecuretyID = 503; S.mHeader = "Reservations"; S.mName = "Cancel"; S.mDescription = @"Cancel the reservation selected"; securities.Add(S);
            S.mAppSecuretyID = 504; S.mHeader = "Reservations"; S.mName = "Define account"; S.mDescription = "Define a new travel agent, tour operator or corporate company"; securities.Add(S);
            S.mAppSecuretyID = 505; S.mHeader = "Reservations"; S.mName = "Define account contact"; S.mDescription = @"Define a new contact person for the travel agent, tour operator or corporate company"; securities.Add(S);
            S.mAppSecuretyID = 506; S.mHeader = "Reservations"; S.mName = "Edit account"; S.mDescription = @"Edit a travel agent, tour operator or corporate company"; securities.Add(S);
            S.mAppSecuretyID = 507; S.mHeader = "Reservations"; S.mName = "Edit account contact"; S.mDescription = @"Edit a contact linked to a travel agent, tour operator or corporate company"; securities.Add(S);
            S.mAppSecuretyID = 508; S.mHeader = "Reservations"; S.mName = "Groups - add members"; S.mDescription = @"Add existing reservations to the group selected"; securities.Add(S);
            S.mAppSecuretyID = 509; S.mHeader = "Reservations"; S.mName = "Groups - cancel"; S.mDescription = @"Cancel all reservation within a group"; securities.Add(S);
            S.mAppSecuretyID = 510; S.mHeader = "Reservations"; S.mName = "Groups - change allocations"; S.mDescription = @"Change the allocation of transactions within a group"; securities.Add(S);
            S.mAppSecuretyID = 511; S.mHeader = "Reservations"; S.mName = "Groups - generate accommodation transactions"; S.mDescription = @"Manually generate accommodation transactions if they don’t exist using the rate selected"; securities.Add(S);
            S.mAppSecuretyID = 512; S.mHeader = "Reservations"; S.mName = "Groups - generate override rate"; S.mDescription = @"Manually generate accommodation transactions if they don’t exist using the rate selected with ability to override the rate"; securities.Add(S);
            S.mAppSecuretyID = 513; S.mHeader = "Reservations"; S.mName = "No-Show"; S.mDescription = @"Remove the reservation from the calendar screen and record as a no show"; securities.Add(S);
            S.mAppSecuretyID = 514; S.mHeader = "Reservations"; S.mName = "Payment responsible - change"; S.mDescription = @"Change the payment responsible entity"; securities.Add(S);
            S.mAppSecuretyID = 515; S.mHeader = "Reservations"; S.mName = "Payment responsible contact - change"; S.mDescription = @"Select a different contact person for the travel agent, tour operator or corporate company selected"; securities.Add(S);
            S.mAppSecuretyID = 516; S.mHeader = "Reservations"; S.mName = "Split"; S.mDescription = @"Create a group by splitting the reservation between two or more rooms"; securities.Add(S);
            S.mAppSecuretyID = 517; S.mHeader = "Reservations"; S.mName = "Copy"; S.mDescription = @"Copy a reservation's details"; securities.Add(S);
            S.mAppSecuretyID = 518; S.mHeader = "Reservations"; S.mName = "Change checked-out reservation status"; S.mDescription = @"Once reservation is checked out, user may change the status back to another status."; securities.Add(S);
            S.mAppSecuretyID = 519; S.mHeader = "Reservations"; S.mName = "Open"; S.mDescription = @"Open the reservation screen, group reservation screen, conference screen and transaction screen."; securities.Add(S);
            S.mAppSecuretyID = 520; S.mHeader = "Reservations"; S.mName = "Change reservation to active-out"; S.mDescription = @"User may change reservation statuses to active-out."; securities.Add(S);

            S.mAppSecuretyID = 525; S.mHeader = "Reservations"; S.mName = "Transaction screen"; S.mDescription = @"View reservation transaction screen"; securities.Add(S);
            S.mAppSecuretyID = 526; S.mHeader = "Reservations"; S.mName = "Virtual credit card details"; S.mDescription = @"View virtual credit card details"; securities.Add(S);
            S.mAppSecuretyID = 527; S.mHeader = "Reservations"; S.mName = "CVV number"; S.mDescription = @"View CVV number"; securities.Add(S);
            // This name differs from ID 526 only in letter case. 526 lets a user view virtual card
            // details, while 528 lets a user add or edit them.
            S.mAppSecuretyID = 528; S.mHeader = "Reservations"; S.mName = "Virtual Credit Card Details"; S.mDescription = @"Add/edit virtual credit card details"; securities.Add(S);


            // The Reservations Tab block starts here and is a separate header from the
            // Reservations block above. IDs 602 and 604 to 607 are not defined.
            S.mAppSecuretyID = 600; S.mHeader = "Reservations Tab"; S.mName = "All reservations"; S.mDescription = "View all reservations except reservations that are checked-out"; securities.Add(S);
            S.mAppSecuretyID = 601; S.mHeader = "Reservations Tab"; S.mName = "Allocations"; S.mDescription = "Manage allocations"; securities.Add(S);
            S.mAppSecuretyID = 603; S.mHeader = "Reservations Tab"; S.mName = "Cancelled reservations"; S.mDescription = @"View all cancelled reservations with the ability to restore"; securities.Add(S);
            S.mAppSecuretyID = 608; S.mHeader = "Reservations Tab"; S.mName = "New reservation"; S.mDescription = @"Record a new single or group reservation using a wizard"; securities.Add(S);
            S.mAppSecuretyID = 609; S.mHeader = "Reservations Tab"; S.mName = "Print calendar screen"; S.mDescription = "Print the calendar screen displayed"; securities.Add(S);
            S.mAppSecuretyID = 610; S.mHeader = "Reservations Tab"; S.mName = "Quotes"; S.mDescription = @"Manage quotations"; securities.Add(S);
            S.mAppSecuretyID = 611; S.mHeader = "Reservations Tab"; S.mName = "Reports"; S.mDescription = "Reservation only reports"; securities.Add(S);
            S.mAppSecuretyID = 612; S.mHeader = "Reservations Tab"; S.mName = "Reservations tab"; S.mDescription = @"Access all functions under the reservations tab"; securities.Add(S);
            S.mAppSecuretyID = 613; S.mHeader = "Reservations Tab"; S.mName = "Waitlists"; S.mDescription = @"Manage waitlist reservations"; securities.Add(S);
            S.mAppSecuretyID = 614; S.mHeader = "Reservations Tab"; S.mName = "Out of service"; S.mDescription = @"Manage out of service rooms"; securities.Add(S);
            S.mAppSecuretyID = 615; S.mHeader = "Reservations Tab"; S.mName = "Update web ref number"; S.mDescription = @"Allow user to update web ref number on a reservation"; securities.Add(S);
            // Shares the name "Deposit invoice" with ID 804 under Transactions; they are distinct
            // rights under different headers.
            S.mAppSecuretyID = 616; S.mHeader = "Reservations Tab"; S.mName = "Deposit invoice"; S.mDescription = @"Allow user to generate the deposit invoice on a reservation"; securities.Add(S);


            // Listed first under Setup and Admin although its ID is in the Front Desk range. Its
            // position in the list, not its number, fixes where it falls in the bool lists.
            S.mAppSecuretyID = 305; S.mHeader = "Setup and Admin Tab"; S.mName = "Invoice setup"; S.mDescription = @"Set up summary rules when printing invoices - this will serve as the venue's settings"; securities.Add(S);
            S.mAppSecuretyID = 700; S.mHeader = "Setup and Admin Tab"; S.mName = "Backup"; S.mDescription = "Backup your database"; securities.Add(S);
            S.mAppSecuretyID = 701; S.mHeader = "Setup and Admin Tab"; S.mName = "Conference"; S.mDescription = @"Conference management system setup"; securities.Add(S);
            S.mAppSecuretyID = 702; S.mHeader = "Setup and Admin Tab"; S.mName = "CRM"; S.mDescription = @"CRM setup"; securities.Add(S);
            S.mAppSecuretyID = 703; S.mHeader = "Setup and Admin Tab"; S.mName = "Employees"; S.mDescription = @"Setup employees and employee security settings"; securities.Add(S);
            S.mAppSecuretyID = 704; S.mHeader = "Setup and Admin Tab"; S.mName = "Other products"; S.mDescription = "Define all extra products you sell"; securities.Add(S);
            S.mAppSecuretyID = 705; S.mHeader = "Setup and Admin Tab"; S.mName = "Other rates"; S.mDescription = @"Setup rates for all extra products you sell"; securities.Add(S);
            S.mAppSecuretyID = 706; S.mHeader = "Setup and Admin Tab"; S.mName = "Packages"; S.mDescription = @"Setup packages which include combinations of rooms and extra products as packages"; securities.Add(S);
            S.mAppSecuretyID = 707; S.mHeader = "Setup and Admin Tab"; S.mName = "People contacts"; S.mDescription = @"Manage contacts defined"; securities.Add(S);
            S.mAppSecuretyID = 708; S.mHeader = "Setup and Admin Tab"; S.mName = "Room rates"; S.mDescription = @"Setup room only rates"; securities.Add(S);
            S.mAppSecuretyID = 709; S.mHeader = "Setup and Admin Tab"; S.mName = "Rooms"; S.mDescription = "Define all your rooms and room types"; securities.Add(S);
            S.mAppSecuretyID = 710; S.mHeader = "Setup and Admin Tab"; S.mName = "Setup and admin"; S.mDescription = @"Access setup and admin functions"; securities.Add(S);
            S.mAppSecuretyID = 711; S.mHeader = "Setup and Admin Tab"; S.mName = "Tables"; S.mDescription = @"Setup standard tables"; securities.Add(S);
            S.mAppSecuretyID = 712; S.mHeader = "Setup and Admin Tab"; S.mName = "Travel agents and companies"; S.mDescription = @"Setup travel agents, tour operators and corporate companies"; securities.Add(S);
            S.mAppSecuretyID = 713; S.mHeader = "Setup and Admin Tab"; S.mName = "Venue settings"; S.mDescription = @"General venue settings"; securities.Add(S);
            // IDs 714, 715 and 716 all carry the name "Time and attendance". Only the ID and the
            // description separate clocking others out, changing times, and opening the module.
            S.mAppSecuretyID = 714; S.mHeader = "Setup and Admin Tab"; S.mName = "Time and attendance"; S.mDescription = @"Clock Out other users using time & attendance"; securities.Add(S);
            S.mAppSecuretyID = 715; S.mHeader = "Setup and Admin Tab"; S.mName = "Time and attendance"; S.mDescription = @"Change clock in or clock out times for other users"; securities.Add(S);
            S.mAppSecuretyID = 716; S.mHeader = "Setup and Admin Tab"; S.mName = "Time and attendance"; S.mDescription = @"Open time and attendance"; securities.Add(S);
            S.mAppSecuretyID = 717; S.mHeader = "Setup and Admin Tab"; S.mName = "Online ordering"; S.mDescription = @"Open online ordering"; securities.Add(S);
            S.mAppSecuretyID = 718; S.mHeader = "Setup and Admin Tab"; S.mName = "Correspondence documents"; S.mDescription = @"Open correspondence documents"; securities.Add(S);
            S.mAppSecuretyID = 719; S.mHeader = "Setup and Admin Tab"; S.mName = "Automated reports"; S.mDescription = @"Open automated reports"; securities.Add(S);
            S.mAppSecuretyID = 720; S.mHeader = "Setup and Admin Tab"; S.mName = "Multifactor authentication"; S.mDescription = @"Setup multifactor authentication for other users"; securities.Add(S);
            S.mAppSecuretyID = 721; S.mHeader = "Setup and Admin Tab"; S.mName = "Document Viewer"; S.mDescription = @"Edit documents on the document viewer."; securities.Add(S);

            // Transactions rights, 800 to 819, cover charges, payments, invoices and reversals on
            // a reservation or company account.
            S.mAppSecuretyID = 800; S.mHeader = "Transactions"; S.mName = "Charge"; S.mDescription = "Record a charge (sale) for a company or guest reservation selected"; securities.Add(S);
            S.mAppSecuretyID = 801; S.mHeader = "Transactions"; S.mName = "Correspondence"; S.mDescription = @"View and excecute correspondence documents"; securities.Add(S);
            S.mAppSecuretyID = 802; S.mHeader = "Transactions"; S.mName = "Custom pro-forma invoice"; S.mDescription = "Produce a customised pro-forma invoice for the guest or company selected"; securities.Add(S);
            S.mAppSecuretyID = 803; S.mHeader = "Transactions"; S.mName = "Custom tax invoice"; S.mDescription = "Produce a customsied tax invoice for the guest or company selected"; securities.Add(S);
            S.mAppSecuretyID = 804; S.mHeader = "Transactions"; S.mName = "Deposit invoice"; S.mDescription = "Generate the deposit invoice"; securities.Add(S);
            S.mAppSecuretyID = 805; S.mHeader = "Transactions"; S.mName = "Edit un-invoiced"; S.mDescription = "Change the amount on existing transactions selected - only un-invoiced"; securities.Add(S);
            S.mAppSecuretyID = 806; S.mHeader = "Transactions"; S.mName = "Expense"; S.mDescription = "Record an expense for a company or guest reservation selected"; securities.Add(S);
            S.mAppSecuretyID = 807; S.mHeader = "Transactions"; S.mName = "Generate accommodation transactions"; S.mDescription = @"Manually generate accommodation transactions if they don’t exist using the rate selected"; securities.Add(S);
            S.mAppSecuretyID = 808; S.mHeader = "Transactions"; S.mName = "Generate override rate"; S.mDescription = @"Manually generate accommodation transactions if they don’t exist using the rate selected with ability to override the rate"; securities.Add(S);
            S.mAppSecuretyID = 809; S.mHeader = "Transactions"; S.mName = "Invoices"; S.mDescription = @"View and process all invoices produced"; securities.Add(S);
            S.mAppSecuretyID = 810; S.mHeader = "Transactions"; S.mName = "Invoices - cancel"; S.mDescription = @"Cancel an existing invoice"; securities.Add(S);
            S.mAppSecuretyID = 811; S.mHeader = "Transactions"; S.mName = "Invoices - change invoice date"; S.mDescription = @"Change the date recorded on an existing invoice"; securities.Add(S);
            S.mAppSecuretyID = 812; S.mHeader = "Transactions"; S.mName = "Invoices - re-produce"; S.mDescription = @"Re-produce the selected invoice"; securities.Add(S);
            S.mAppSecuretyID = 813; S.mHeader = "Transactions"; S.mName = "Invoices - view transactions"; S.mDescription = @"View all transactions that appear on the selected invoice"; securities.Add(S);
            S.mAppSecuretyID = 814; S.mHeader = "Transactions"; S.mName = "Payment"; S.mDescription = "Record a payment for a company or guest reservation selected"; securities.Add(S);
            S.mAppSecuretyID = 815; S.mHeader = "Transactions"; S.mName = "Pro-forma invoice"; S.mDescription = "Produce a pro-forma invoice for the guest or company selected"; securities.Add(S);
            S.mAppSecuretyID = 816; S.mHeader = "Transactions"; S.mName = "Reverse un-invoiced"; S.mDescription = @"Reverse selected existing transaction - only un-invoiced"; securities.Add(S);
            S.mAppSecuretyID = 817; S.mHeader = "Transactions"; S.mName = "Show history"; S.mDescription = "Display history of any adjustment to transactions for the reservation"; securities.Add(S);
            S.mAppSecuretyID = 818; S.mHeader = "Transactions"; S.mName = "Tax invoice"; S.mDescription = "Produce a tax invoice for the guest or company selected"; securities.Add(S);
            S.mAppSecuretyID = 819; S.mHeader = "Transactions"; S.mName = "Allow company account access"; S.mDescription = @"User may access company account transactions"; securities.Add(S);


            // Stock Control rights run from 900 to 910 and 913 to 918; 911 and 912 are not
            // defined.
            S.mAppSecuretyID = 900; S.mHeader = "Stock Control"; S.mName = "Stock control tab"; S.mDescription = @"Access functions under the Stock Control tab"; securities.Add(S);
            S.mAppSecuretyID = 901; S.mHeader = "Stock Control"; S.mName = "Master tables"; S.mDescription = @"Setup sales departments and storage areas"; securities.Add(S);
            S.mAppSecuretyID = 902; S.mHeader = "Stock Control"; S.mName = "Manage recipes"; S.mDescription = @"Setup and/or change recipe products"; securities.Add(S);
            S.mAppSecuretyID = 903; S.mHeader = "Stock Control"; S.mName = "Goods received"; S.mDescription = @"Book new stock into the system"; securities.Add(S);
            S.mAppSecuretyID = 904; S.mHeader = "Stock Control"; S.mName = "Stock transfer"; S.mDescription = "Transfer stock between storage areas"; securities.Add(S);
            S.mAppSecuretyID = 905; S.mHeader = "Stock Control"; S.mName = "Stock on hand"; S.mDescription = "View all stock on hand including the value of stock"; securities.Add(S);
            S.mAppSecuretyID = 906; S.mHeader = "Stock Control"; S.mName = "Stock take"; S.mDescription = "Schedule and record stock takes"; securities.Add(S);
            S.mAppSecuretyID = 907; S.mHeader = "Stock Control"; S.mName = "Stock reports"; S.mDescription = @"Stock control only reports"; securities.Add(S);
            S.mAppSecuretyID = 908; S.mHeader = "Stock Control"; S.mName = "View goods received"; S.mDescription = "View previous goods received entries"; securities.Add(S);
            S.mAppSecuretyID = 909; S.mHeader = "Stock Control"; S.mName = "Suppliers"; S.mDescription = "Add new suppliers and edit existing suppliers"; securities.Add(S);
            S.mAppSecuretyID = 910; S.mHeader = "Stock Control"; S.mName = "Stock issuing"; S.mDescription = @"Issue stock to employees"; securities.Add(S);

            S.mAppSecuretyID = 913; S.mHeader = "Stock Control"; S.mName = "Add products to a Stock Take"; S.mDescription = @"Add products to a stock take"; securities.Add(S);
            S.mAppSecuretyID = 914; S.mHeader = "Stock Control"; S.mName = "Remove products from a Stock Take"; S.mDescription = @"Remove products from a stock take"; securities.Add(S);
            S.mAppSecuretyID = 915; S.mHeader = "Stock Control"; S.mName = "Clear product stock history"; S.mDescription = @"Ability to clear the stock history for products"; securities.Add(S);
            S.mAppSecuretyID = 916; S.mHeader = "Stock Control"; S.mName = "Adjust stock variances"; S.mDescription = @"Adjust stock variances on stock take figures"; securities.Add(S);
            S.mAppSecuretyID = 917; S.mHeader = "Stock Control"; S.mName = "Create products"; S.mDescription = @"Create new products"; securities.Add(S);
            S.mAppSecuretyID = 918; S.mHeader = "Stock Control"; S.mName = "Change stock take dates"; S.mDescription = @"Change stock take recorded date"; securities.Add(S);

            // POS rights run from 1000 to 1028 with no gaps. Two supervisor variants exist, 1005
            // without void or change QTY and 1027 with them.
            S.mAppSecuretyID = 1000; S.mHeader = "POS"; S.mName = "Administrator"; S.mDescription = @"Full rights in POS"; securities.Add(S);
            S.mAppSecuretyID = 1001; S.mHeader = "POS"; S.mName = "Change QTY"; S.mDescription = @"Change QTY in POS"; securities.Add(S);
            S.mAppSecuretyID = 1002; S.mHeader = "POS"; S.mName = "Open cash drawer"; S.mDescription = @"Open cash drawer in POS"; securities.Add(S);
            S.mAppSecuretyID = 1003; S.mHeader = "POS"; S.mName = "Minimise POS"; S.mDescription = @"Allow user to minimise the POS screen"; securities.Add(S);
            S.mAppSecuretyID = 1004; S.mHeader = "POS"; S.mName = "Void"; S.mDescription = @"Void transactions in POS"; securities.Add(S);
            S.mAppSecuretyID = 1005; S.mHeader = "POS"; S.mName = "Supervisor rights without void / change QTY"; S.mDescription = @"Ability to open / view / change all user tables but not void or change QTY"; securities.Add(S);
            S.mAppSecuretyID = 1006; S.mHeader = "POS"; S.mName = "Swop products"; S.mDescription = @"Ability to swop products for other products on in-house reservation tables"; securities.Add(S);
            S.mAppSecuretyID = 1007; S.mHeader = "POS"; S.mName = "Change payment types"; S.mDescription = @"Ability to change payment types on POS tables"; securities.Add(S);
            S.mAppSecuretyID = 1008; S.mHeader = "POS"; S.mName = "Discount"; S.mDescription = @"Discount transactions in POS"; securities.Add(S);
            S.mAppSecuretyID = 1009; S.mHeader = "POS"; S.mName = "View closed tables"; S.mDescription = @"Can view closed tables"; securities.Add(S);
            S.mAppSecuretyID = 1010; S.mHeader = "POS"; S.mName = "Change price"; S.mDescription = @"Change price in POS"; securities.Add(S);
            S.mAppSecuretyID = 1011; S.mHeader = "POS"; S.mName = "Cash-up"; S.mDescription = @"Do cash-up in POS"; securities.Add(S);
            S.mAppSecuretyID = 1012; S.mHeader = "POS"; S.mName = "Close to account"; S.mDescription = @"Close tables to accounts"; securities.Add(S);
            S.mAppSecuretyID = 1013; S.mHeader = "POS"; S.mName = "Close to reservation"; S.mDescription = @"Close tables to reservations"; securities.Add(S);
            S.mAppSecuretyID = 1014; S.mHeader = "POS"; S.mName = "Process payout"; S.mDescription = @"Process a payout payment"; securities.Add(S);
            S.mAppSecuretyID = 1015; S.mHeader = "POS"; S.mName = "Reverse payout"; S.mDescription = @"Reverse a payout payment"; securities.Add(S);
            S.mAppSecuretyID = 1016; S.mHeader = "POS"; S.mName = "Combine tables"; S.mDescription = @"Combine tables"; securities.Add(S);
            S.mAppSecuretyID = 1017; S.mHeader = "POS"; S.mName = "Split tables"; S.mDescription = @"Split tables"; securities.Add(S);
            S.mAppSecuretyID = 1018; S.mHeader = "POS"; S.mName = "Employee account"; S.mDescription = @"Employee may record charges and post to employee accounts"; securities.Add(S);
            S.mAppSecuretyID = 1019; S.mHeader = "POS"; S.mName = "Automatically open cash drawer"; S.mDescription = @"Automatically open cash drawer on payments in POS"; securities.Add(S);
            S.mAppSecuretyID = 1020; S.mHeader = "POS"; S.mName = "Reprint docket"; S.mDescription = @"Reprint docket without supervisor password"; securities.Add(S);
            // Same name and description as ID 315 under the Front Desk header; the two are
            // separate grants, one per area.
            S.mAppSecuretyID = 1021; S.mHeader = "POS"; S.mName = "Cash-up adjust cash denomination"; S.mDescription = @"Adjust cash denomination amounts on cash-up"; securities.Add(S);
            S.mAppSecuretyID = 1022; S.mHeader = "POS"; S.mName = "Returns"; S.mDescription = @"Process returns"; securities.Add(S);
            S.mAppSecuretyID = 1023; S.mHeader = "POS"; S.mName = "Payments"; S.mDescription = @"Process payments"; securities.Add(S);
            S.mAppSecuretyID = 1024; S.mHeader = "POS"; S.mName = "Repeat"; S.mDescription = @"Repeat orders"; securities.Add(S);
            S.mAppSecuretyID = 1025; S.mHeader = "POS"; S.mName = "Void unprocessed transactions"; S.mDescription = @"Void unprocessed transactions"; securities.Add(S);
            S.mAppSecuretyID = 1026; S.mHeader = "POS"; S.mName = "Sync data"; S.mDescription = @"Perform the sync data function"; securities.Add(S);
            S.mAppSecuretyID = 1027; S.mHeader = "POS"; S.mName = "Supervisor rights with void / change QTY"; S.mDescription = @"Ability to open / view / change all user tables with void and change QTY"; securities.Add(S);
            S.mAppSecuretyID = 1028; S.mHeader = "POS"; S.mName = "Re-instate Closed Tables"; S.mDescription = @"Ability to re-instate closed tables"; securities.Add(S);
            
            // ID 524 falls in the Reservations number range but is filed under the Channel
            // Management header, next to 1100.
            S.mAppSecuretyID = 524; S.mHeader = "Channel Management Tab"; S.mName = "Channel management upload"; S.mDescription = @"User may upload information to channels."; securities.Add(S);

            S.mAppSecuretyID = 1100; S.mHeader = "Channel Management Tab"; S.mName = "Channel management"; S.mDescription = @"Access functions under the channel management tab"; securities.Add(S);


            // The list order is exactly the order of the Add calls above.
            return securities;
        }


        /// <summary>
        /// Copies one user's rights onto another by reading the source as a position-based bool
        /// list and saving that list over the destination. It returns false for invalid or equal
        /// IDs and otherwise passes on the result of PutUsersSecurityValues.
        /// </summary>
        public static async Task<bool> CopyUsers(int pSourceUserID, int pDestUserID)
        {
            // Both IDs must be positive and different. Copying a user onto itself would delete its
            // rows and re-insert the same set.
            if (pSourceUserID <= 0 || pDestUserID <= 0 || pSourceUserID == pDestUserID) return false;

            // The list always has one entry per cached right, so PutUsersSecurityValues never sees
            // an empty list while the cache is filled. A source with no grants yields all false,
            // and the destination is then cleared and false is returned.
            List<bool> securities = await GetUsersSecurityValues(pSourceUserID);
            // Any database error in either step is thrown as a wrapped exception, not turned into
            // false.
            return await PutUsersSecurityValues(pDestUserID, securities);
        }

        /// <summary>
        /// Looks the user up by ID in a snapshot of GarletorCache.Users and passes to the model
        /// overload. For example, user 42 not in the cache gets true for securityID 0 and false for
        /// 311.
        /// </summary>
        public static async Task<bool> UserMayExecute(int pUserID, int pSecurityID)
        {
            // ToList copies the cache sequence first, so the loop runs over a fixed list of users.
            List<SdlUserModel> users = GarletorCache.Users.ToList();

            foreach (SdlUserModel U in users)
            {
                if (U.UserID == pUserID)
                {
                    return await UserMayExecute(U, pSecurityID);
                }
            }

            // No user matched, so only the "no right needed" case, a securityID of zero or less,
            // is allowed.
            return pSecurityID <= 0;
        }

        /// <summary>
        /// Decides a check for a known user. Super users and non-positive IDs pass without a
        /// database call. Any other ID passes only if a grant row exists for this user and ID.
        /// pUser must not be null, since it is dereferenced first.
        /// </summary>
        public static async Task<bool> UserMayExecute(SdlUserModel pUser, int securityID)
        {
            // The super-user flag overrides every right, including IDs that have no grant row or
            // are not in the catalogue.
            if (pUser.IsSuperUser) return true;

            // A security ID of zero or less is treated as "no right required", which matches the
            // fallback of the int overload.
            if (securityID <= 0) return true;

            // Both values are ints, so the text added to the filter can only hold digits and a
            // possible minus sign. The string starts with " WHERE" so it can be appended to the
            // query that DBUtils.Exists builds.
            string where = " WHERE UserID=" + pUser.UserID.ToString() + " AND AppSecuretyID=" + securityID.ToString();

            // The result depends only on a row existing. The ID is not checked against the
            // catalogue here.
            return await BelraBex.DBUtils.Exists("SxUserAppSecurity", where);
        }
        /// <summary>
        /// Finds a catalogue entry by ID with a linear scan of GarletorCache.AppSecurities and
        /// returns the first match.
        /// </summary>
        public static AppSecurityInfo GetAppSecurityInfo(int securityID)
        {
            foreach (AppSecurityInfo S in BelraBex.GarletorCache.AppSecurities)
            {
                if (S.mAppSecuretyID == securityID) return S;
            }

            // Not found is signalled by an entry whose ID is -1, not by null. Callers must test
            // mAppSecuretyID for -1 to tell a miss from a real right.
            AppSecurityInfo fail = new AppSecurityInfo()
            {
                mAppSecuretyID = -1,
                mDescription = "",
                mHeader = "",
                mName = "",
            };

            return fail;
        }
        /// <summary>
        /// Reads every grant row for every user, without filtering against the catalogue, so rows
        /// for IDs unknown to the cache are returned too.
        /// </summary>
        public static async Task<List<UserAppSecurityInfo>> GetAllUsersSecurityValues()
        {
            List<UserAppSecurityInfo> securities = new List<UserAppSecurityInfo>();

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // WITH (NOLOCK) is the SQL Server hint for reading without shared locks. Rows
                    // being written by a concurrent save may be seen before they commit or are
                    // rolled back.
                    string Cmd = @"SELECT LinkID, UserID, AppSecuretyID FROM SxUserAppSecurity WITH (NOLOCK)";
                    DB.CreateCommand(Cmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns are read by ordinal, so they must stay in the order of the
                            // SELECT list: LinkID, UserID, AppSecuretyID.
                            securities.Add(new UserAppSecurityInfo()
                            {
                                LinkID = SQLdta.GetInt32(0),
                                UserID = SQLdta.GetInt32(1),
                                AppSecurityID = SQLdta.GetInt32(2),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the connection, is rethrown with the original
                // kept as the inner exception. Callers never get a partial list.
                throw new Exception("Could not load All Security Codes", ex);
            }

            return securities;
        }

        /// <summary>
        /// Turns a user's grant rows into a bool list that lines up position for position with
        /// GarletorCache.AppSecurities. For example, with a cache of [100, 101, 102] and rows 102
        /// and 999, the result is [false, false, true].
        /// </summary>
        public static async Task<List<bool>> GetUsersSecurityValues(int userID)
        {
            List<bool> secs = new List<bool>();

            // The list is made full length and all false first, so every right gets a position
            // even if the user holds none of them.
            for (int S = 0; S < BelraBex.GarletorCache.AppSecurities.Count; S++) secs.Add(false);

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // userID is an int, so only its digits and a possible minus sign go into the
                    // query text.
                    string Cmd = @"SELECT AppSecuretyID FROM SxUserAppSecurity WITH (NOLOCK) WHERE UserID=" + userID.ToString();
                    DB.CreateCommand(Cmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int SecurityID = SQLdta.GetInt32(0);
                            // S counts positions while walking the cache, to find the index of the
                            // right named by this row.
                            int S = 0;
                            foreach (AppSecurityInfo X in BelraBex.GarletorCache.AppSecurities)
                            {
                                if (X.mAppSecuretyID == SecurityID)
                                {
                                    // The flag is set at the first matching position. A row whose
                                    // ID is not in the cache matches nothing and is dropped, and
                                    // duplicate rows just set the same flag again.
                                    secs[S] = true;
                                    break;
                                }
                                S++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are wrapped with the user ID in the message and the original as inner
                // exception.
                throw new Exception("Could not load Security Codes for UserID=" + userID.ToString(), ex);
            }
            return secs;
        }

        /// <summary>
        /// Replaces all of a user's grants with the rights whose positions are true, mapping each
        /// position S to GarletorCache.AppSecurities[S]. It returns true only if at least one row
        /// was inserted. A list longer than the cache that has a true flag past its end throws, and
        /// everything is rolled back.
        /// </summary>
        public static async Task<bool> PutUsersSecurityValues(int pUserID, List<bool> pSecurities)
        {
            // Null or empty input returns false before any connection is opened, so existing
            // grants stay untouched.
            if (pSecurities == null || pSecurities.Count <= 0) return false;

            bool okay = false;
            // The handler is not in a using block because the transaction must stay reachable in
            // catch; both are disposed in finally.
            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            // The delete and all inserts go through this one transaction, so the user ends with
            // either the full new set or the old set.
            DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                // Deleting first makes the save a full replacement: rights that are false in the
                // list lose their rows.
                string Cmd = @"DELETE FROM SxUserAppSecurity WHERE UserID=" + pUserID.ToString();
                DB.CreateCommand(Cmd, dbTran);
                await DB.ExecuteNonQuery();

                // Positions with false are skipped. An all-false list therefore leaves the user
                // with no grants and returns false.
                for (int S = 0; S < pSecurities.Count; S++)
                {
                    if (pSecurities[S] == true)
                    {
                       // Each inserted row gets a fresh LinkID from the "SxUserAppSecurity"
                       // sequence. The call is not given dbTran.
                       int linkID = await BelraBex.SdlSequence.GetNextValue("SxUserAppSecurity");
                       // The stored ID comes from the cache entry at the same position, which is
                       // why the list order must match the order used when the list was built.
                       Cmd = @"INSERT INTO SxUserAppSecurity (LinkID,UserID,AppSecuretyID) VALUES (" + linkID.ToString() + "," + pUserID.ToString() + "," + BelraBex.GarletorCache.AppSecurities[S].mAppSecuretyID.ToString() + ")";
                       DB.CreateCommand(Cmd, dbTran);
                       // okay becomes true on the first insert that reports exactly one row and is
                       // never set back to false.
                       if (await DB.ExecuteNonQuery() == 1) okay = true;
                    }
                }

                // Commit runs only after every insert succeeds. Any exception above skips it and
                // goes to the rollback below.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still has a connection, that
                // is, before it has been committed or rolled back.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                // The original error is kept as inner exception so the cause is not lost behind
                // the general message.
                throw new Exception("Could not save Security Codes for UserID=" + pUserID.ToString(), ex);
            }
            finally
            {
                // The transaction is disposed before the database handler that owns its
                // connection.
                if (dbTran != null) dbTran.Dispose();
                DB?.Dispose();
            }

            // A committed save that inserted nothing still returns false here.
            return okay;
        }


        /// <summary>
        /// Returns the IDs the user holds, in the order the reader returns them, keeping only IDs
        /// present in GarletorCache.AppSecurities. Duplicate rows for the same ID give duplicate
        /// entries.
        /// </summary>
        public static async Task<List<int>> GetUsersSecurityIDValues(int userID)
        {
            List<int> secs = new List<int>();

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    string Cmd = @"SELECT AppSecuretyID FROM SxUserAppSecurity WITH (NOLOCK) WHERE UserID=" + userID.ToString();
                    DB.CreateCommand(Cmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int SecurityID = SQLdta.GetInt32(0);
                            // Grant rows for IDs unknown to the current catalogue are left out, so
                            // a caller never receives an ID it cannot look up.
                            if (GarletorCache.AppSecurities.Any(_ => _.mAppSecuretyID == SecurityID))
                            {
                                secs.Add(SecurityID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Security Codes for UserID=" + userID.ToString(), ex);
            }
            return secs;
        }

        /// <summary>
        /// Replaces a user's grants with the given right IDs, skipping values of zero or less and
        /// IDs not in the cache. If the new set lacks right 311 while the user's web home page is
        /// the dashboard, it also moves the home page. It returns false only if an insert did not
        /// affect exactly one row.
        /// </summary>
        public static async Task<bool> PutUsersSecurityIDValues(int pUserID, List<int> pSecurities)
        {
            // Unlike PutUsersSecurityValues, an empty list is accepted: it deletes every grant of
            // the user and returns true.
            if (pSecurities == null) return false;

            // FirstOrDefault gives 311 when that ID is in the list and 0 otherwise, so the
            // comparison is true only when right 311 is being granted.
            bool userMayAccessDashboard = pSecurities.FirstOrDefault(_ => _ == 311) > 0;

            // okay starts as true, so a save with no valid IDs still counts as a success.
            bool okay = true;
            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                // The full replacement runs inside the transaction, so the old rows come back if a
                // later insert throws.
                string Cmd = @"DELETE FROM SxUserAppSecurity WHERE UserID=" + pUserID.ToString();
                DB.CreateCommand(Cmd, dbTran);
                await DB.ExecuteNonQuery();

                if (pSecurities.Count > 0)
                {
                    for (int S = 0; S < pSecurities.Count; S++)
                    {
                        // Zero and negative values are ignored rather than stored.
                        if (pSecurities[S] > 0)
                        {
                            // IDs unknown to the cache are skipped without error, so the stored
                            // set can be smaller than the list passed in.
                            if (GarletorCache.AppSecurities.Any(_ => _.mAppSecuretyID == pSecurities[S]))
                            {
                                // A fresh LinkID is drawn only for IDs that will really be
                                // inserted.
                                int linkID = await BelraBex.SdlSequence.GetNextValue("SxUserAppSecurity");
                                Cmd = @"INSERT INTO SxUserAppSecurity (LinkID,UserID,AppSecuretyID) VALUES (" + linkID.ToString() + "," + pUserID.ToString() + "," + pSecurities[S].ToString() + ")";
                                DB.CreateCommand(Cmd, dbTran);
                                // One failed insert turns okay to false for the rest of the loop,
                                // and the home-page step below is skipped from then on. The
                                // transaction is still committed.
                                if (await DB.ExecuteNonQuery() != 1) okay = false;

                                // The home-page check runs only after a valid insert. A list with
                                // no valid IDs therefore never changes the home page.
                                if (okay)
                                {
                                    // The user object comes from GarletorCache.Users, so changing
                                    // WebHomePageID below also changes the cached user.
                                    SdlUserModel userModel = GarletorCache.Users.FirstOrDefault(_ => _.UserID == pUserID);
                                    // Acts only when right 311 is absent and the home page is the
                                    // dashboard. Once the page has been moved it is no longer the
                                    // dashboard, so later loop passes do not repeat the change.
                                    if (userModel != null && !userMayAccessDashboard && userModel.WebHomePageID == (int)ApplicationType2.Dashboard)
                                    {
                                        // AuthApps is a flag set. For example, a user with both
                                        // Pos and ChannelManager takes this first branch and gets
                                        // the Opera page.
                                        if ((userModel.AuthApps & AuthorisedApp2.Pos) == AuthorisedApp2.Pos)
                                        {
                                            userModel.WebHomePageID = (int)ApplicationType2.Opera;
                                        }
                                        else if ((userModel.AuthApps & AuthorisedApp2.ChannelManager) == AuthorisedApp2.ChannelManager)
                                        {
                                            // Reached only when Pos is not authorised but
                                            // ChannelManager is.
                                            userModel.WebHomePageID = (int)ApplicationType2.ChannelManager;
                                        }
                                        else
                                        {
                                            // Neither flag is set, so the same page as the Pos
                                            // branch is used.
                                            userModel.WebHomePageID = (int)ApplicationType2.Opera; //default back to opera.
                                        }

                                        // The user is saved through SdlUser.Save, which is not
                                        // given dbTran, so a later rollback of the grant rows does
                                        // not undo this change.
                                        await SdlUser.Save(userModel, -1);
                                    }

                                }
                            }
                        }
                    }
                }

                // Commits the delete and all inserts together; the home-page save has already been
                // done separately.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Same guard as in PutUsersSecurityValues: roll back only while the transaction
                // still has a connection.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                // Any error from the delete, the inserts, the sequence or the user save ends up
                // here, wrapped with the user ID.
                throw new Exception("Could not save Security Codes for UserID=" + pUserID.ToString(), ex);
            }
            finally
            {
                // The transaction is disposed first, then the handler that owns its connection,
                // whether the save succeeded or threw.
                if (dbTran != null) dbTran.Dispose();
                DB?.Dispose();
            }

            // True unless some insert affected a number of rows other than one; an empty or fully
            // filtered list also gives true.
            return okay;
        }

    }
}
