/*
 * Builds an aged-debtors spreadsheet that lists each debtor's outstanding invoices in ageing
 * buckets, then converts it into a ReportModel. AgedAnalysisInvoicesReport resets the sheet and
 * cursor. AgedAnalInvoices then loads and filters debtors, fetches all their outstanding invoices
 * in one call, and writes a block per debtor: a name block, a column header row, one row per
 * invoice, a totals row and a key-only row. Every written row also gets a sort key in a spare
 * column (18, or 22 with contact details). printGrandAgedInvoiceTotals sorts on that key into
 * debtor-name order, deletes the column and only then appends the grand totals. The row/column
 * cursor and running grand totals are shared instance state, so the helpers must run in the order
 * AgedAnalInvoices calls them.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    /// <summary>
    /// Keeps the sheet, a write cursor and running grand totals as instance state, so one instance
    /// builds one report per call to AgedAnalysisInvoicesReport.
    /// </summary>
    public class AgedAnalysisInvoices
    {
        /// <summary>
        /// Sheet being built; replaced at the start of each report run and handed to
        /// Converter.ConvertFromExcel at the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Column cursor: helpers set it back to 1 at the start of each row and post-increment it
        /// per cell, so skipping a value still needs an mCol++ to keep later columns aligned.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Next row to write; each helper advances it past the rows it fills, so a helper called
        /// out of order would overwrite or leave gaps.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Grand totals across all printed debtors; zeroed in AgedAnalInvoices, added to only by
        /// printAgedInvoicesTotals and written by printGrandAgedInvoiceTotals.
        /// </summary>
        private decimal mTotal;
        private decimal mAllocated;
        private decimal mBalance;
        private decimal mCurrentTotal;
        private decimal mDays30Total;
        private decimal mDays60Total;
        private decimal mDays90Total;
        private decimal mDays120Total;

        /// <summary>
        /// Contact details keyed by AccountID; loaded only when contacts are requested and read
        /// only for account debtors in the name block.
        /// </summary>
        private Dictionary<int, SdlAccountModel> mAccountDetails = new Dictionary<int, SdlAccountModel>();

        /// <summary>
        /// pBookedBy &gt; 0 restricts the report to that one account, pGuest and pCompany narrow
        /// the debtor list, and pInclContact adds contact rows and columns; the current date is
        /// passed as both report dates.
        /// </summary>
        public async Task<ReportModel> AgedAnalysisInvoicesReport(int pBookedBy, bool pAll, bool pGuest, bool pCompany, bool pInclContact)
        {
            List<String> description = new List<String>();
            String header = "Aged Analysis with Invoices";
            description.Add("The age analysis report consists of all invoices where an outstanding balance exist after allocation of any payment and/or expense has been processed.");
            description.Add("It also reports on any payments and expenses that have been recorded and not allocated.");
            description.Add("The ageing is done using the invoice creation date as the measure of how old the debt is and includes ageing for current, 30 Days, 60 Days, 90 Days and 120+ Days.");
            description.Add(" Items are sorted in alphabetical order of the entity name. User is given the option to display all entities, guests only or a specific company's outstanding balances on the report.");

            // A fresh sheet and a cursor at row 1, column 1 are needed before AgedAnalInvoices
            // runs, because every helper writes at the cursor.
            mExcelView = new ClosedXML("Aged Analysis with Invoices");
            mCol = 1;
            mRow = 1;

            await AgedAnalInvoices(pBookedBy, pAll, pGuest, pCompany, pInclContact);
            return Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Writes the whole body: load debtors, filter them, fetch invoices in bulk, write each
        /// debtor's block, then sort and add the grand totals.
        /// </summary>
        private async Task AgedAnalInvoices(int pBookedBy, bool pAll, bool pGuest, bool pCompany, bool pInclContact)
        {
            // Grand totals restart at zero so a second run on the same instance does not carry
            // over the previous run's sums.
            mTotal = mAllocated = mBalance = mCurrentTotal = mDays30Total = mDays60Total = mDays90Total = mDays120Total = 0.00M;

            List<DebtorAgeing> debtors = new List<DebtorAgeing>();
            if (pBookedBy > 0)
            {
                //Load a single debtor
                DebtorAgeing debAging = new DebtorAgeing();
                // The single debtor is not taken from the ageing analysis, but it still goes
                // through the guest/company filter below, so with pGuest set it is dropped because
                // its AccountID is positive.
                debAging.AccountID = pBookedBy;
                debAging.Balance = 1; //The balance as per load balances is irrelevant, this is used to bypass the below checks on balances of 0.00
                debtors.Add(debAging);
            }
            else
            {
                //Load all outstanding debtors
                debtors = await SdhDebtor.GetDebtorAgeingAnalysis(pIncludeGuests: !pCompany, pDate: Methods.GetCurrentDate(), pIncludeUnallocatedExpenses: false, pExcludeDeposits: false, pIncludeRetainCredit: false);
            }

            //Faster to grab all debtors upfront then to individually fetch each debtors invoices.
            bool show;
            // Debtors that pass the filter; their IDs drive the bulk invoice load, and their order
            // is the order blocks are written before sorting.
            List<DebtorAgeing> shownDebtors = new List<DebtorAgeing>();
            foreach (DebtorAgeing debtor in debtors)
            {
                show = true;

                // Guests are debtors with AccountID <= 0 and companies those with AccountID > 0;
                // pGuest wins when both flags are set, and with neither set every debtor passes
                // this step.
                if (pGuest)
                    show = (debtor.AccountID <= 0);
                else if (pCompany)
                    show = (debtor.AccountID > 0);

                // A zero balance hides the debtor whatever the type filter decided.
                if (debtor.Balance.IsZero())
                    show = false;

                if (show == true)
                    shownDebtors.Add(debtor);
            }
            // Account debtors are fetched by AccountID and guests by ReservationID; a debtor with
            // both IDs positive appears in both lists.
            List<int> accountIDs = shownDebtors.Where(D => (D.AccountID > 0)).Select(D => D.AccountID).ToList(); // get the list of accounts
            List<int> reservationIDs = shownDebtors.Where(D => (D.ReservationID > 0)).Select(D => D.ReservationID).ToList(); //get the list of guests
            //Grab all invoices for all outstanding debtors upfront
            List<DebtorOutstandingInvoice> allInvoices = await SdhDebtor.LoadOutstandingInvoices(accountIDs, reservationIDs, Methods.GetCurrentDate());
            // Invoices are split by owner: account invoices keyed by AccountID, guest invoices
            // (AccountID <= 0) keyed by their reservation. An ILookup returns an empty sequence
            // for a missing key, so getDebtorInvoices needs no existence checks.
            ILookup<int, DebtorOutstandingInvoice> invoicesByAccount = allInvoices.Where(I => I.AccountID > 0).ToLookup(I => I.AccountID);
            ILookup<int, DebtorOutstandingInvoice> guestInvoicesByReservation = allInvoices.Where(I => I.AccountID <= 0).ToLookup(I => I.Invoice.mReservationID);
            // Contact details for all account debtors are fetched in one call, before any name
            // block needs them.
            if (pInclContact)
                mAccountDetails = await GarletorAccount.LoadContactDetails(accountIDs);

            List<DebtorOutstandingInvoice> invoices = null;
            // isFirstInvoice makes the name block and column header print once, just before the
            // debtor's first invoice row; invoicesExists gates the totals row.
            bool isFirstInvoice = true;
            bool invoicesExists = false;

            foreach (DebtorAgeing debtor in shownDebtors)
            {
                invoices = getDebtorInvoices(debtor, invoicesByAccount, guestInvoicesByReservation);

                // A debtor with no outstanding invoices writes no rows and adds nothing to the
                // grand totals.
                if (invoices.Count > 0)
                {
                    invoicesExists = false;
                    isFirstInvoice = true;
                    // Per-debtor subtotals, reset for each debtor and passed to
                    // printAgedInvoicesTotals after its last invoice row.
                    decimal invTotal = 0.00M;
                    decimal allTotal = 0.00M;
                    decimal balTotal = 0.00M;
                    decimal currTotal = 0.00M;
                    decimal day30Total = 0.00M;
                    decimal day60Total = 0.00M;
                    decimal day90Total = 0.00M;
                    decimal day120Total = 0.00M;

                    //Print all Invoices for this debtor
                    DebtorInvoice inv;
                    for (int i = 0; i < invoices.Count; i++)
                    {
                        inv = invoices[i].Invoice;

                        if (isFirstInvoice)
                        {
                            invoicesExists = true;
                            isFirstInvoice = false;
                            printAgedInvoicesHeader(debtor, pInclContact);
                        }

                        /*
                        Col   Item
                        1       Issued Date
                        2       Folio No.
                        3       Invoice No.
                        4       Voucher No.
                        5       Description
                        6       Total
                        7       Allocated
                        8       Balance
                        9       Current
                        10      30 Days
                        11      60 Days
                        12      90 Days
                        13      120 Days
                        14      Arrival
                        15      Departure
                        16      Pay Resp
                        17      Guest
                        18      Sorting Col
                        */
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, inv.mDate.ToString());                //Issued
                        // With no reservation the Folio column is skipped rather than written, so
                        // later values stay under their headings.
                        if (inv.mReservationID > 0)
                            mExcelView.setCellValue(mRow, mCol++, inv.mReservationID.ToString());   //Folio No
                        else
                            mCol++;
                        mExcelView.setCellValue(mRow, mCol++, inv.mInvoiceID.ToString());           //Invoice No
                        mExcelView.setCellValue(mRow, mCol++, inv.mVoucher);                        //Voucher No
                        mExcelView.setCellValue(mRow, mCol++, inv.mDescription);                    //Invoice Description
                        invTotal += inv.mCharges;
                        // Allocated is payments plus expenses against the invoice; the balance is
                        // taken from the invoice as loaded, not recomputed from these.
                        allTotal += inv.mPayments + inv.mExpenses;
                        balTotal += inv.mBalance;
                        mExcelView.setCellValue(mRow, mCol++, inv.mCharges);                        //Invoice total
                        mExcelView.setCellValue(mRow, mCol++, inv.mPayments + inv.mExpenses);       //Allocated
                        mExcelView.setCellValue(mRow, mCol++, inv.mBalance);                        //Balance
                        // Ageing steps back whole months from today. An invoice dated on or after
                        // one month ago is Current, then come 30, 60 and 90 Days, and anything
                        // older than four months is 120+. For example, run on 15 May, an invoice
                        // dated 10 April is before 15 April but on or after 15 March, so its
                        // balance lands in 30 Days.
                        if (inv.mDate >= Methods.GetCurrentDate().AddMonths(-1))
                        {
                            //Current
                            currTotal += inv.mBalance;
                            mExcelView.setCellValue(mRow, mCol++, inv.mBalance);
                            // Buckets that do not apply get the text "0.00", while the matching
                            // bucket gets the decimal balance, and only that bucket's subtotal
                            // grows.
                            mExcelView.setCellValue(mRow, mCol++, "0.00");   //30 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");   //60 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");   //90 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");   //120+ Days
                        }
                        else if (inv.mDate >= Methods.GetCurrentDate().AddMonths(-2))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //Current
                            mExcelView.setCellValue(mRow, mCol++, inv.mBalance);        //30 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //60 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //90 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //120+ Days
                            day30Total += inv.mBalance;
                        }
                        else if (inv.mDate >= Methods.GetCurrentDate().AddMonths(-3))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //Current
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //30 Days
                            mExcelView.setCellValue(mRow, mCol++, inv.mBalance);        //60 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //90 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //120+ Days
                            day60Total += inv.mBalance;
                        }
                        else if (inv.mDate >= Methods.GetCurrentDate().AddMonths(-4))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //Current
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //30 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //60 Days
                            mExcelView.setCellValue(mRow, mCol++, inv.mBalance);        //90 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //120+ Days
                            day90Total += inv.mBalance;
                        }
                        else if (inv.mDate < Methods.GetCurrentDate().AddMonths(-4))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //Current
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //30 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //60 Days
                            mExcelView.setCellValue(mRow, mCol++, "0.00");              //90 Days
                            mExcelView.setCellValue(mRow, mCol++, inv.mBalance);        //120+ Days
                            day120Total += inv.mBalance;
                        }

                        // Arrival, departure, pay-responsible party and guest apply only to
                        // reservation invoices; otherwise four columns are skipped so the contact
                        // columns still begin at column 18.
                        if (inv.mReservationID > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol++, inv.mArrivalDate.ToString());     //Arrival
                            mExcelView.setCellValue(mRow, mCol++, inv.mDateDeparture.ToString());   //Departure
                            mExcelView.setCellValue(mRow, mCol++, (inv.mPayResp == "" ? "<Guest>" : inv.mPayResp));   //Pay Resp
                            mExcelView.setCellValue(mRow, mCol++, inv.mGuestName);                  //Guest
                        }
                        else
                        {
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;
                        }

                        // Contact columns 18 to 21 are filled only for reservation invoices;
                        // without a booked-by contact a single message goes in column 18.
                        if (pInclContact && inv.mReservationID > 0)
                        {
                            //Print Contact Details
                            if (invoices[i].BookedByContactID > 0)
                            {
                                mExcelView.setCellValue(mRow, mCol++, invoices[i].BookedByName);
                                mExcelView.setCellValue(mRow, mCol++, invoices[i].BookedByTelNumberWork);
                                mExcelView.setCellValue(mRow, mCol++, invoices[i].BookedByFaxNumberWork);
                                mExcelView.setCellValue(mRow, mCol++, invoices[i].BookedByEmailAddress);
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, mCol++, "No contact selected!");
                            }
                        }

                        // Order 3 marks invoice rows so they sort after the debtor's name block
                        // (1) and column header (2).
                        addAgedAnalInvoicesSortCol(debtor, 3, pInclContact);
                        mRow++;
                    }

                    if (invoicesExists)
                    {
                        // Prints this debtor's subtotals and also adds them to the grand totals.
                        printAgedInvoicesTotals(invTotal, allTotal, balTotal, currTotal, day30Total, day60Total, day90Total, day120Total);
                        // Order 4 tags the totals row; order 5 tags a row holding only the key,
                        // which becomes the empty gap before the next debtor once sorted.
                        addAgedAnalInvoicesSortCol(debtor, 4, pInclContact);
                        mRow++;
                        addAgedAnalInvoicesSortCol(debtor, 5, pInclContact);
                        mRow++;
                    }
                }
            }

            // Sorting happens inside this call before the grand totals row is written, so that row
            // stays last.
            printGrandAgedInvoiceTotals(pInclContact);
        }

        /// <summary>
        /// Writes the debtor name row, optional Tel/Fax/Email rows for account debtors, and the
        /// column header row, each tagged with a sort key so they stay above this debtor's invoice
        /// rows after sorting.
        /// </summary>
        private void printAgedInvoicesHeader(DebtorAgeing pDebtor, bool pInclContact)
        {
            //Debtor Name
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
            // Guest debtors show their reservation ID in brackets, the same form used in their
            // sort key; the post-increment moves the cursor to the next row after writing.
            mExcelView.setCellValue(mRow++, mCol, (pDebtor.AccountID <= 0 ? pDebtor.DebtorName + " (" + pDebtor.ReservationID + ")" : pDebtor.DebtorName));

            if (pInclContact && pDebtor.AccountID > 0)
            {
                SdlAccountModel account;
                // An account missing from the loaded details falls back to an empty model, so the
                // label rows are still written.
                if (!mAccountDetails.TryGetValue(pDebtor.AccountID, out account))
                    account = new SdlAccountModel();

                addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                mExcelView.setCellValue(mRow, mCol++, "Tel No. : ");
                // mCol++ then mCol-- puts the label in column 1 and the value in column 2, leaving
                // the cursor back at column 1 for the next row.
                mExcelView.setCellValue(mRow++, mCol--, account.TelNo);
                addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                mExcelView.setCellValue(mRow, mCol++, "Fax No. : ");
                mExcelView.setCellValue(mRow++, mCol--, account.FaxNo);
                addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                mExcelView.setCellValue(mRow, mCol++, "Email : ");
                mExcelView.setCellValue(mRow++, mCol--, account.EmailAddress);
            }



            // Column header row: the date, alignment, currency and width settings apply to whole
            // columns, so each debtor's header reapplies the same settings.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowHeight(mRow, 23);

            //Issue
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Issued");

            //Folio No
            mExcelView.setCellValue(mRow, mCol++, "Folio No.");
            //Invoice No
            mExcelView.setCellValue(mRow, mCol++, "Invoice No.");
            //Voucher No
            mExcelView.setCellValue(mRow, mCol++, "Voucher No.");
            //Invoice Description
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Description");

            //Total
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Total");
            //Allocated
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Payments Allocated");
            //Balance
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Balance");
            //Current
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Current");
            //30 Days
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "30 Days");
            //60 Days
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "60 Days");
            //90 Days
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "90 Days");
            //120+ Days
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "120+ Days");

            //Arrival
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            //Departure
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            //Pay Resp
            mExcelView.setCellValue(mRow, mCol++, "Pay Resp.");
            //Guest
            mExcelView.setCellValue(mRow, mCol++, "Client");

            // Four extra headings for contact columns 18 to 21, which is why the sort key moves to
            // column 22 when contacts are included.
            if (pInclContact)
            {
                //Contact Name
                mExcelView.setCellValue(mRow, mCol++, "Contact Person");
                //Tel No
                mExcelView.setCellValue(mRow, mCol++, "Work Tel No.");
                //Fax No
                mExcelView.setCellValue(mRow, mCol++, "Work Fax No.");
                //Email
                mExcelView.setCellValue(mRow, mCol++, "Email");
            }

            // Order 2 keeps this header row below the name block and above the invoice rows.
            addAgedAnalInvoicesSortCol(pDebtor, 2, pInclContact);
            mRow++;
        }

        /// <summary>
        /// Collects a debtor's invoices from both lookups: account invoices by AccountID, plus
        /// reservation invoices when the debtor has a ReservationID. A guest's AccountID finds
        /// nothing in the account lookup, whose keys are all positive. Results are ordered oldest
        /// first, with invoice ID breaking ties on the same date.
        /// </summary>
        private List<DebtorOutstandingInvoice> getDebtorInvoices(DebtorAgeing pDebtor, ILookup<int, DebtorOutstandingInvoice> pInvoicesByAccount, ILookup<int, DebtorOutstandingInvoice> pGuestInvoicesByReservation)
        {
            IEnumerable<DebtorOutstandingInvoice> invoices = pInvoicesByAccount[pDebtor.AccountID];
            if (pDebtor.ReservationID > 0)
                invoices = invoices.Concat(pGuestInvoicesByReservation[pDebtor.ReservationID]);
            return invoices.OrderBy(I => I.Invoice.mDate).ThenBy(I => I.Invoice.mInvoiceID).ToList();
        }

        /// <summary>
        /// Writes the key in the last column: the name, a dot and the order, e.g. "Alpha.3", or for
        /// guests the name with reservation and order, e.g. "Beta (42.3)". Sorting on it groups
        /// each debtor's rows together and, within one debtor, arranges them by order 1 to 5.
        /// </summary>
        private void addAgedAnalInvoicesSortCol(DebtorAgeing pDebtor, int pOrder, bool pInclContact)
        {
            // the below 'cell value' exist to be added exclusicely for the sake of the 'sort' function used to print the header, and to add blank rows between each debtor account.
            mExcelView.setCellValue(mRow, pInclContact ? 22 : 18, (pDebtor.AccountID > 0 ? pDebtor.DebtorName + "." + pOrder : pDebtor.DebtorName + " (" + pDebtor.ReservationID + "." + pOrder + ")"));
        }

        /// <summary>
        /// Writes "Totals" right-aligned in column 5 with the sums in columns 6 to 13 under their
        /// headings, then adds the same sums to the grand totals.
        /// </summary>
        private void printAgedInvoicesTotals(decimal pTotal, decimal pAllocated, decimal pBalance, decimal pCurrentTotal, decimal pDays30Total, decimal pDays60Total, decimal pDays90Total, decimal pDays120Total)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");

            mExcelView.setCellValue(mRow, mCol++, pTotal);
            mExcelView.setCellValue(mRow, mCol++, pAllocated);
            mExcelView.setCellValue(mRow, mCol++, pBalance);
            mExcelView.setCellValue(mRow, mCol++, pCurrentTotal);
            mExcelView.setCellValue(mRow, mCol++, pDays30Total);
            mExcelView.setCellValue(mRow, mCol++, pDays60Total);
            mExcelView.setCellValue(mRow, mCol++, pDays90Total);
            mExcelView.setCellValue(mRow, mCol++, pDays120Total);

            mTotal += pTotal;
            mAllocated += pAllocated;
            mBalance += pBalance;
            mCurrentTotal += pCurrentTotal;
            mDays30Total += pDays30Total;
            mDays60Total += pDays60Total;
            mDays90Total += pDays90Total;
            mDays120Total += pDays120Total;
        }

        /// <summary>
        /// Sorts the body first, then writes the grand totals row in columns 5 to 13 with black
        /// borders on the amount cells; since it is written after the sort, the sort cannot move
        /// it.
        /// </summary>
        private void printGrandAgedInvoiceTotals(bool pInclContact)
        {
            sortAgedAnalInvoices(pInclContact);

            // mRow is already the first free row after the last debtor's key-only row, so this
            // increment leaves that row empty and puts the grand totals below it.
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Grand Totals");
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mTotal);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mAllocated);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mBalance);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mCurrentTotal);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mDays30Total);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mDays60Total);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mDays90Total);
            mExcelView.setCellBorders(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setCellValue(mRow, mCol++, mDays120Total);
        }

        /// <summary>
        /// Sorts the rows written so far on the key column (22 with contacts, 18 without), then
        /// deletes that column so the key never appears in the finished report.
        /// </summary>
        private void sortAgedAnalInvoices(bool pInclContact)
        {
            if (pInclContact)
            {
                mExcelView.Sort(1, 1, mRow, 22, 22, true);
                mExcelView.DeleteCol(22);   //Remove the sorting col that was added
            }
            else
            {
                mExcelView.Sort(1, 1, mRow, 18, 18, true);
                mExcelView.DeleteCol(18);   //Remove the sorting col that was added
            }
        }
    }
}
