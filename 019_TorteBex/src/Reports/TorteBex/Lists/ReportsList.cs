/*
 * Builds the list of reports a user can pick from, then trims it for one application type.
 * GetReportsList fills a single ReportInfo variable block by block. Each block sets an ID, display
 * name, description, group header and flag set, then appends the entry, so the result keeps the
 * order of the blocks. A few entries depend on the active venue record, on Methods checks or on
 * the pInclude argument, and several descriptions embed the current date when the list is built.
 * FilterOutReports takes such a list and, for POSAdmin only, keeps entries whose header is in a
 * fixed set and whose ID is not on an exclusion list.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorteBex
{
    /// <summary>
    /// Has only static members and no state, so callers use it without an instance.
    /// FilterOutReports is written to accept the list that GetReportsList returns, so a caller
    /// builds the list first and then filters it.
    /// </summary>
    public class ReportsList
    {
        /// <summary>
        /// Returns the full report list for the active venue. pInclude only decides whether Product
        /// List (ID 260) is added. The venue record and Methods checks decide IDs 127, 128 and 117.
        /// Report IDs are not unique in the result: ID 1 and ID 160 each appear twice under
        /// different headers, so a lookup by ID alone can match two entries.
        /// </summary>
        public static List<ReportInfo> GetReportsList(bool pInclude)
        {
            // Read once and used for the venue-specific name and description at ID 106, the name
            // at ID 173, and the venue ID checks that gate IDs 127, 128 and 117. Members of
            // venConfig are read without a null check, so a null from the cache makes this method
            // throw before it returns.
            SdlVenueInfoModel venConfig = GarletorCache.ActiveVenueFromDB;
            // Entries are appended in block order, which groups them by header. Nothing in this
            // class sorts them, and FilterOutReports keeps their order, so moving a block moves
            // that report in every list built from this method.
            List<ReportInfo> reports = new List<ReportInfo>();
            // One ReportInfo variable serves every entry. Each block reassigns the same five
            // members and then calls Add. A new block must set all five, or it carries over
            // whatever the previous block left in the variable.
            ReportInfo report = new ReportInfo();
            // Supplies the flag values placed in mReportFlagType. Most entries carry one flag, six
            // carry two, and Booking Status stores an empty string array. The field therefore
            // holds zero, one or two flags per entry.
            ReportFlagTypes flagType = new ReportFlagTypes();
            // Month-end group, running to ID 145. POSAdmin keeps the whole Month-end header and
            // excludes none of its ten IDs, so every entry from here to 145 survives
            // FilterOutReports.
            report.mReportID = 190;
            report.mName = "All Outstanding Debtor Allocations Report";
            report.mDescription = "This report will display all payments and expenses that have been recorded on a debtor account and not allocated to invoices.";
            report.mHeader = "Month-end";
            // Flags are set independently of the header. Within Month-end, 190, 134, 135, 146 and
            // 145 are MonthEnd, 136, 137, 1 and 166 are Transaction, and 147 is Invoice. Grouping
            // by header and selecting by flag can therefore put the same report in different sets.
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // 136 and 137 sit under Month-end but carry the Transaction flag, so a view built from
            // flags files them with the transaction reports.
            report.mReportID = 136;
            report.mName = "Cashflow Detailed Analysis";
            // The whole description is one literal shown as written, however many sentences it
            // holds. Nothing here shortens or wraps it, and its trailing space is kept in the
            // stored text.
            report.mDescription = "This report allows the user to select a Month-end completed from a list of all recorded Month-ends. It generates a list of all payments received including those recorded in debtors. Payment where the guest name and company name appear are recorded on the company account. Payments where only the guest name appears is recorded on the guest account. Payments where a folio number appears indicates the payment was recorded on the reservation. Payments where only the company name appears indicates the payment was recorded on the debtor account. Deposit received and allocated to suspense are payments that apply to future reservations (i.e. the effective date of the payment is greater than the month selected). Other payments received include all other payments recorded on the month selected that are NOT allocated to future reservations. Commissions Paid indicate if the commission has been paid. The refund paid columns indicate if the refund has been processed.  Future dated payment displays a list of all payments received in months older than the month selected that apply to future dated reservations and held in suspense. Payment to be applied this month displays all payments received in months older than the month selected that must be applied to the month selected. ";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 137 pairs with 136 by name. The two share a header and a flag, and neither ID is on
            // the POSAdmin exclusion list, so both survive the filter.
            report.mReportID = 137;
            report.mName = "Cashflow Summary";
            report.mDescription = "This report generates a summary of the cash flow for the user selected Month-end. Total payments received, future dated deposits received, refunds paid and the total as reflected in the bank can be viewed on the report. ";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // ID 1 is used here and again for Aged Analysis under Debtors. Both headers pass the
            // POSAdmin header test and 1 is not excluded, so a POSAdmin list holds two entries
            // with ID 1 and different names. A maintainer matching on ID must also compare the
            // header.
            report.mReportID = 1;
            report.mName = "Debtors Aged Analysis";
            report.mDescription = "The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed.It also reports on any payments and expenses that have been recorded and not allocated.The ageing is done using the invoice creation date as a measure of how old the debt is";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 134 carries MonthEnd, unlike the aged analysis just above. Under POSAdmin it stays,
            // because Month-end is kept and 134 is not in the exclusion list.
            report.mReportID = 134;
            report.mName = "Debtors Monthly Movement";
            report.mDescription = "This report will generate a list of all the debtor accounts after completing a Month-end. User is given the option of which Month-end to use to generate the report. The report shows any payments, expenses or reversals that were made by a debtor account in the chosen Month-end.An opening balance is given for the chosen month as well as the total debtors amount that will be carried forward to the next month and a total movement amount of debtors within the selected month. ";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // 135 has the same display name as ID 187 under POS & Stock Control. The two are told
            // apart only by ID and header, and both reach a POSAdmin user.
            report.mReportID = 135;
            report.mName = "Income Analysis";
            report.mDescription = "This report performs an analysis on all the income received from a user specific Month-end according to each folio number. Cancelled reservations are included in the report as well as adjustments of transactions that were recorded on the previous Month-end as well as a total Gross Profit income calculation for the month. ";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // 147 is the only Month-end entry flagged Invoice. Its description concerns invoice
            // dates, not a month-end selection, yet the header still places it in this group.
            report.mReportID = 147;
            report.mName = "Invoices for Tax Return";
            report.mDescription = "This report generates a list of all the invoices created, where either the effective or the created date of the invoices falls between the user specified time period. Items are sorted according to invoice number. The report displays invoice details such as the dates, the guest, all the amounts present on the invoices and the total.";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 166 builds its description from several constant literals joined with +. Unlike the
            // entries that read the current date or the venue record, this text is identical on
            // every call.
            report.mReportID = 166;
            report.mName = "Month-end Balance";
            report.mDescription = "This report produces an outstanding balance per company account between the “from” and “to” months selected (both months inclusive)." +
                                  "This is done by adding all transactions (i.e. sales, expenses, levies and payments) for all reservations and any other transactions for each company together." +
                                  "For guest accounts each one is displayed separately." +
                                  "Only transactions that have accrued on a month-end will be taken into account." +
                                  "The opening balance displayed in this report is the “From” month opening balance as displayed on your month-end screen." +
                                  "The Closing Balance is the Opening balance less that total of all transactions for the period selected." +
                                  "The debtors position is the difference between your opening and closing balance for the period selected.";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 146 and 145 share the same description word for word. The suffix of the name and the
            // ID are the only things that tell them apart in a picker. Both are MonthEnd-flagged
            // and kept for POSAdmin.
            report.mReportID = 146;
            report.mName = "Posting ReportModel - Summarised by GL Code – Account Summary";
            report.mDescription = "This report displays all transactions (Sales, Expenses, Payments, Corrections) on the selected Month-end grouped by GL Code.";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            report.mReportID = 145;
            report.mName = "Posting ReportModel - Summarised by GL Code – Full Summary";
            report.mDescription = "This report displays all transactions (Sales, Expenses, Payments, Corrections) on the selected Month-end grouped by GL Code.";
            report.mHeader = "Month-end";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // Conference group, running to Weekly Function Summary (76). Conference is not one of
            // the headers POSAdmin keeps, so FilterOutReports drops every entry in this group for
            // that type whatever its ID.
            report.mReportID = 75;
            report.mName = "Cancelled Functions";
            report.mDescription = "A list of cancelled functions generated for a user defined period.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // The function listings 75, 73, 74, 71, 72, 257 and 76 carry only the Reservation
            // flag. The sales and revenue entries of this group carry only Transaction.
            report.mReportID = 73;
            report.mName = "Function Forecast";
            report.mDescription = "A Forecast of Provisional and Confirmed Functions generated for a user defined period.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 74;
            report.mName = "Functions by Co-Ordinator";
            report.mDescription = "A list of functions generated for a user defined period by Co-Ordinator.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 71 selects by a single date rather than a period, according to its description. The
            // stored fields have the same shape as for the period-based entries, so the text
            // carries that difference and nothing else does.
            report.mReportID = 71;
            report.mName = "Functions by Day";
            report.mDescription = "A list of functions generated for a user defined date.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 72;
            report.mName = "Functions by Status";
            report.mDescription = "A list of functions generated for a user defined period by Status.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 257 shares the Conference header and Reservation flag with the function listings
            // above, so it is grouped and dropped for POSAdmin the same way.
            report.mReportID = 257;
            report.mName = "Functions with Credit Balances";
            report.mDescription = "This report generates a list of all functions with credit balances where the functions date is in the past.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 45 and 116 have identical descriptions. The name suffix and ID separate them, and
            // both are Transaction-flagged under Conference.
            report.mReportID = 45;
            report.mName = "Sales Revenue - RES";
            report.mDescription = "A list of sales revenue generated for a user defined period.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 120 differs from 116 only in its name suffix and description. Each keeps its own ID,
            // and neither reaches POSAdmin because of the header.
            report.mReportID = 120;
            report.mName = "Sales Revenue by Invoices - CMS";
            report.mDescription = "This report generates a list of all active conference sales revenues between a user specified time period.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 116;
            report.mName = "Sales Revenue by Invoices - RES";
            report.mDescription = "A list of sales revenue generated for a user defined period.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 138 and 139 describe the same selection rules. 139 is named as an alternate display
            // of 138, and both carry Transaction under Conference.
            report.mReportID = 138;
            report.mName = "Total Revenue for a selected period - CMS";
            report.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected. For payments bank date is used in the selection. Both dates are inclusive. Transactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // The description of 139 repeats that of 138 apart from spacing. Both are dropped for
            // POSAdmin by header alone.
            report.mReportID = 139;
            report.mName = "Total Revenue for a selected period - CMS - Alternate Display";
            report.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected. For payments bank date is used in the selection. Both dates are inclusive.Transactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 76 closes the Conference group. The next block switches the header, so any new
            // conference report must be placed before it to stay with its group in the list.
            report.mReportID = 76;
            report.mName = "Weekly Function Summary";
            report.mDescription = "This report gives an overview of all conference reservations in the user specified week (7 days).It shows the conference venues, on which days there is an existing reservation as well as the name of the bookings and the pax.";
            report.mHeader = "Conference";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Contacts and Accounts group, four entries from 102 to 263. The header is outside the
            // POSAdmin keep set, so none of them reach that application type.
            report.mReportID = 102;
            report.mName = "Accounts";
            report.mDescription = "This report generates a list of all accounts, with the option of specifying which account type (e.g. staff, patrons, agents, company) the report should display, if not all. As well as this, the user has the option of specifying which country the accounts displayed should originate from. Accounts are listed in ascending numerical order according to the account names, unless the reservation dates option is chosen. If the user chooses arrival date, all accounts where the arrival date falls between the user specified time period will be displayed, else if departure date is chosen, all accounts where the departure date falls between the user specified time period will be displayed.";
            report.mHeader = "Contacts and Accounts";
            report.mReportFlagType = new[] { flagType.Account };
            reports.Add(report);

            // 154 and 77 carry the Contact flag, 102 carries Account, and 263 carries Transaction,
            // so the four entries of this header split across three flags.
            report.mReportID = 154;
            report.mName = "Birthdays & Anniversaries";
            report.mDescription = "This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period. Only those Birthdays & Anniversaries that have been entered into the system will appear on the list. The option is given for the report to only show Birthdays, only show Anniversaries or to show both.";
            report.mHeader = "Contacts and Accounts";
            report.mReportFlagType = new[] { flagType.Contact };
            reports.Add(report);

            report.mReportID = 77;
            report.mName = "Contacts";
            report.mDescription = "This report generates a list of contacts and gives the user the option of specifying which contact type the report should display (e.g. companies/agents/employees), if not all. To only show contacts from a specific country, user is given the option of specifying which countries contacts to display. The option is given for users to only display contacts where the arrival or departure dates fall between the user specified time period. The contacts are listed in numerical order according to the contact IDs.";
            report.mHeader = "Contacts and Accounts";
            report.mReportFlagType = new[] { flagType.Contact };
            reports.Add(report);

            // CRM sits with the contact reports by header but is flagged Transaction. A flag-based
            // grouping would place it with the transaction reports instead.
            report.mReportID = 263;
            report.mName = "CRM";
            report.mDescription = "This report displays a list of contacts where the departure date falls between the user specified time period.";
            report.mHeader = "Contacts and Accounts";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Debtors group, running to 83. The header is kept for POSAdmin, but 115, 78, 81 and
            // 83 are on the exclusion list. The other twelve entries survive the filter and these
            // four do not.
            report.mReportID = 115;
            report.mName = "Active-Out Uninvoiced Transactions";
            // The text is rebuilt on each call from Methods.GetCurrentDate, taking the Date member
            // before formatting it. Lists built on different days therefore carry different
            // descriptions for this entry, so the text cannot be compared or cached across days.
            report.mDescription = "This report generates a list of all uninvoiced transactions on reservations that are Active-Out, starting and including on the " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy HH:mm:ss") + ". The transactions are listed in ascending numerical order according to their folio number. All active-out uninvoiced charges, expenses and payments transactions are displayed on the report.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Second entry with ID 1, named differently from the Month-end one. A POSAdmin list
            // keeps both, so an ID-only lookup can return either depending on which match it takes
            // first.
            report.mReportID = 1;
            report.mName = "Aged Analysis";
            report.mDescription = "The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed between the user specified time period. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 30 days, 60 days, 90 days and 120 days. User is given the option of displaying all account types, only guest accounts or only company accounts. ";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 23, 81 and 80 are the Custom variants of 1, 78 and 2. Their descriptions add a 7-day
            // bucket to the ageing ranges. Each variant has its own ID, so the variants are
            // separate entries.
            report.mReportID = 23;
            report.mName = "Aged Analysis (Custom)";
            report.mDescription = "The age analysis (custom) report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed, between the user specified time period. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 7 days, 30 days, 60 days, 90 days and 120 days. User is given the option of displaying all account types, only guest accounts or only company accounts.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 47 is flagged Invoice and 2 and 80 below carry MonthEnd. Every other Debtors entry
            // carries Transaction. 47 passes both POSAdmin checks.
            report.mReportID = 47;
            report.mName = "Aged Analysis with Invoices";
            report.mDescription = "The age analysis report consists of all invoices where an outstanding balance exist after allocation of any payment and/or expense has been processed. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is and includes ageing for current, 30 Days, 60 Days, 90 Days and 120+ Days. Items are sorted in alphabetical order of the entity name. User is given the option to display all entities, guests only or a specific company's outstanding balances on the report.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 271 and 268 both concern retained credits and keep Transaction under Debtors.
            // Neither ID is excluded, so both remain for POSAdmin.
            report.mReportID = 271;
            report.mName = "Allocated Retained Credits";
            report.mDescription = "This report generates a list of allocated retain credit transactions, where the effective date of the transaction falls between a user specified time period. All transactions are sorted in order of the transactions effective date.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 82 passes both POSAdmin checks. The similar entries 83 (guests) and 85 (companies)
            // do not: 83 is on the exclusion list, and 85 sits under Company Reports.
            report.mReportID = 82;
            report.mName = "All Uninvoiced Transactions";
            report.mDescription = "This report generates a list of all uninvoiced transactions or any transactions that haven't been allocated to a company yet, where the effective date of the transaction falls between a user specified time period. User is given the option to display charges, expenses or payments, if not all. Transactions recorded on a debtor account as well as reservation transactions are listed. All transactions are sorted in order of the transactions effective date.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // The current date, formatted as day/month/year, is appended at the very end of the
            // sentence. The stored text therefore ends with the date itself and no full stop, and
            // it changes with the day the list is built.
            report.mReportID = 79;
            report.mName = "Credit Balances";
            report.mDescription = "This report generates a list of all debtors accounts that are currently in credit and where refunds are due to those debtors between the user specified date & " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy");
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 258 and 256 carry Transaction under Debtors and are not excluded. For POSAdmin they
            // remain, in their block order, between the retained-credit and patron entries.
            report.mReportID = 258;
            report.mName = "Debtors Based on Transactions";
            report.mDescription = "The outstanding accounts report will show all your company and guest account where there is still an outstanding balance. The report looks at transactions and will include transactions not invoiced.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 256;
            report.mName = "Debtors with Credit Balances";
            report.mDescription = "This report generates a list of all debtors that have a credit balance.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 78 and 81 pass the POSAdmin header test because Debtors is kept. Both IDs are on the
            // exclusion list, so FilterOutReports removes them for that type.
            report.mReportID = 78;
            report.mName = "Patron Accounts";
            report.mDescription = "Analysis of patron accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days. ";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 81;
            report.mName = "Patron Accounts (Custom)";
            report.mDescription = "Analysis of patron accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days. ";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 269 and 268 keep Transaction under Debtors and are not excluded, so both survive the
            // POSAdmin filter.
            report.mReportID = 269;
            report.mName = "Refunds";
            report.mDescription = "This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected. Note: these are all unprocessed/ processed refunds under the Refund Management Function.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 268;
            report.mName = "Retained Credits";
            report.mDescription = "This report displays all unprocessed Retained Credits that can still be allocated from a Debtor (venue or company) to a reservation.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 2 and 80 read like 78 and 81, but they carry MonthEnd and are not on the exclusion
            // list. Unlike the patron pair, they remain in a POSAdmin list. Trace for 2: header
            // Debtors is kept, and 2 is not in ignoreReports.
            report.mReportID = 2;
            report.mName = "Staff Accounts";
            report.mDescription = "Analysis of staff accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days. ";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            report.mReportID = 80;
            report.mName = "Staff Accounts (Custom)";
            report.mDescription = "Analysis of staff accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days. ";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // 83 is on the exclusion list, so this guest entry is removed for POSAdmin even though
            // its Debtors header is kept.
            report.mReportID = 83;
            report.mName = "Uninvoiced Transactions for Guests";
            report.mDescription = "This report lists all transactions that have not been invoiced and allocated to any guests within a selected date range. The effective date must fall within the selected period. Transactions recorded on a debtor account as well as reservation transactions are listed. All transactions are ordered by the effective date. User is given the option to display only charges, only payments or only expenses if not all.";
            report.mHeader = "Debtors";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Patron and Employee Account Reports group, six entries from 69 to 84. The header is
            // outside the POSAdmin keep set, so FilterOutReports drops all six for that type.
            report.mReportID = 69;
            report.mName = "Deposit Applied";
            report.mDescription = "This report generates a list of all deposits that were applied during the user specified time period that only apply to patron or employee accounts.";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 67;
            report.mName = "Deposit Received";
            report.mDescription = "This report generates a list of all deposits that were received during the user specified time period that only apply to patron or employee accounts. ";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 63 and 64 carry the Invoice flag. The other four entries of this group carry
            // Transaction.
            report.mReportID = 63;
            report.mName = "Detailed Active Invoices";
            report.mDescription = "This report generates a detailed list of all invoices created where either the effective date or the created date falls in between the user specified time period, for all patron and employee accounts only. ";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 64 has the same display name as 66 under Company Reports. Only the ID and header
            // distinguish them.
            report.mReportID = 64;
            report.mName = "Detailed Cancelled Invoices";
            report.mDescription = "This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date or the created date falls in between the user specified time period, for all patron and employee accounts only. ";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            report.mReportID = 57;
            report.mName = "Payments Received";
            report.mDescription = "This report generates a list of all payments received on either patron or employee accounts during the user specified time period. ";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 84 closes the patron and employee group. The next block changes the header to
            // Company Reports.
            report.mReportID = 84;
            report.mName = "Uninvoiced Transactions";
            report.mDescription = "This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts ";
            report.mHeader = "Patron and Employee Account Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Company Reports group, eleven entries from 65 to 85. The header is not kept for
            // POSAdmin, so none of them reach that type, whether or not their IDs are also on the
            // exclusion list.
            report.mReportID = 65;
            report.mName = "Active Company Invoices";
            report.mDescription = "This report lists all details contained on all invoices issued to all companies between a user defined time period. Invoices are listed in ascending order of Invoice number. The report may be produced by Effective or Creation date. Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date. The capture date may not be changed and is the date the invoice was created. The report indicates each item that was on each of these invoices as well as their amounts and the total for each individual invoice.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 14 is one of the two Account-flagged entries, the other being 102.
            report.mReportID = 14;
            report.mName = "Agent Rates";
            // The description embeds the current date from Methods.GetCurrentDate. Unlike the
            // nearby date-stamped entries, it does not take the Date member first. It is also
            // rebuilt on each call, so the text depends on when the list is built.
            report.mDescription = "This report generates a list of all rates linked to the existing company/travel agent/tour operator accounts as well as the commission basis associated with each rate per account that was set up until: " + Methods.GetCurrentDate().ToString("dd/MM/yyyy") + ".";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Account };
            reports.Add(report);

            // 87 builds its description from five literals joined with +. The assembled string is
            // assigned once and contains no line breaks.
            report.mReportID = 87;
            report.mName = "Commission Transactions";
            report.mDescription = "This report displays all commission transactions that fall between a user specified date range." +
                "The user is given the option of specifying effective date or capture date. This means:" +
                "If the effective date is selected all commission transactions will be displayed where the effective date (The effective date is normally the departure date of a reservation unless manually entered or changed) falls within the date range selected." + 
                "Otherwise, if the capture date is selected all commission transactions ENTERED into the system between the date range specified will be displayed." +
                "The company that makes the booking is the entity displayed on the report.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 86 and 91 both splice the current date into the middle of their text. Each call to
            // GetReportsList produces descriptions dated to that call.
            report.mReportID = 86;
            report.mName = "Commissions Outstanding";
            report.mDescription = "This report displays a list of all the outstanding commission amounts that are payable to the companies who made bookings on the current date, the "+ Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy") + " and have/will invoice you for their commissions. This occurs when a company makes a booking (and is entitled to a commission) and the guest pays the account. Else, when one company makes the booking (and is entitled to the commission) and another company pays the account, this will also show on the report.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 91;
            report.mName = "Commissions Paid or Written Off";
            report.mDescription = "This report displays all paid or written off commission transactions up until the " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy") + ". The company that was owed the commission and invoiced you for the amount has been paid by you using the commission management system in Lordalia. Total Commission paid off can be viewed on the report, as well as the amounts paid to each company and the guest details.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 70 and 68 carry Transaction under Company Reports. Both are dropped for POSAdmin by
            // header.
            report.mReportID = 70;
            report.mName = "Company Deposits Applied";
            report.mDescription = "This reports lists all deposits that must be applied during a selected period. The effective date of each deposit must fall within the date range selected. The company that pays the account is the entity displayed on the report.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 68;
            report.mName = "Company Deposits Received";
            report.mDescription = "This report lists all deposit received within a selected date range. The Bank date is used to determine if a transaction falls within the date range. The company that pays the account is the entity displayed on the report.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Shares the name Detailed Cancelled Invoices with 64. The two are separate entries
            // with different IDs, headers and descriptions.
            report.mReportID = 66;
            report.mName = "Detailed Cancelled Invoices";
            report.mDescription = "This report list all details contained on all cancelled invoices issued to all companies between a selected date range. Invoices are listed in order of invoice number. The report may be produced by effective, cancelled or creation date. Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date. Cancelled date is the date the invoice was cancelled on. The creation date may not be changed and is the date the invoice was created (captured). The report lists the items that were on each cancelled invoice as well as the amounts of each cancelled invoice.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 58 closes the payment-related company entries. Like the rest of this header, it
            // never reaches a POSAdmin user.
            report.mReportID = 58;
            report.mName = "Company Payments Received";
            report.mDescription = "This reports lists all payments received (including deposits) within a selected date range. The bank date is used to determine if the payment falls within the selected period for all reservations with outstanding balances. The report lists all transactions per payment type for companies only.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 259 and 85 complete Company Reports. Both carry Transaction and both are dropped for
            // POSAdmin by header.
            report.mReportID = 259;
            report.mName = "Top Tour Operators";
            report.mDescription = "This report displays a total of all accommodation income for a selected period for selected criteria based on the Booked By company and works out the contribution of each company’s value to the total. As an example, you can now measure the effect a certain Booked By company has on your overall income over a period of time.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 85;
            report.mName = "Uninvoiced Transactions for Companies";
            report.mDescription = "This report lists all transactions that have not yet been invoiced and allocated to any company within a user specified time period. The effective date of the transaction must fall within the user specified period. Transactions recorded on a debtor account as well as reservation transactions are listed on this report. User has the option of displaying only charges, expenses, or payments.";
            report.mHeader = "Company Reports";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Deposits group, five entries from 7 to 8. The header is not in the POSAdmin keep
            // set, so all five are dropped for that type.
            report.mReportID = 7;
            report.mName = "Deposits Applied and Received";
            report.mDescription = "This report generates a list of all applied and received deposits between a user specified time period. Deposits are divided into applied and received sections and are listed in order of the deposits capture date. The report includes a description of each deposit as well as its amount and the entity who paid the deposit.";
            report.mHeader = "Deposits";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 105;
            report.mName = "Deposits Held";
            report.mDescription = "This report generates a list of all deposits held. This is where the deposits have already been received for current or future bookings/reservations, from and including the user specified starting date. The report includes who paid the deposit, the amount of the deposit as well as the payment type. Deposits are arranged in order of payment types & the effective dates.";
            report.mHeader = "Deposits";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 46 and 149 share their first sentence and differ only in the extra sentence of 149
            // about refunds. Their IDs keep them apart.
            report.mReportID = 46;
            report.mName = "Deposits on Hand at Month-end";
            report.mDescription = "This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end." + 
                "The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed.";
            report.mHeader = "Deposits";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 149;
            report.mName = "Deposits on Hand at Month-end (Excluding Refunds)";
            report.mDescription = "This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end." +
                "The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed. It excludes refunds.";
            report.mHeader = "Deposits";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 8 carries MonthEnd while the other deposit entries carry Transaction.
            report.mReportID = 8;
            report.mName = "Deposits Outstanding";
            report.mDescription = "Outstanding deposits for a user defined period.";
            report.mHeader = "Deposits";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            // Front Desk group, running to User Tracking (28). Front Desk is not kept for
            // POSAdmin, so every entry here is dropped for that type.
            report.mReportID = 26;
            report.mName = "Arrivals and Departures";
            // The \n sequences put line breaks into the stored description, so each sentence after
            // the first starts on its own line wherever the text is shown with breaks honoured.
            report.mDescription = "This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period." +
                "\nIf the 'Check Reservation Statuses' check box is ticked, the report will only display arrivals where the status is not in-house and departures were the status is not active out or checked out." +
                "\nUser is given the option of displaying further additional columns.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 251 repeats the description of 26 exactly. Only the name suffix and the ID differ.
            report.mReportID = 251;
            report.mName = "Arrivals and Departures (Custom)";
            report.mDescription = "This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period." +
                "\nIf the 'Check Reservation Statuses' check box is ticked, the report will only display arrivals where the status is not in-house and departures were the status is not active out or checked out." +
                "\nUser is given the option of displaying further additional columns.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 200 and 121 share their wording except for the grouping by product or product type.
            // Both carry Reservation under Front Desk.
            report.mReportID = 200;
            report.mName = "Availability by Product";
            report.mDescription = "Summary of available products/rooms by product, between and on the user specified dates. By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 121;
            report.mName = "Availability by Product Type";
            report.mDescription = "Summary of available products/rooms grouped together by product type, between and on the user specified dates. By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 254 carries Reservation. Its creation and cancellation dates are described only in
            // text; the stored fields hold no date range.
            report.mReportID = 254;
            report.mName = "Bookings And Cancellations";
            report.mDescription = "This report generates a list of all newly created and cancelled reservations where the reservation created or cancelled date falls between the user specified time period. Start & End dates are inclusive.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 210 has the same description as the first sentence of 207 and 265. The name and ID
            // are what separate these meal entries.
            report.mReportID = 210;
            report.mName = "Catering Forecast";
            report.mDescription = "This report generates a list of the product according to selected Meal Category.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 27;
            report.mName = "Group Arrivals and Departures";
            report.mDescription = "This report generates a list of all group reservations and their respective arrival/departure dates. It includes all arrivals and departures where the arrival/departure date falls on or between the user specified datesAs well as this, the report gives an indication as to how many adults & children arrived and departed between the user specified dates that were in a group booking/reservation";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 227 has two flags, Reservation and Contact, so its flag array holds both values and
            // a check for either one finds it.
            report.mReportID = 227;
            report.mName = "Guest Online Comments";
            report.mDescription = "This report lists all Comments made by Guests from the 'Guest Online' Website.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation, flagType.Contact };
            reports.Add(report);

            // The Housekeeping and Rooming List descriptions refer to check boxes by name. These
            // strings only describe the options; nothing in this method reads those settings.
            report.mReportID = 29;
            report.mName = "Housekeeping Detailed";
            report.mDescription = "This is a combined list of the arrivals, departures, stay overs and available products where the arrival date falls on or after the user specified starting date. The ReportModel is based on reservation statuses." +
                                  "\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report." +
                                  "If the setting is not selected, those reservations will show under Arrivals. " +
                                  "\nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 209, 29 and 132 are three housekeeping layouts with overlapping descriptions. Each
            // has its own ID, and all carry Reservation under Front Desk.
            report.mReportID = 209;
            report.mName = "Housekeeping Detailed (Custom Layout)";
            report.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date. The ReportModel is based on reservation statuses." +
                "If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures. " +
                "Remarks on the reservations are included on this report. ";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 132;
            report.mName = "Housekeeping Detailed (incl. Remarks)";
            report.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date. The ReportModel is based on reservation statuses." +
                "\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. " +
                "\nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report." +
                "\nRemarks on the reservations are included on this report. ";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 30 keeps the shortest of the housekeeping descriptions. Its flags and header match
            // the detailed variants.
            report.mReportID = 30;
            report.mName = "Housekeeping Summarised";
            report.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products based on a user name. ReportModel is based on reservation statuses.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 207;
            report.mName = "Meal Plan";
            report.mDescription = "This report generates a list of the product according to selected Meal Category." +
                "Items are sorted according to the effective date of the transaction.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 265 repeats the two-sentence description of 207 verbatim. The name suffix and ID
            // distinguish them.
            report.mReportID = 265;
            report.mName = "Meal Plan - Custom Layout 1";
            report.mDescription = "This report generates a list of the product according to selected Meal Category." +
                "Items are sorted according to the effective date of the transaction.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 44 and 169 are the pax entries of this group. Both carry Reservation and are dropped
            // for POSAdmin.
            report.mReportID = 44;
            report.mName = "Pax List";
            report.mDescription = "This report generates a list of the number of adults and children by Arrival, Stay Over and Departure Dates between a user specified time period. List is split into accommodation and conference bookings." +
                                  "Items are sorted according to the dates of the reservations.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 169;
            report.mName = "Pax List Group (StayOvers)";
            report.mDescription = "This report generates a list of all group pax numbers associated with Stay Over Reservations, that fall within the user specified time period.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 213 and 223 cover quotes and carry the Reservation flag, so quote reports and
            // reservation reports share a flag.
            report.mReportID = 213;
            report.mName = "Quote Emails";
            report.mDescription = "This report shows a list of all contacts that have email addresses and are linked to quotes where the quote's created date falls in between the user selected period.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 223;
            report.mName = "Quotes";
            report.mDescription = "This report lists all quotations added to the system for the dates specified by the user.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 122;
            report.mName = "Reservations by Product Type";
            report.mDescription = "Summary of reservations made in rooms grouped by product type between selected dates.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 9, 208 and 212 are rooming list layouts. 212 has a shorter description than the
            // other two, but all three share the header and flag.
            report.mReportID = 9;
            report.mName = "Rooming List";
            report.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. " +
                "\nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.\nUser is given the option of what extra columns to include on the report. ";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 208;
            report.mName = "Rooming List (Custom Layout 1)";
            report.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date. " +
                "\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. " +
                "\nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report." +
                "\nUser is given the option of what extra columns to include on the report. ";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 212;
            report.mName = "Rooming List (Custom Layout 2)";
            report.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date." +
                "User is given the option of what extra columns to include on the report. ";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 247 closes the rooming list entries before the SMS and user tracking entries of
            // Front Desk.
            report.mReportID = 247;
            report.mName = "Rooming List Summarised";
            report.mDescription = "This report lists all the arrivals, departures, stay overs where the bookings date falls on the specified starting date. Meal Plans per reservation are displayed on this report.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 230 is one of three entries flagged General; 163 and 237 are the other two. Under
            // Front Desk it is dropped for POSAdmin.
            report.mReportID = 230;
            report.mName = "SMSs";
            report.mDescription = "This report lists all SMSs sent.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.General };
            reports.Add(report);

            // User Tracking is stored with only the Reservation flag, although its description
            // also covers transactions.
            report.mReportID = 28;
            report.mName = "User Tracking";
            report.mDescription = "This report generates a list of new reservations, new transactions, cancelled transactions and reversed transactions that were made between the user specified time period and by which user/employee it was created. The report is inclusive of the starting & ending date.User has the option to specify which lists the report should include, and these will each fall into their own excel sheet tab. The aim of this report is to keep track of which user performed specific tasks.";
            report.mHeader = "Front Desk";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Invoices group, running to 104. The header is kept for POSAdmin, but 118, 119, 52
            // and 202 are excluded, so only 48, 10, 11, 38, 39 and 104 survive that filter.
            report.mReportID = 48;
            report.mName = "All Invoices";
            report.mDescription = "This report lists all invoices with an effective or creation date that falls within the period selected." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report can be filtered by guest, account, company or all invoices." +
                                  "\nThe report can be summarized by product or product type." +
                                  "\nAll sales(charges), expenses and payments are detailed for each invoice.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 10 and 11 pair as cancelled and active audit trails. Both carry Invoice, neither is
            // excluded, and both remain for POSAdmin.
            report.mReportID = 10;
            report.mName = "Audit Trail for Cancelled Invoices";
            report.mDescription = "This report lists all the cancelled invoices for the period selected."+
                                  "\nThe effective date, cancellation or created date can be used as the selection criteria." + 
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays the detail of all transactions that appear on the invoice.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            report.mReportID = 11;
            report.mName = "Audit Trail for Invoices";
            report.mDescription = "This report lists all invoices for the period selected." +
                                  "\nThe effective date or creation date can be used as the selection criteria." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays the detail of all transactions that appear on the invoice.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 119 passes the POSAdmin header test but is on the exclusion list, so
            // FilterOutReports removes it for that type.
            report.mReportID = 119;
            report.mName = "Cancelled Invoice Details";
            report.mDescription = "This report lists all the cancelled invoices for the period selected." +
                                  "\nThe effective date, cancellation or created date can be used as the selection criteria." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays all detail contained on an invoice including the user that cancelled the invoice and cancellation reason.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 202 carries both Invoice and Transaction. It is also on the exclusion list, so a
            // POSAdmin list omits it despite its kept header.
            report.mReportID = 202;
            report.mName = "Credit Notes";
            report.mDescription = "This report lists all credit notes for the selected period.";            
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice, flagType.Transaction };
            reports.Add(report);

            // 38 and 39 split daily invoice totals by product and by category. Both carry Invoice
            // and both survive the POSAdmin filter.
            report.mReportID = 38;
            report.mName = "Daily Invoices (by Product)";
            report.mDescription = "This report lists all invoiced transactions for the period selected."+
                                  "\nThe effective date or capture  date can be used as the selection criteria."+
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays all days within the period and all product transactions that appear on the invoice." +
                                  "\nA total for all Sales (charges) Expenses and Payments for each day is produced.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            report.mReportID = 39;
            report.mName = "Daily Invoices (by Category)";
            report.mDescription = "This report lists all invoiced transactions for the period selected." +
                                  "\nThe effective or creation date can be used as the selection criteria." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays all days within the period and a total per category of all categories that appear on each invoice." +
                                  "\nA total for all Sales (charges) Expenses and Payments for each day is produced.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 52 is on the POSAdmin exclusion list. The Invoices header passes, so the ID check
            // alone removes it.
            report.mReportID = 52;
            report.mName = "Departmental Income for All";
            report.mDescription = "This report summarises all invoiced transactions by product type for the selected period.\n" +
                                  "The effective or capture date can be used as the selection criteria.\n" +
                                  "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.\n" +
                                  "The report is produced by product type with totals for charges (sales) expenses (cos) and payments.\n" +
                                  "A quantity is displayed which is the total quantity per product type  for the period (qty is the number of units sold or recorded for each transaction).";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 118 is excluded for POSAdmin in the same way as 52 and 119.
            report.mReportID = 118;
            report.mName = "Invoice Details";
            report.mDescription = "This report lists all invoices per reservation within a selected period." +
                                  "\nThe effective or creation date can be used as the selection criteria." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nThe report displays the invoice number, effective and creation dates, user who created the invoice, folio number, arrival and departure dates," +
                                  " nights, guest name, account, charges, expenses, payments and the total.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // 104 is the last Invoices entry and passes both POSAdmin checks. Its description uses
            // curly quotes around the table name, and these are kept in the stored text.
            report.mReportID = 104;
            report.mName = "Invoiced Transactions by GL Codes";
            report.mDescription = "This report lists all invoiced transactions for the period selected." +
                                  "\nThe effective or creation date can be used as the selection criteria." +
                                  "\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered." +
                                  "\nTransactions are summarised as specified in the table “Map GL codes” table with totals for Sales (Charges), Expenses (COS) and Receipts (payments) at the end of each section.";
            report.mHeader = "Invoices";
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            // Key Statistics group, eight entries from 12 to 162. The header is not kept for
            // POSAdmin, so all of them are dropped for that type.
            report.mReportID = 12;
            report.mName = "Key Statistics";
            report.mDescription = "This reports selects all reservations where any part of the reservation falls within the start and end date to determine if it is included in the statistics. The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation. Only those days that fall within the period selected will be calculated. The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.  The accommodation total displayed can either be displayed inclusive (default) or exclusive of tax depending whether the tax inclusive is selected or not. ";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 114 and 12 describe the same bed-night counting rule. The stored text is the only
            // place these entries carry that rule.
            report.mReportID = 114;
            report.mName = "Key Statistics - With Graphs";
            report.mDescription = "This report generates graphs that show the statistics of room occupancy as well as accommodation value grouped by Nationality, between the user specified time period. Statistics on the report includes pax information, bed nights, room nights and accommodation values per nationality. The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation. Only those days that fall within the period selected will be calculated. The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion. The amount displayed is the accommodation total of all reservations and excludes taxes.";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 13;
            report.mName = "Key Statistics (Yearly)";
            report.mDescription = "Statistics that includes pax information, bed nights, room nights and accommodation values for the user selection.";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 176 and 13 are the yearly statistics entries. Both carry Reservation under Key
            // Statistics.
            report.mReportID = 176;
            report.mName = "Key Statistics (Yearly by month)";
            report.mDescription = "This report displays a total of all accommodation income per month for selected criteria (such as Nationality, Business Source, Booked By) and works out the contribution of each value to the total. As an example, you can now measure the effect a certain nationality has on your overall income per month over a year. The report can also determine future business recorded.";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 242;
            report.mName = "Management Statistics";
            report.mDescription = "This report displays all invoiced reservations, as well as any payments where the arrival or departure of the reservation date falls on or between the user specified time period.";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 22, 100 and 162 close the statistics group. Like the rest of it, they never reach a
            // POSAdmin user.
            report.mReportID = 22;
            report.mName = "Occupancy (Yearly)";
            report.mDescription = "This report shows the total occupancy (bed nights and room nights) per day, starting from the user specified month for the next 12 months. User is given the option to specify whether or not the report should include 'Complimentary Types' and 'Provisional Bookings'. Totals include total Bed/Room nights per month, used Bed/Room nights per month and the Occupancy % per month. ";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 100;
            report.mName = "Occupancy Graph";
            report.mDescription = "Occupancy Graph for user specified criteria.";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 162;
            report.mName = "Reservations Analysis";
            report.mDescription = "This report produces a summary of reservation statistics for a user specified time period and compares the statistics to 2 previous years." + 
                                  "Analysis is grouped by Booked By and shows number of bed nights, bed nights %, nett amount and fluctuation per booked by. ";
            report.mHeader = "Key Statistics";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Marketing group of three entries. 101 and 167 carry Transaction and 174 carries
            // Reservation. The header is not kept for POSAdmin.
            report.mReportID = 101;
            report.mName = "Booked By";
            report.mDescription = "Booked by Statistics. This report selects all sales (charges) transactions where the effective date falls within the period selected (both dates inclusive). No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.";
            report.mHeader = "Marketing";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 167;
            report.mName = "Int. Tour Operator";
            report.mDescription = "International Tour Operator Statistics. This report selects all sales (charges) transactions where the effective date falls within the user specified period (both dates inclusive).No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.";
            report.mHeader = "Marketing";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 174;
            report.mName = "Income % By Rate";
            report.mDescription = "This report displays all rate tables that have been used on reservations and then calculates the percentage each contributed to the total income generated for a month. Accommodation income was used as the only criteria when doing the calculation. The report produces a 12 month running figure starting from the month selected. Past and future performance can thus be measured.";
            report.mHeader = "Marketing";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Reservations group, the longest run, ending at Reservation Export (270). Every entry
            // is dropped for POSAdmin by header, including the trial entries gated further down.
            report.mReportID = 16;
            report.mName = "Active Reservations";
            report.mDescription = "All active reservations between selected dates (not cancelled reservations).";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 262's description includes a worked date example in its text. It is a fixed literal
            // and does not change with the current date.
            report.mReportID = 262;
            report.mName = "Activity Schedule";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.There will be a separate spread sheet for each day the report is generated for. Reservations will not display on their date of departure.Example: If a reservation arrives on 01-04-2020 and departs on the 04-06-2020, then the reservation will not show on the spreadsheet for 04-06-2020.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 157;
            report.mName = "All Outstanding Balances";
            report.mDescription = "Display all reservations where a balance exists (including future reservations).";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 15, 142 and 42 cover cancelled reservations. Each carries Reservation and has its
            // own ID.
            report.mReportID = 15;
            report.mName = "Cancelled";
            report.mDescription = "This report generates a list of all cancelled reservations where the reservation cancelation date falls between the user specified time period. Start & End dates are inclusive.All the reservations details are included in the report, such as guests name, pax, guest balance, reason for cancellation, arrival/departure dates and date reservation was cancelled on.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 142;
            report.mName = "Cancelled Percentage";
            report.mDescription = "This report shows the amount of cancelled reservations expressed as a percentage. Percentage is worked out by dividing the amount of cancelled reservations by the amount of active reservation where the arrival date falls within the user specified time period.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 42;
            report.mName = "Cancelled with Transaction Details";
            report.mDescription = "All reservations cancelled between the user specified dates including the transactions of those cancelled reservations. User has the option to select whether cancelled reservations must be displayed on the report where the arrival date of the reservation falls within the specified user period or where the cancellation date falls within the user specified period.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 198 carries Transaction inside a header whose entries are mostly Reservation. 261
            // below is the other Transaction entry here.
            report.mReportID = 198;
            report.mName = "CRS Transactions";
            report.mDescription = "This report generates a list of all accommodation transactions for reservations created by external channels, where the effective date falls between the user specified period. The option is given to include payments and extras created by these channels.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 152;
            report.mName = "Group Forecasting Report";
            report.mDescription = "This report displays all group reservations where the arrival and departure date of the reservation fall on or within the dates selected and is grouped per group reservation.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 197 puts a line break after its first sentence; the rest of its text runs on one
            // line.
            report.mReportID = 197;
            report.mName = "Hospitality Report";
            report.mDescription = "This report selects all conference venue and room reservations where the arrival or departure date falls between the user selected period.\nBoth dates are inclusive. This report gives you an overview of all your incoming guests as well as the details of the bookings.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 255;
            report.mName = "In House Guests with Balances";
            report.mDescription = "This report generates a list of all reservations where the status of the reservation is in-house and the reservation has a balance.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 17;
            report.mName = "Newly Created";
            report.mDescription = "This report generates a list of reservations where the date the reservation was created on falls between the user specified time period. All details of the listed reservation are displayed on the report. ";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 150;
            report.mName = "No Shows";
            report.mDescription = "A list of no show reservations arriving between the user specified dates, along with the reservation details. Items are arranged in ascending numerical order according to the folio number of each no show.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 151;
            report.mName = "Outstanding Balances for a specified period";
            report.mDescription = "This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due. The report shows a list of all the reservations details as well as the total amount outstanding.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 224;
            report.mName = "Reservation Contact";
            report.mDescription = "This report lists all reservations with the main contact details for the dates specified by the user.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // The grouped listings from 113 through 214, including the venue-named 106, share
            // their last two sentences. They differ in the grouping word only, apart from 240,
            // whose first sentence is worded differently.
            report.mReportID = 113;
            report.mName = "Reservation List";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 109;
            report.mName = "Reservations by Booked By";
            report.mDescription = "This report selects all reservations grouped by booked by that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 108;
            report.mName = "Reservations by Business Source";
            report.mDescription = "This report selects all reservations grouped by business source that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 159;
            report.mName = "Reservations by Employee";
            report.mDescription = "This report selects all reservations grouped by employee that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 107;
            report.mName = "Reservations by Nationality";
            report.mDescription = "This report selects all reservations grouped by nationality that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 243 has a one-sentence description and the Reservation flag, and it sits among the
            // grouped listings in block order.
            report.mReportID = 243;
            report.mName = "Reservations by Booking Engine";
            report.mDescription = "This report selects all reservations made on own website";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 240;
            report.mName = "Reservations by Payment Percentage";
            report.mDescription = "This report selects all reservations with a total room charge and what is paid to show percentage of what is paid." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 43;
            report.mName = "Reservations by Payment Responsibility";
            report.mDescription = "This report selects all reservations grouped by payment responsibililty that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 193;
            report.mName = "Reservations by Province / State";
            report.mDescription = "This report selects all reservations grouped by province or state that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 123;
            report.mName = "Reservations by Rate";
            report.mDescription = "This report selects all reservations grouped by rate that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 194;
            report.mName = "Reservations by Reservation Reason";
            report.mDescription = "This report selects all reservations grouped by reservation reason that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // The grouping word comes from the venue record. ReservationText1 is trimmed, then
            // spliced into both the name and the description. With the text " Area " the name
            // becomes "Reservations by Area". A null ReservationText1 throws on Trim.
            report.mReportID = 106;
            report.mName = "Reservations by " + venConfig.ReservationText1.Trim();
            report.mDescription = "This report selects all reservations grouped by " + venConfig.ReservationText1.Trim() + " that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 155;
            report.mName = "Reservations by Room";
            report.mDescription = "This report selects all reservations grouped by room that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 156;
            report.mName = "Reservations by Room Type";
            report.mDescription = "This report selects all reservations grouped by room type that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 111;
            report.mName = "Reservations by Status";
            report.mDescription = "This report selects all reservations grouped by status that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 110;
            report.mName = "Reservations by Type";
            report.mDescription = "This report selects all reservations grouped by type that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 214;
            report.mName = "Reservations by Voucher";
            report.mDescription = "This report selects all reservations grouped by voucher that fall within the period selected and are related to reservations only." +
                                  "\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected." +
                                  "\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 165 and 153 are the calendar-style monthly and weekly views. Both carry Reservation
            // under this header.
            report.mReportID = 165;
            report.mName = "Reservations Monthly";
            report.mDescription = "This report shows all reservations that fall in the user specified month in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one. The Reservation status for each reservation is marked by using a colour key. ";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 153;
            report.mName = "Reservations Weekly";
            report.mDescription = "This report shows all reservations that fall in the user specified week in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one room. The Reservation status for each reservation is marked by using a colour key. ";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // 261 carries Transaction, like 198. All other entries of this header carry
            // Reservation.
            report.mReportID = 261;
            report.mName = "Reservations Revenue";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. The figures displayed reflect the totals of ALL transactions recorded on the reservations.Only the master room of group bookings will be displayed on the report.All charges and extras for all rooms in a group booking are added together and displayed on the report next to the master room.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // ReservationText1 is used here without Trim, so any surrounding spaces stay in this
            // name. " Area " gives " Area  Pax List", with two spaces before Pax, while ID 106
            // built from the same text shows no extra spaces.
            report.mReportID = 173;
            report.mName = venConfig.ReservationText1 + " Pax List";
            report.mDescription = "Generates a day by day overview of reservations between the user specified dates. Included are the reserved rooms, the names of the guests as well as the pax.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Both trial entries are added only when the active venue ID is 9098 or
            // Methods.IsLordaliaDevelopmentPC() returns true. With ||, that method is not called
            // when the ID already matches. Under the Reservations header, POSAdmin drops them
            // either way.
            if (venConfig.VenueID == 9098 || Methods.IsLordaliaDevelopmentPC())
            {
                report.mReportID = 127;
                report.mName = "Reservations Trial";
                report.mDescription = "Reservations Trial.";
                report.mHeader = "Reservations";
                report.mReportFlagType = new[] { flagType.Reservation };
                reports.Add(report);

                report.mReportID = 128;
                report.mName = "Reservations Trial Departmental";
                report.mDescription = "Reservations Trial Departmental.";
                report.mHeader = "Reservations";
                report.mReportFlagType = new[] { flagType.Reservation };
                reports.Add(report);
            }

            // 225, 226 and 270 close the Reservations group. The next block starts Revenue.
            report.mReportID = 225;
            report.mName = "Room Types History and Forecast";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 226;
            report.mName = "Three month Forecast";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only.Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected. Includes Net Room Rate.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            report.mReportID = 270;
            report.mName = "Reservation Export";
            report.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected. This report only display the main contact on a reservation.";
            report.mHeader = "Reservations";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Revenue group, running to 272. The header is kept for POSAdmin, but 141, 144, 148,
            // 164, 40 and 41 are excluded, so the other twelve Revenue entries survive that
            // filter.
            report.mReportID = 229;
            report.mName = "Cash Flow Forecast";
            // An empty string is stored as the description, as for Promotional Loss (248). Code
            // showing descriptions receives an empty string for these entries, not null.
            report.mDescription = "";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.MonthEnd };
            reports.Add(report);

            report.mReportID = 250;
            report.mName = "Daily Revenue vs Budget by Revenue Centre";
            report.mDescription = "This report produces daily revenue, month to date and year to date with comparison to budget (if specified).";
            report.mHeader = "Revenue";
            // 250 is the only entry flagged DayEnd.
            report.mReportFlagType = new[] { flagType.DayEnd };
            reports.Add(report);

            // 141 passes the POSAdmin header check but is on the exclusion list, so
            // FilterOutReports removes it.
            report.mReportID = 141;
            report.mName = "Income Analysis by Room";
            report.mDescription = "This report produces an analysis per room for a user specified month. Occupancy statistics such as number of beds available per room, number of beds booked per room and occupancy percentage per room is analysed. Income and expenses occurred for each room is shown in detail for selected month. Items in the report are order by the room (product) ID number and then by the contact ID number.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // ID 160 is added here under Revenue and again under POS & Stock Control, with the
            // same name and description. Both headers pass the POSAdmin filter and 160 is not
            // excluded, so a POSAdmin list shows this report twice, once in each group.
            report.mReportID = 160;
            report.mName = "Income by Revenue Centres";
            report.mDescription = "This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups. Included in the report are the product names, quantity sold, sales price, cost price and gross profit %.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 148 and 144 are both on the exclusion list. The monthly counterparts 253 and 252 are
            // not, so POSAdmin keeps the monthly income comparisons and drops the period ones.
            report.mReportID = 148;
            report.mName = "Income Comparison by Categories";
            report.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by categories. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 144;
            report.mName = "Income Comparison by Product";
            report.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 252;
            report.mName = "Income by Products Monthly";
            report.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected. ";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 253;
            report.mName = "Income by Categories Monthly";
            report.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by product type. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected. ";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 241, 126, 125 and 245 carry Transaction under Revenue and are not excluded, so all
            // four remain for POSAdmin.
            report.mReportID = 241;
            report.mName = "Manage by Department";
            report.mDescription = "This report displays all transactions where the effective date of the transaction falls between the user specified period, and splits it into Accommodation, Conference and POS sections. POS is listed by terminal enabling separation of different POS areas such as Bar and Restaurant.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 126;
            report.mName = "Revenue by Categories";
            report.mDescription = "This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of today's date, last month today and last year today. Items are grouped by product types. ";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 125;
            report.mName = "Revenue by Products";
            report.mDescription = "This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of today's date, last month today and last year today. Items are grouped by products.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 245;
            report.mName = "Revenue Centre Income vs Budgets";
            report.mDescription = "This report produces an income analysis by revenue centre for a specific day as well as month-to date and year-to-date and compares it to the budgeted income for the month and year. The budget figures are taken from the budget data captured.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 164 is excluded for POSAdmin even though Revenue is kept. Trace: the header test
            // passes, and ignoreReports contains 164, so the entry is removed.
            report.mReportID = 164;
            report.mName = "Revenue Forecast";
            report.mDescription = "This report is a forecast of accommodation and conference revenue for the period selected. It calculates the forecast based on the rate table (or custom rate) associated with each reservation. The full value of the reservation is included in the forecast if the arrival date of the reservations falls within the period selected (both dates inclusive). The forecast is based on the rate table and a separate column is included which displays any accommodation transactions that may have been generated. Separate columns display totals for extras, expenses, levies and payments if they were recorded as transactions.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 40 and 41 are both on the exclusion list, so neither room income entry reaches a
            // POSAdmin user.
            report.mReportID = 40;
            report.mName = "Room Income - Detailed";
            report.mDescription = "This report generates a list of all accommodation income only, grouped together per rooms between and inclusive of the user specified time period. The report gives an indication of arrival & departure dates of each reservation as well as the pax and income for each one. Totals per room are included. Items are ordered according to the reservations arrival dates. User is given the option of only displaying the needed product types. ";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 41;
            report.mName = "Room Income - Summarised";
            report.mDescription = "This report generates a summary of all accommodation income only, grouped together per room  between and inclusive of the user specified time period.  User is given the option of only displaying the needed product types. The report shows the total reservations in each room between the user specified dates as well as the total pax per room and income per room. ";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 158, 161 and 272 share one three-line description. The name suffix and ID are the
            // only differences, and all three survive the POSAdmin filter.
            report.mReportID = 158;
            report.mName = "Total Revenue for a Selected Period";
            report.mDescription = "This report provides a comprehensive overview of all transactions within the selected period." +
                                  "\nThe effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments." +
                                  "\nThe report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 161;
            report.mName = "Total Revenue for a Selected Period - Alternate Display";
            report.mDescription = "This report provides a comprehensive overview of all transactions within the selected period." +
                                  "\nThe effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments." +
                                  "\nThe report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 272;
            report.mName = "Total Revenue for a Selected Period - Alternate Display 2";
            report.mDescription = "This report provides a comprehensive overview of all transactions within the selected period." +
                                  "\nThe effective date is used for all transactions, refunds, and expenses, while the bank date is applied for payments." +
                                  "\nThe report includes all Reservation-related transactions, Conference-related transactions, Point-of-Sale (POS) transactions, Casual Sales, and Company Sales.";
            report.mHeader = "Revenue";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Revenue Projections is a one-entry header. FilterOutReports compares headers by
            // exact string equality, and "Revenue Projections" does not equal "Revenue", so this
            // entry is dropped for POSAdmin.
            report.mReportID = 172;
            report.mName = "Income projections for provisional and confirmed bookings";
            report.mDescription = "This report displays revenue and occupancy details for provisional and confirmed bookings from the selected date, for the next 12 months and compares them against actuals for the previous year on a month by month basis." +
                                  "The report also compares the provisional and confirmed accommodation charges against budget (if captured) for the next 12 months. Rooms nights, Beds Nights and number of guests (Pax) are also displayed on the report.";
            report.mHeader = "Revenue Projections";
            report.mReportFlagType = new[] { flagType.Reservation };
            reports.Add(report);

            // Transactions group, running to 20. The header is kept for POSAdmin, but 18, 19, 21,
            // 129 and 131 are excluded, leaving 168, 3, 4, 228, 211, 266, 5, 6, 130, 103 and 20.
            report.mReportID = 18;
            report.mName = "Casual Sales";
            report.mDescription = "This report generates a list of all recorded Casual Sales (Cash Sales), that do not appear on a reservation or on any accounts. The effective date of the Casual Sale must fall between the user specified time period. Included are the dates of the sales, the product sold, the transaction description, amounts and the user.";
            report.mHeader = "Transactions";
            // Casual Sales carries Invoice under Transactions. It is also on the exclusion list,
            // so POSAdmin drops it.
            report.mReportFlagType = new[] { flagType.Invoice };
            reports.Add(report);

            report.mReportID = 168;
            report.mName = "Gratuities";
            report.mDescription = "This report generates either a list of all outstanding gratuities to be paid, or a list of gratuities that were paid between a user specified date, depending on the user's choice. The report lists the names of the staff members the gratuity is assigned to, the amounts, and a total amount for all gratuities between that period or outstanding. ";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 129 holds both Reservation and Transaction. It is excluded for POSAdmin by ID.
            report.mReportID = 129;
            report.mName = "Inhouse Reservations";
            report.mDescription = "This report generates a list of all transactions where the effective date of the transactions falls on or before the user specified date and the status of the reservation is in-house. Products, levies, payments and expenses are split into separate sections with totals under each section.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Reservation, flagType.Transaction };
            reports.Add(report);

            report.mReportID = 131;
            report.mName = "Monthly Analysis";
            report.mDescription = "This report gives an overview of total income & total sales for the month specified by the user and includes deposits applied, deposits received and deposits held c/f or b/f. Totals of all payment types, charges types and expenses types that were applied during that month reflect on this report." +
                                  "All charges reflect at the transactions effective date and all receipts reflect the transactions capture date. Total amounts received from just accommodation or just conferences can also be viewed on the report. User is given the option of which transactions to display on the report.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 3 and 4, like 5 and 6 below, pair a by-product and a by-category summary. All four
            // carry Transaction and survive the POSAdmin filter.
            report.mReportID = 3;
            report.mName = "Per Day by Product";
            report.mDescription = "Departmental values for Products (summarised daily by product), Payments, Expenses and Deposits Applied and Received.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 4;
            report.mName = "Per Day by Categories";
            report.mDescription = "Departmental values for Products (summarised daily by product type), Payments, Expenses and Deposits Applied and Received.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 228, 211 and 266 cover POS postings under Transactions. None is excluded, so all
            // three reach POSAdmin users.
            report.mReportID = 228;
            report.mName = "Posted to Accounts";
            report.mDescription = "This report shows all the transactions that were posted to Accounts from POS.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 211;
            report.mName = "Posted to Reservations";
            report.mDescription = "This report shows all the transactions that were posted to reservations from POS.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 266;
            report.mName = "POS Postings";
            report.mDescription = "This report displays all transactions posted to Reservations, Accounts and can include any Casual Sales (for an external system) for the user defined period. It can also be summarised by None, Product or Category.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 19 is on the exclusion list, so POSAdmin loses it despite the kept header.
            report.mReportID = 19;
            report.mName = "Reversed Transactions";
            report.mDescription = "This report generates a list of all reversed transactions, displayed with the user who was responsible for reversing the transaction, as well as the amount that was reversed and the reasons for reversing the transaction." +
                                  "Transactions are divided into the different categories: Products, Levies, Payments and Expenses for easier navigation.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 5;
            report.mName = "Summarised by Product";
            report.mDescription = "This report generates a list of all departmental income values for products between and including the user specified time period." +
                                  "The report is summarised by products and includes Levies, Payments, Expenses and Deposits Applied and Received.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 6;
            report.mName = "Summarised by Categories";
            report.mDescription = "This report generates a list of all departmental income values  for products between and including the user specified time period." +
                                  "The report is summarised by product types and includes Levies, Payments, Expenses and Deposits Applied and Received.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 21 carries both Reservation and Transaction and is excluded for POSAdmin by ID.
            report.mReportID = 21;
            report.mName = "Summarised by Reservation Date";
            report.mDescription = "This enables the establishment to view the turnover for all guests within the user defined period, either where the Arrival date or the departure date falls in between the user specified period. All other reservations and transactions will be ignored. ";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Reservation, flagType.Transaction };
            reports.Add(report);

            // 130, 103 and 20 close the Transactions group. All pass both POSAdmin checks.
            report.mReportID = 130;
            report.mName = "Transaction Log";
            report.mDescription = "This report generates a list of all the transactions that were created in the user specified time period. Each transaction is linked to which user/employee created the transaction."+
                                  "Cancelled or reversed transaction items are displayed in red on the report, all active transactions are displayed in black.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 103;
            report.mName = "Transactions by GL Codes";
            report.mDescription = "This report generates a list of all transactions grouped by their GL Code, where the effective date of the transaction falls on or between the user specified period.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);
            
            report.mReportID = 20;
            report.mName = "User Selected";
            report.mDescription = "Enables the user to define what transaction information he or she would like to view. Use the option buttons and dropdown box to make a selection.";
            report.mHeader = "Transactions";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Booking Status is added only for the seven venue IDs tested here or when
            // Methods.IsLordaliaDevelopmentPC() returns true; that method runs only after every ID
            // comparison fails. Its header forms a group of its own that POSAdmin does not keep.
            if (venConfig.VenueID == 6825 || venConfig.VenueID == 9045 || venConfig.VenueID == 7045 || venConfig.VenueID == 15547 || venConfig.VenueID == 15731 || venConfig.VenueID == 16072 || venConfig.VenueID == 16633 || Methods.IsLordaliaDevelopmentPC())
            {
                report.mReportID = 117;
                report.mName = "Booking Status";
                report.mDescription = "This report will display reservation details by departure date.";
                report.mHeader = "Booking Status";
                // An empty string array, not null, so iterating this entry's flags yields no items
                // where a null would throw. This is the only entry with no flags.
                report.mReportFlagType = new string[0];
                reports.Add(report);
            }

            // Employee Activity Log is the only entry under System. That header is kept for
            // POSAdmin and 163 is not excluded, so it survives.
            report.mReportID = 163;
            report.mName = "Employee Activity Log";
            report.mDescription = "Generates a log of all active employee(s) activities for user specified dates. Log is divided into the categories: Reservation, System, Transaction, Conference & Stock. ";
            report.mHeader = "System";
            report.mReportFlagType = new[] { flagType.General };
            reports.Add(report);

            // POS & Stock Control group, running to the end of the method. POSAdmin keeps the
            // whole header and excludes none of its IDs, so every entry here reaches that type,
            // including Product List when pInclude is true.
            report.mReportID = 182;
            report.mName = "Bottom Movers";
            report.mDescription = "This report displays a list of the least sold products within a specific period, ordered by the least sold products first. Products are displayed based on the created date of the charge. The number of products to show on the report can be chosen (e.g. bottom 3 products only). Included in the report are the product names, quantity sold as well as the total amount received for the products sold. Products where the quantity sold is 0 in the selected time period, will not be included in this report.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 216 is the only entry flagged POS.
            report.mReportID = 216;
            report.mName = "Covers";
            report.mDescription = "This report generates a list of all recorded covers of POS tables. The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, the product sold, the transaction description, amounts and the user.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.POS };
            reports.Add(report);

            report.mReportID = 189;
            report.mName = "Daily Prep Sheet";
            report.mDescription = "This report displays a list of all stock products sold either via the POS system or mini bar in each storage area to determine which products need to be replaced and where. Products that have reached their re-order levels will be indicated on the report. The following is displayed: Quantities sold and the remaining stock on hand in the specific storage area.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 186, 221, 217 and 215 cover goods received and returned. All carry the Stock flag.
            report.mReportID = 186;
            report.mName = "Goods Received";
            report.mDescription = "This report displays a list of all stock received within the user specified time period. Included in the report are the details of every goods received entry recorded on the system. The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods received entries logged for a certain user or for all users. ";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 221;
            report.mName = "Goods Received per Category";
            report.mDescription = "This report displays a list of all stock received per category within the user specified time period. Included in the report are the details of every goods received entry recorded on the system.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 217;
            report.mName = "Goods Received per Supplier";
            report.mDescription = "This report displays a list of all stock received per supplier within the user specified time period. Included in the report are the details of every goods received entry recorded on the system.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 215;
            report.mName = "Goods Returned";
            report.mDescription = "This report displays a list of all stock returned within the user specified time period. Included in the report are the details of every goods returned entry recorded on the system. The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods returned entries logged for a certain user or for all users. ";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            // 180 and 183 describe the same gross profit formula. Worked through: selling total
            // 100 with average cost 4 for 15 units gives 100 - 60 = 40.
            report.mReportID = 180;
            report.mName = "Gross Profit";
            report.mDescription = "This report calculates the gross profit of all stock items sold on and between the user specified time period. The gross profit amount is calculated as follows: (Total Selling Amount) - (Average Cost price per unit x Quantity sold).  Included in the report are the products sold, quantity of each product sold, average cost price per unit & the total selling amount. Please Note : This report is date and time dependent.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 183;
            report.mName = "Highest Profit Items";
            report.mDescription = "This report displays a list of the highest profit generating products within a user specified period; ordered by the products with the highest profit first.Included in the report are the product names, the quantity of each product sold and the gross profit per product sold. The gross profit is calculated as follows : (Total Selling Amount) - (Average Cost price per unit x Quantity sold).  User can specify the number of products to show on the report (e.g. top 3 products only).";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Shares the name Income Analysis with 135 under Month-end. The distinct ID and header
            // keep them apart, and POSAdmin shows both.
            report.mReportID = 187;
            report.mName = "Income Analysis";
            report.mDescription = "This report produces an analysis by product for a selected period. Income and expenses occurred for each product is analysed and displayed. The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent. ";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 219;
            report.mName = "Income Analysis By Category";
            report.mDescription = "This report produces an analysis by product, grouped by category for a selected period. Income and expenses occurred for each product is analysed and displayed. The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent. ";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Second entry with ID 160, a copy of the Revenue one apart from its header. In a
            // POSAdmin list it appears in both groups.
            report.mReportID = 160;
            report.mName = "Income by Revenue Centres";
            report.mDescription = "This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups. Included in the report are the product names, quantity sold, sales price, cost price and gross profit %.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 222;
            report.mName = "Income by Sales Type";
            report.mDescription = "This report displays a list of your POS income by Sales Type (Sit Downs, Take Outs or Cash Sales) which were created in between the user selected period. The report is ordered by date and then by table ID.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 246 and 222 split POS income by type and by sales type. Both carry Transaction and
            // both reach POSAdmin users.
            report.mReportID = 246;
            report.mName = "Income by Type";
            report.mDescription = "This report displays all tables by table type e.g Sit Down / Sale / Take Out / Delivery. It also displays the sales, expenses and payments on the tables by creation date of the transactions which should fall within the user selected period. This report excludes deleted tables.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // 185, 238, 239 and 220 list issued stock with different groupings. All carry the
            // Stock flag.
            report.mReportID = 185;
            report.mName = "Issued Stock";
            report.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to display stock issued only by a certain employee or all employees.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 238;
            report.mName = "Issued Stock by Reasons";
            report.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to select one or all reasons, grouped accordingly.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 239;
            report.mName = "Issued Stock by Storage Area";
            report.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to select one or all storage areas, grouped accordingly.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 220;
            report.mName = "Issued Stock Per User";
            report.mDescription = "This report displays a list of all stock issued per user within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            // Pricelist holds both General and Stock.
            report.mReportID = 237;
            report.mName = "Pricelist";
            report.mDescription = "This report produces a breakdown of the product's on the selected or all rates, cost price and selling price included.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.General, flagType.Stock };
            reports.Add(report);
      
            report.mReportID = 248;
            report.mName = "Promotional Loss";
            // Empty description, as for Cash Flow Forecast (229).
            report.mDescription = "";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 231;
            report.mName = "Recipe Products";
            report.mDescription = "This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 232;
            report.mName = "Stock Closed";
            report.mDescription = "This report produces an analysis of your stock on hand at the time the close was created";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            // 236 holds both Transaction and Stock.
            report.mReportID = 236;
            report.mName = "Sales & Stock Analysis - Unprocessed Sales";
            report.mDescription = "This report produces a breakdown of all product sales that were not stock controlled.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction, flagType.Stock };
            reports.Add(report);

            report.mReportID = 188;
            report.mName = "Stock Loss";
            report.mDescription = "This report displays a list of all stock loss entries that were recorded in the user selected time period. Stock losses occur where negative variances exist when stock takes are completed or when charges are reversed in your POS and not returned into stock. Included in the report are the products, the quantity that was lost, the value of the loss as well as the reason given.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            // 206, 205 and 218 report stock margins and stock on hand. Each carries Stock and none
            // is excluded for POSAdmin.
            report.mReportID = 206;
            report.mName = "Stock Margins";
            report.mDescription = "This report displays a list of all the stock products. Included in the report are the product names, product descriptions, categories, sub-categories, stock on hand, storage areas, cost prices (last purchase price), selling prices (default rate), profit margin % and profit amounts.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 205;
            report.mName = "Stock On Hand";
            report.mDescription = "This report lists all products where there is stock on hand available for the product. Included in the report are the products ordered by category, the storage areas, units available, portions available (smaller unit products),  measurements, total cost value of the available stock, average cost price of the available stock, lastest cost price (taken from the latest goods received entry), total selling value and the selling price ( from the default rate).";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 218;
            report.mName = "Stock On Hand Per Product";
            report.mDescription = "This report lists all products where there is stock on hand available in any storage area for the product. Included in the report are the products ordered by category, units available, portions available (smaller unit products),  measurements, total cost value of the available stock, average cost price of the available stock, lastest cost price (taken from the latest goods received entry), total selling value and the selling price ( from the default rate).";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 203;
            report.mName = "Stock Transfer";
            report.mDescription = "This report generates a list of all stock that was transferred from one storage area to another, using the Transfer Stock function in RES. Products included in this report are those, where the transfer date of the product falls between the user specified period.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 204;
            report.mName = "Stock Variances";
            report.mDescription = "This report lists all stock variances from the selected stock take date for each product. Included in the report are the balances before the stock take, the units recorded, the variances for each product included in the stock take as well as the variance reasons.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            // 179 closes the storage and stock-take entries before the selling and voided product
            // entries.
            report.mReportID = 179;
            report.mName = "Storage Area Variance";
            report.mDescription = "The objective of this report is to establish if stock is available in each storage area to enable sales to take place. E.g. if a terminal is enabled to sell products from a specific storage area then the system will check if stock has been transferred to that storage area. The stock levels in each area is reported on as well as, the price set, the latest cost price recorded, the profit margin, the reorder level and a flag if additional products need to be transferred to the storage area.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 181;
            report.mName = "Top 20 Selling Products";
            report.mDescription = "This report generates a list containing the top 20 most sold products within the user specified time period; ordered by the most sold product first.Products are displayed on the report either by effective or created date.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            report.mReportID = 191;
            report.mName = "Voided/Changed POS Transactions";
            report.mDescription = "This report generates a list of stock transactions that were voided from the POS. Included in the report are the products, the dates the transactions were voided on, the amount, the users who voided the transactions & the reasons for voiding them.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // Product List is added only when the caller passes true. With false the list simply
            // has no ID 260, and the entries before and after keep their relative order.
            if (pInclude)
            {
                report.mReportID = 260;
                report.mName = "Product List";
                report.mDescription = "This report generates a list of all products on the system.";
                report.mHeader = "POS & Stock Control";
                report.mReportFlagType = new[] { flagType.Stock };
                reports.Add(report);
            }

            // 264 and 267 are added whatever pInclude is, so they always follow the POS entries
            // above, with or without Product List before them.
            report.mReportID = 264;
            report.mName = "Product Movement Analysis";
            report.mDescription = "This report displays the stock movement from the selected stock close or stock take date to the current date.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Stock };
            reports.Add(report);

            report.mReportID = 267;
            report.mName = "POS Returns";
            report.mDescription = "This report displays the returns from the date range selected.";
            report.mHeader = "POS & Stock Control";
            report.mReportFlagType = new[] { flagType.Transaction };
            reports.Add(report);

            // The caller receives every entry appended above, in block order, with no
            // deduplication of IDs or names.
            return reports;
        }

        /// <summary>
        /// For ShAppTypes.POSAdmin, returns a new list of the entries whose mHeader is one of seven
        /// headers and whose mReportID is not on the exclusion list. For any other type, returns
        /// the list object it was given, unfiltered. The passed list is never modified, because the
        /// POSAdmin branch only reassigns the parameter. A null pReports throws in the POSAdmin
        /// branch and comes back as null otherwise.
        /// </summary>
        public static List<ReportInfo> FilterOutReports(ShAppTypes pAppType, List<ReportInfo> pReports)
        {
            if (pAppType == ShAppTypes.POSAdmin)
            {
                // IDs removed even when their header passes. Only Contains is used, so the order
                // of these numbers has no effect. Trace: 78 has header Debtors, which passes, but
                // the list contains 78, so the entry is removed.
                List<int> ignoreReports = new List<int>() { 14, 57, 67, 68, 69, 70, 78, 81, 118, 119, 52, 202, 141, 40, 41, 164, 18, 19, 21, 129, 131, 115, 83, 144, 148 };
                // Header matching is exact, case-sensitive string equality, so renaming a header
                // in GetReportsList, even by case or spacing, changes what POSAdmin sees. Both
                // filters keep input order and duplicates. Trace: 160 under Revenue passes and is
                // not excluded, so it stays; 164 under Revenue passes the header test but is
                // excluded, so it goes.
                pReports = (from R in pReports where (R.mHeader == "Debtors" || R.mHeader == "Invoices" || R.mHeader == "Revenue" || R.mHeader == "POS & Stock Control" || R.mHeader == "System" || R.mHeader == "Transactions" || R.mHeader == "Month-end") select R).Where(rs => !ignoreReports.Contains(rs.mReportID)).ToList();
                return pReports;
            }
            else
            {
                // Other application types get the caller's own list object back, not a copy, so a
                // later change to the returned list also changes the list that was passed in.
                return pReports;
            }
        }
    }
}
