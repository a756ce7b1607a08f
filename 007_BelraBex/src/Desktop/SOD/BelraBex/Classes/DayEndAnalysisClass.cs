/*
 * Helpers for the day-end accounting summary: they merge ledger amounts into export detail rows,
 * detect unset dates and build report sub-items for a reconciliation. The close-and-post path
 * wraps the given balances, loads the export data for the reconciliation, then passes it to the
 * sub-item builder as an exported accounting export.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        private static void addDetails(ref AccountingExportStruct pData, string pGLCode, decimal balance, double pTaxPerc)
        {

            // Amounts with the same GL code and tax percentage are summed into one row, and a new
            // pair adds a row. Tax percentages must match exactly as doubles, so 15.0 and
            // 15.000001 give separate rows.
            int ix = pData.Details.FindIndex((AccountingExportDetailsStruct P) => { return P.GLCode == pGLCode && P.TaxPerc == pTaxPerc; });
            var d = new AccountingExportDetailsStruct();
            if (ix >= 0)
            {
                // The row is read, changed and stored back at the same index, so the list holds
                // the new total.
                d = pData.Details[ix];
                d.Amount += balance;
                pData.Details[ix] = d;
            }
            else
            {
                d.GLCode = pGLCode;
                d.Amount = balance;
                d.TaxPerc = pTaxPerc;
                pData.Details.Add(d);
            }

        }

        private static bool isDateMinValue(DateTime pDate)
        {
            // Either SQL Server's smallest datetime or DateTime.MinValue counts as an unset date.
            return (pDate == SqlDateTime.MinValue.Value || pDate == DateTime.MinValue);
        }


        public static async Task<List<AccountingSummaryExportRow>> GetCloseAndPostAccountingSummarySubItems(
AccountingSummaryExportRow pItem,
int pReconID,
DateTime pCloseDate,
decimal pClosingBalance,
        string pDebtor,
        decimal pOpeningBalance,
        DateTime pPrevCloseDate,
        DateTime pDateExported,
bool pDisplayRevCentres)
        {
            var pBal = new AccountingExportBalances();
            pBal.CloseDate = pCloseDate;
            pBal.ClosingBalance = pClosingBalance;
            pBal.Debtor = pDebtor;
            pBal.OpeningBalance = pOpeningBalance;
            pBal.PrevCloseDate = pPrevCloseDate;

            AccountingExportStruct pData = await SdlAccountingExports.GetAccountingExportData(pReconID, pBal, pDateExported);

            var pAct = ReportAccountingType.EXPORTED_ACCOUNTING_EXPORT;
            return await AccountingSummaryExportPrintReportSubItems(pItem, pReconID, pAct, pDisplayRevCentres, pData);
        }


        public static async Task<List<AccountingSummaryExportRow>> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pReconID,
    ReportAccountingType AccountingType, bool pDisplayRevCentres, AccountingExportStruct pReportData = new AccountingExportStruct())
        {

            // pReconID fills both ID arguments of the wider overload. An omitted pReportData
            // arrives as a default-valued struct.
            return await AccountingSummaryExportPrintReportSubItems(pItem, pReconID, pReconID, AccountingType, pDisplayRevCentres, pReportData);

        }


    }

}
