/*
 * Saves a venue's full configuration, held in an SdlVenueInfoModel, back to the SdVenues row
 * identified by its VenueID. SaveOnline first adjusts the gratuity flags, then builds one long
 * UPDATE statement. Most values are spliced into it as text by the DatabaseHandler, DBUtils and
 * Tables helpers, and a subset is bound as named parameters. That statement, the invoice setup
 * save, an optional purge of product mappings, an optional copy of contact labels to a shared
 * venue table and the account name update all run on one database handler and one transaction, so
 * they commit or roll back together. After the commit the cached active venue is reloaded and the
 * same model instance is returned with its Saved flag set.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex {
    public partial class SdlVenueInfo    {
              
     

        /// <summary>
        /// Returns the instance it was given, not a copy, so the caller also sees the changes made
        /// here to Saved and possibly ManageRESGratuities. A failure inside the try block is
        /// logged, rolled back and rethrown as a new Exception whose InnerException is the
        /// original, so a failed save never returns normally. Failures while the statement text is
        /// still being built, including those from the awaited Tables.SQLString calls or from a
        /// null list, happen before the try block and propagate unwrapped and unlogged.
        /// </summary>
        public static async Task<SdlVenueInfoModel> SaveOnline(SdlVenueInfoModel pVenueInfoModel)
        {
            // Cleared first so that a model reused from an earlier save cannot carry over a true
            // value; it is set again only from the row count of the main UPDATE.
            pVenueInfoModel.Saved = false;

            // The two gratuity flags may not both be off. When the caller clears both,
            // ManageRESGratuities is forced back on before the statement is built, so the row gets
            // RES on and POS off, and the returned model shows the change. If either flag is
            // already on, nothing changes here.
            if (!pVenueInfoModel.ManageRESGratuities && !pVenueInfoModel.ManagePOSGratuities)
            {
                //Cannot have both oaf False
                pVenueInfoModel.ManageRESGratuities = true;
            }

            // Builds the UPDATE for SdVenues as one string, with a handful of patterns. Flags go
            // through DatabaseHandler.SQLBoolean and id-like integers through DBUtils.SQLSetIdStr.
            // Text goes through DBUtils.SQLString or the awaited Tables.SQLString, which also
            // receives the table and column name. Plain numbers go through ToString, and some
            // columns use an @ placeholder instead. Every @ placeholder written into this string
            // must be matched by an AddParameter call of the same name after CreateCommand further
            // down.
            string SQLstr = "UPDATE SdVenues SET AccountID=" +

                            DBUtils.SQLSetIdStr(pVenueInfoModel.AccountID) + ",TimeArrive=@TimeArrive" +
                            ",TimeDepart=@TimeDepart" +
                            ",DepositPercentage=" +
                            pVenueInfoModel.DepositPercentage.ToString(CultureInfo.CurrentCulture) +
                            ",DepositDays=" + pVenueInfoModel.DepositDue.ToString(CultureInfo.CurrentCulture) +
                            ",RoundAccAmnts=" +
                            DatabaseHandler.SQLBoolean(pVenueInfoModel.RoundAccAmnts) +
                            ",CurrencySymbol=@CurrencySymbol,NumberOfRooms = " +
                            pVenueInfoModel.NumberOfRooms.ToString(CultureInfo.CurrentCulture) +
                            ",NumberOfSites = " +
                            pVenueInfoModel.NumberOfSites.ToString(CultureInfo.CurrentCulture) +
                            ",NumberOfWorkstations=" + (pVenueInfoModel.NumberOfWorkstations.ToString()) +
                            ",SupportType = @SupportType" +
                            ",Version = @Version,IsRental = " + DatabaseHandler.SQLBoolean(pVenueInfoModel.IsRental) +
                            ",AmountAcquired = " + pVenueInfoModel.AmountAcquired +
                            ",SupportRemarks = @SupportRemarks" +
                            ",AllocationDays = " + pVenueInfoModel.AllocationDays.ToString(CultureInfo.CurrentCulture) +
                            ",ForceDeposit = " +
                            DatabaseHandler.SQLBoolean(pVenueInfoModel.ForceDeposit) +
                            ",ForceDepositPayment=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ForceDepositPayment) +  
                            ",CommAutomate=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CommAutomate) +
                            ",CommOnInvoice=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CommOnInvoice) +
                            ",CommOnAccomOnly=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CommOnAccomOnly) +
                            ",TomsaPercentage = " + pVenueInfoModel.TomsaPercentage.ToString(CultureInfo.CurrentCulture) +
                            ",TomsaDisplay = " + DatabaseHandler.SQLBoolean(pVenueInfoModel.TomsaDisplay) +
                            ",YearEnd = " + pVenueInfoModel.YearEnd.ToString(CultureInfo.CurrentCulture) +
                            ",PastelCatagory = " + pVenueInfoModel.PastelCategory.ToString();

            // ReserSkin is included only for the HOTELLIER skin. For any other skin the column is
            // left out of the statement, so the value the row already holds stays as it is rather
            // than being reset.
            if (pVenueInfoModel.SkinType == SkinTypes.HOTELLIER)
                SQLstr += ",ReserSkin = " + 1.ToString();

            // Second segment of the SET list, appended to the first. Several columns here, such as
            // WebCGUIDno and WebVGUIDno, wrap a Guid's ToString in single quotes written directly
            // into the text instead of using a helper. The second argument passed to
            // DBUtils.SQLString and Tables.SQLString differs from column to column. When adding a
            // column, copy the argument from a neighbour of the same kind only after checking what
            // it controls.
            SQLstr = SQLstr + ",ExportPath = @ExportPath" +
            ",Child1Text = @Child1Text,Child2Text = @Child2Text" +
            ",Child3Text = @Child3Text,UserLabel = " +
            DBUtils.SQLString(pVenueInfoModel.ReservationText1, false) + ",UserField1Label = " +
            DBUtils.SQLString(pVenueInfoModel.ReservationText2, false) +
            ",UserField2Label = " + DBUtils.SQLString(pVenueInfoModel.ReservationText3, false) +
            ",UserField3Label = " + DBUtils.SQLString(pVenueInfoModel.ReservationText4, false) +
            ",ContactText1 = " + DBUtils.SQLString(pVenueInfoModel.ContactText1, false) +
            ",ContactText2 = " + DBUtils.SQLString(pVenueInfoModel.ContactText2, false) +
            ",LinesToSkip = " +
            pVenueInfoModel.LinesToSkip.ToString(CultureInfo.CurrentCulture) +
            ",PrintStdHeader = " +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.PrintStdHeader) + ",AutomateTransactions=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.AutomateTransactionsBool) + ",RateIncludeTomsa=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.RateIncludeTomsa) + ",Logo_ImageID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.LogoImageID) +
            ",Brochure_ImageID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.BrochureImageID) +
            ",Map_ImageID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.MapImageID) +
            ",Watermark_ImageID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.WatermarkImageID) +
            ",PromptReason=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PromptReason) +
            ",CancelResWithPayments=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.CancelReservationWithPayments) +
            ",AllowTransEditAny=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowTransEditAny) + ",AllowTransReverseAny=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowTransReverseAny) + ",AllowInvoiceCancel=" + 
            DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowInvoiceCancel) +
            ",UseProductTypeRate=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.UseProductTypeRate) +
            ",PromptCashup=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PromptCashup) +
            ",ProtectReports=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ProtectReports) +
            ",InvoiceExclLevyFromPackage=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceExclLevyFromPackage) +
            ",InvoiceSummariseAcc=" +
            pVenueInfoModel.InvoiceSummariseAcc.ToString(CultureInfo.CurrentCulture) +
            ",InvoiceShowRateNameAcc=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceShowRateNameAcc) + ",RateNameID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultRateNameID) + ",Reservation_RateNameID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultReservationRateNameID) +
            ",PastelDebtorControlAccount=" +
            DBUtils.SQLString(pVenueInfoModel.PastelDebtorControlAccount, true) +
            ",PastelGuestControlAccount=" +
            DBUtils.SQLString(pVenueInfoModel.PastelGuestControlAccount, true) + ",WebService=" +
            DBUtils.SQLString(pVenueInfoModel.WebService, true) + ",WebPortNo=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.WebPortNo) + ",WebCheckIPDelay=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.WebCheckIPDelay) + ",WebPingHostDelay=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.WebPingHostDelay) + ",WebCGUIDno='" +
            (pVenueInfoModel.WebHolderGUID.ToString()) + "',WebVGUIDno='" +
            (pVenueInfoModel.WebVenueGUID.ToString()) + "',WebDescription=" +
            DBUtils.SQLString(pVenueInfoModel.TermsAndConditions, true) + ",TimeDayEnd=" +
            DBUtils.SQLString(pVenueInfoModel.TimeDayEnd, true) + ",ShowUserTasks=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowUserTasks) + ",IsLite=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.IsLite) + ",BOSinRES=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.BOSinRES) + ",ResetReserColor=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.ResetReserColor) + ",ConfDepositPercentage=" +
            pVenueInfoModel.ConfDepositPercentage.ToString(CultureInfo.CurrentCulture) +
            ",ConfDepositDays=" +
            pVenueInfoModel.ConfDepositDue.ToString(CultureInfo.CurrentCulture) +
            ",ConfPaymentPercentage=" +
            pVenueInfoModel.ConfPaymentPercentage.ToString(CultureInfo.CurrentCulture) +
            ",ConfPaymentDays=" +
            pVenueInfoModel.ConfPaymentDue.ToString(CultureInfo.CurrentCulture) + ",SrvPortNo=" +
            pVenueInfoModel.SrvPortNo.ToString(CultureInfo.CurrentCulture) +
            ",Latitude=" + pVenueInfoModel.Latitude.ToString(CultureInfo.CurrentCulture) +
            ",Longitude=" + pVenueInfoModel.Longitude.ToString(CultureInfo.CurrentCulture) +
            ",InvoiceShowRateNameNonAcc=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceShowRateNameNonAcc) + ",IsTrail=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.IsTrail) + ",BOSinCMS=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.BOSinCMS) + ",SuppOpt1=" +
            DatabaseHandler.SQLBoolean(pVenueInfoModel.HasSupport1) + ",Int_UserID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.InterfaceUserID) + ",TentativeText=" +
            DBUtils.SQLString(pVenueInfoModel.TentativeText, true) + ",ResResponsibleText=" +
            DBUtils.SQLString(pVenueInfoModel.ResResponsibleText, true) +
            ",ForceRateAsk=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ForceRateAsk) +
            ",ActiveOutsInPOS=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ActiveOutsInPOS) +
            ",PrintNotePad=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PrintNotePad) + 
            ",UseDebtors=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.UseDebtors) +
            ",WlistAsQuotes=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.WlistAsQuotes) +
            ",DepositDateType=" + pVenueInfoModel.DepositDateType.ToString() +
            ",DepositAccType=" + pVenueInfoModel.DepositAccType.ToString() +
            ",DepositLessComm=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DepositLessComm) +
            ",VenueSupport=" + DBUtils.SQLString(pVenueInfoModel.VenueSupport,true) + 
            ",UseOLDDocs=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.UseOLDDocs) + 
            ",UseHTMLInvoices=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.UseHTMLInvoices) +
            ",CancellationPolicy=" + await Tables.SQLString("SdVenues", "CancellationPolicy", pVenueInfoModel.CancellationPolicy, true) +
            ",InvoiceMessage=" + await Tables.SQLString("SdVenues", "InvoiceMessage", pVenueInfoModel.InvoiceMessage, true) +
            ",ProFormaMessage=" + await Tables.SQLString("SdVenues", "ProFormaMessage", pVenueInfoModel.ProFormaMessage, true) +
            ",DepositMessage=" + await Tables.SQLString("SdVenues", "DepositMessage", pVenueInfoModel.DepositMessage, true) +
            ",WaitlistMessage=" + await Tables.SQLString("SdVenues", "WaitlistMessage", pVenueInfoModel.WaitlistMessage, true) +
            ",QuotationMessage=" + await Tables.SQLString("SdVenues", "QuotationMessage", pVenueInfoModel.QuotationMessage, true) + 
            ",InvoiceHeader=" + await Tables.SQLString("SdVenues", "InvoiceHeader", pVenueInfoModel.InvoiceHeader, true) +
            ",ProFormaHeader=" + await Tables.SQLString("SdVenues", "ProFormaHeader", pVenueInfoModel.ProFormaHeader, true) +
            ",DepositHeader=" + await Tables.SQLString("SdVenues", "DepositHeader", pVenueInfoModel.DepositHeader, true) +
            ",WaitlistHeader=" + await Tables.SQLString("SdVenues", "WaitlistHeader", pVenueInfoModel.WaitlistHeader, true) +
            ",QuotationHeader=" + await Tables.SQLString("SdVenues", "QuotationHeader", pVenueInfoModel.QuotationHeader, true) +
            ",InvoiceBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceBanking) + 
            ",ProFormaBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ProFormaBanking) + 
            ",DepositBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DepositBanking) +    
            ",WaitlistBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.WaitlistBanking) +  
            ",QuotationBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.QuotationBanking) + 
            ",InvoiceCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceCancel) + 
            ",ProFormaCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ProFormaCancel) + 
            ",DepositCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DepositCancel) +   
            ",WaitlistCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.WaitlistCancel) + 
            ",QuotationCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.QuotationCancel) +
            ",CheckOutWithoutInvoice=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowCheckOutWithoutInvoice) +
            ",AllowSMSWebservice=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowSMSWebservice) +
            ",InvoiceSummariseNonAcc=" + pVenueInfoModel.InvoiceSummariseNonAcc  +
            ",InvoiceDisplayAcc=" + pVenueInfoModel.InvoiceDisplayAcc +
            ",WordTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordTemplate) + 
            ",EnforceContactText1=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceContactText1) + 
            ",EnforceContactText2=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceContactText2) + 
            ",EnforceBussinessSource=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceBussinessSource) + 
            ",EnforceCarReg1=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceCarReg1) + 
            ",EnforceEmail=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceEmail) +    
            ",EnforceFax=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceFax) + 
            ",EnforceFname=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceFname) + 
            ",EnforceLname=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceLname) + 
            ",EnforceMobile=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceMobile) + 
            ",EnforceNationality=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceNationality) + 
            ",EnforceReason=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceReason) + 
            ",EnforceReservationText1=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceReservationText1) + 
            ",EnforceReservationText2=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceReservationText2) + 
            ",EnforceReservationText3=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceReservationText3) + 
            ",EnforceReservationText4=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceReservationText4) + 
            ",EnforceType=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceType) + 
            ",EnforceVoucherNumber=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceVoucherNumber) + 
            ",EnforceTelNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceTelNo) + 
            ",InvoiceDisplayNonAcc=" + pVenueInfoModel.InvoiceDisplayNonAcc +
            ",InvoiceDescAcc=" + DBUtils.SQLString(pVenueInfoModel.InvoiceDescAcc, false) +           
            ",InvoiceDescNonAcc=" + DBUtils.SQLString(pVenueInfoModel.InvoiceDescNonAcc, false) +
            ",MaxGuests=" + DBUtils.SQLSetIdStr(pVenueInfoModel.MaxGuests) + 
            ",InvoicePackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoicePackage) + 
            ",ProFormaPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ProFormaPackage) + 
            ",DepositPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DepositPackage) + 
            ",WaitlistPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.WaitlistPackage) +  
            ",QuotationPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.QuotationPackage)
            ;
            // loc is a scratch buffer reused for three comma-joined lists: Location here, then
            // FacilitiesProvided and ExtWebsites below. It is reset to empty before each list, so
            // one list's items never leak into the next.
            var loc = "";
            // Appends every item followed by a comma, so items A and B give "A,B,". The loop
            // enumerates the Location collection, so a null collection throws here, before the
            // transaction is opened.
            foreach (var t in pVenueInfoModel.Location) loc = loc + t + ",";
            // Drops the trailing comma only when something was appended: "A,B," becomes "A,B". An
            // empty collection leaves the empty string, which is then stored as is.
            if (loc.Length >= 1) loc = loc.Substring(0, loc.Length - 1);
            // Captured separately because loc is overwritten for the next list; locationList is
            // the value bound to @Location after the command is created.
            var locationList = loc;
            // Location is bound through the @Location parameter rather than spliced in, so the
            // joined list reaches the database unchanged. The text columns that follow use the
            // awaited Tables.SQLString with the SdVenues table and each column's own name.
            SQLstr = SQLstr +
            ",Location=@Location,VenueType=" +
            await Tables.SQLString("SdVenues", "VenueType", pVenueInfoModel.VenueType, true) +
            ",SinglesFrom=" + 
            pVenueInfoModel.SinglesFrom.ToString() + ",DormsFrom=" + 
            pVenueInfoModel.DormsFrom.ToString() + ",SharingFrom=" + pVenueInfoModel.SharingFrom.ToString() + ",ChildPolicy=" +
            await Tables.SQLString("SdVenues", "ChildPolicy", pVenueInfoModel.ChildPolicy, true) + ",StarGrading=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.StarGrading) + ",WebDescriptionShort=" +
            await Tables.SQLString("SdVenues", "WebDescriptionShort", pVenueInfoModel.WebDescriptionShort, true) + ",Attractions=" +
            await Tables.SQLString("SdVenues", "Attractions", pVenueInfoModel.Attractions, true) + ",EventsActivities=" +
            await Tables.SQLString("SdVenues", "EventsActivities", pVenueInfoModel.EventsActivities, true);
            // Same join as for Location, applied to FacilitiesProvided; three items X, Y and Z
            // give the parameter value "X,Y,Z".
            loc = "";
            foreach (var t in pVenueInfoModel.FacilitiesProvided) loc = loc + t + ",";
            if (loc.Length >= 1) loc = loc.Substring(0, loc.Length - 1);
            // Kept for @FacilitiesProvided because loc is reused once more below.
            var facilitiesList = loc;
            // FacilitiesProvided goes in as a parameter; the language, direction, policy and
            // airport columns that follow are text formatted by Tables.SQLString.
            SQLstr = SQLstr +
            ",FacilitiesProvided=@FacilitiesProvided,LanguagesSpoken=" +
            await Tables.SQLString("SdVenues", "LanguagesSpoken", pVenueInfoModel.LanguagesSpoken, true) +
            ",Directions=" + await Tables.SQLString("SdVenues", "Directions", pVenueInfoModel.Directions, true) + 
            ",WebCancellationPolicy=" + await Tables.SQLString("SdVenues", "WebCancellationPolicy", pVenueInfoModel.WebCancellationPolicy, true) +
            ",DistFromAirport=" + await Tables.SQLString("SdVenues", "DistFromAirport", pVenueInfoModel.DistFromAirport, true) +
            ",AirportName=" + await Tables.SQLString("SdVenues", "AirportName", pVenueInfoModel.AirportName, true);

            // Third and last use of the loc buffer, this time for ExtWebsites.
            loc = "";
            // Websites are joined the same way, so entries W1 and W2 give "W1,W2", and an empty
            // collection gives the empty string.
            foreach (var t in pVenueInfoModel.ExtWebsites) loc = loc + t + ",";
            if (loc.Length >= 1) loc = loc.Substring(0, loc.Length - 1);
            // Bound to @ExtWebsites once the command exists.
            var websitesList = loc;
            // Final segment of the SET list, closed by a WHERE clause that limits the update to
            // the row whose VenueID matches the model; that id is appended as plain text. Some
            // columns derive their value here. AutoLogoutTime writes 30 for any value of zero or
            // less (0 and -5 give 30, 45 stays 45). PayGateCompanyID writes NULL unless the id is
            // above zero (0 gives NULL, 12 gives 12). POSRemoteRes is dereferenced for several
            // columns, so it must be set on the model, and ZapperToken and ZapperKey are quoted
            // directly.
            SQLstr = SQLstr +
            ",ExtWebsites=@ExtWebsites,Main_ImageID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.MainImageID) + ",Small_ImageID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.SmallImageID) + ",Rooms_ImageID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.RoomsImageID) + ",Facilities_ImageID=" +
            DBUtils.SQLSetIdStr(pVenueInfoModel.FacilitiesImageID) + ",PrimaryTaxCode=" +
            pVenueInfoModel.PrimaryTaxCode.ToString() + ",LongStayTaxCode=" +
            pVenueInfoModel.LongStayTaxCode.ToString() + ",GDCCharacter=" + await Tables.SQLString("SdVenues", "GDCCharacter", pVenueInfoModel.GDCCharacter, false) +
            ",InvoiceSummarisePackages=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceSummarisePackages) +
            ",InvoiceDisplayPayExp=" + pVenueInfoModel.InvoiceDisplayPayExp +
            ",InvoiceSummarisePayExp=" + pVenueInfoModel.InvoiceSummarisePayExp +
            ",RecordInternetPayments=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.RecordInternetPayments) + 
            ",AllowCheckOutWithoutPayments=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowCheckOutWithBalance) +
            ",CMSTimeArrive=@CMSTimeArrive" + 
            ",CMSTimeDepart=@CMSTimeDepart" + 
            ",InvoiceDetailedConfAccDesc=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceDetailedAccConfDesc) + 
            ",CMSStartMonday=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CMSStartMonday) + 
            ",InvoiceFormat=" + DBUtils.SQLSetIdStr(pVenueInfoModel.InvoiceFormat) + 
            ",ForceTaxSelection=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ForceTaxSelection) + 
            ",ShowSubTotals=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowSubTotals) +
            ",ShowCustomHeader=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowCustomHeader) + 
            ",AutomateTransactionsAtDayEnd=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutomateTransactionsAtDayEnd) +
            ",GenerateAllDays=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GenerateAllDays) +     
            ",DepositAccomOnly=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DepositAccomOnly) + 
            ",ConfDepositAccomConfOnly=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ConfDepositAccomConfOnly) + 
            ",InvoiceSummarisePackagesByDay=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceSummarisePackagesByDay) +
            ",GenAccommFromRates=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GenAccommFromRates) + 
            ",ContactDatabaseServer=" + await Tables.SQLString("SdVenues", "ContactDatabaseServer", pVenueInfoModel.ContactDatabaseServer, true) +
            ",ContactDatabaseName=" + await Tables.SQLString("SdVenues", "ContactDatabaseName", pVenueInfoModel.ContactDatabaseName, true) +
            ",AddressWorkAddress=" + await Tables.SQLString("SdVenues", "AddressWorkAddress", pVenueInfoModel.AddressWorkAddress, true) +
            ",AddressWorkCity=" + await Tables.SQLString("SdVenues", "AddressWorkCity", pVenueInfoModel.AddressWorkCity, true) +
            ",AddressWorkProv=" + await Tables.SQLString("SdVenues", "AddressWorkProv", pVenueInfoModel.AddressWorkProv, true) +
            ",AddressWorkCode=" + await Tables.SQLString("SdVenues", "AddressWorkCode", pVenueInfoModel.AddressWorkCode, true) + 
            ",AddressWorkCntryID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.AddressWorkCntryID) + 
            ",AddressPostalAddress=" + await Tables.SQLString("SdVenues", "AddressPostalAddress", pVenueInfoModel.AddressPostalAddress, true) + 
            ",AddressPostalCity=" + await Tables.SQLString("SdVenues", "AddressPostalCity", pVenueInfoModel.AddressPostalCity, true)+ 
            ",AddressPostalProv=" + await Tables.SQLString("SdVenues", "AddressPostalProv", pVenueInfoModel.AddressPostalProv, true)+ 
            ",AddressPostalCode=" + await Tables.SQLString("SdVenues", "AddressPostalCode", pVenueInfoModel.AddressPostalCode, true) + 
            ",AddressPostalCntryID=" +  
            DBUtils.SQLSetIdStr(pVenueInfoModel.AddressPostalCntryID) +
            ",CompanyRegNo=" + await Tables.SQLString("SdVenues", "CompanyRegNo", pVenueInfoModel.CompanyRegNo, true) +
            ",VATRegNo=" + await Tables.SQLString("SdVenues", "VATRegNo", pVenueInfoModel.VATRegNo, true) +
            ",TelBusiness=" + await Tables.SQLString("SdVenues", "TelBusiness", pVenueInfoModel.TelBusiness, true) +
            ",TelAfterHours=" + await Tables.SQLString("SdVenues", "TelAfterHours", pVenueInfoModel.TelAfterHours, true) +
            ",TelFax=" + await Tables.SQLString("SdVenues", "TelFax", pVenueInfoModel.TelFax, true) +
            ",EmailManager=" + await Tables.SQLString("SdVenues", "EmailManager", pVenueInfoModel.EmailManager, true) +
            ",WebSite=" + await Tables.SQLString("SdVenues", "WebSite", pVenueInfoModel.WebSite, true) +
            ",CCardTypeID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.CCardTypeID) +
            ",CCardNumber=" + await Tables.SQLString("SdVenues", "CCardNumber", pVenueInfoModel.CCardNumber, true) +
            ",CCardHolderName=" + await Tables.SQLString("SdVenues", "CCardHolderName", pVenueInfoModel.CCardHolderName, true) +
            ",CCardCVVCode=" + await Tables.SQLString("SdVenues", "CCardCVVCode", pVenueInfoModel.CCardCVVCode, true) +
            ",CCardExpMonth=" + DBUtils.SQLSetIdStr(pVenueInfoModel.CCardExpMonth) +
            ",CCardExpYear=" + DBUtils.SQLSetIdStr(pVenueInfoModel.CCardExpYear) +
            ",BankAccountTypeID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.BankAccountTypeID) +
            ",BankName=" + await Tables.SQLString("SdVenues", "BankName", pVenueInfoModel.BankName, true) +
            ",BankBranchName=" + await Tables.SQLString("SdVenues", "BankBranchName", pVenueInfoModel.BankBranchName, true) +
            ",BankBranchCode=" + await Tables.SQLString("SdVenues", "BankBranchCode", pVenueInfoModel.BankBranchCode, true) +
            ",BankAccountHolder=" + await Tables.SQLString("SdVenues", "BankAccountHolder", pVenueInfoModel.BankAccountHolder, true) +
            ",BankAccountNumber=" + await Tables.SQLString("SdVenues", "BankAccountNumber", pVenueInfoModel.BankAccountNumber, true) +
            ",BankSwiftCode=" + await Tables.SQLString("SdVenues", "BankSwiftCode", pVenueInfoModel.BankSwiftCode, true) +
            ",AccountNumber=" + await Tables.SQLString("SdVenues", "AccountNumber", pVenueInfoModel.AccountNumber, true) +
            ",CompanyName=" + await Tables.SQLString("SdVenues", "CompanyName", pVenueInfoModel.CompanyName, true) +
            ",MerchantNumber=" + await Tables.SQLString("SdVenues", "MerchantNumber", pVenueInfoModel.MerchantNumber, true) +
            ",EnforceOnlineModeOfTravel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineModeOfTravel) + 
            ",EnforceOnlineBusinessSource=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineBusinessSource) + 
            ",DefaultCountryID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultCountryID) +
            ",DefaultTitleID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultTitleID) +
            ",ProtectInvoices=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ProtectInvoices) +
            ",ForceCashupsBeforeDayEnd=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ForceCashupsBeforeDayEnd) +
            ",DayEndPaymentsByCaptureDate=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DayEndPaymentsByCaptureDate) +
            ",ShowSummary=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowSummary) + 
            ",LevyHeading=" + await Tables.SQLString("SdVenues", "LevyHeading", pVenueInfoModel.LevyHeading, false) +
            ",SurveyActive=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SurveyActive) +
            ",SurveyManualControl=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SurveyManualControl) +
            ",EnforceOnCheckIn=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnCheckIn) +     
            ",DrawStockFromMainStorage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DrawStockFromMainStorage) + 
            ",BackupSetting=" + DBUtils.SQLSetIdStr((int)pVenueInfoModel.VenueBackupSetting)  + 
            ",LastBackupDate=@LastBackupDate" + 
            ",EnforceProvinceState=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceProvinceState) + 
            ",InvSummarisePackagesByReservation=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceSummarisePackagesByReservation) +
            ",InvoiceSummarisePOSTrans=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceSummarisePOSTrans) +
            ",BirthdayMessage=" + await Tables.SQLString("SdVenues", "BirthdayMessage", pVenueInfoModel.BirthdayMessage, true) +
            ",BirthdayEmailSubject=" + await Tables.SQLString("SdVenues", "BirthdayEmailSubject", pVenueInfoModel.BirthdayEmailSubject, true) +
            ",AnniversaryMessage=" + await Tables.SQLString("SdVenues", "AnniversaryMessage", pVenueInfoModel.AnniversaryMessage, true) +
            ",AnniversaryEmailSubject=" + await Tables.SQLString("SdVenues", "AnniversaryEmailSubject", pVenueInfoModel.AnniversaryEmailSubject, true) +
            ",SmallRemarks=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SmallRemarksBox) + 
            ",ConvertCustomDocsPDF=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ConvertCustomDocsPDF) + 
            ",Name=" + await Tables.SQLString("SdVenues", "Name", pVenueInfoModel.Name, true) + 
            ",ManageByInvoiceControl=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ManageByInvoiceControl) +
            ",ZeroRatedTaxCode=" + pVenueInfoModel.ZeroRatedTaxCode.ToString() +
            ",StandardAccommodationTaxCode=" + pVenueInfoModel.StandardAccommodationTaxCode.ToString() + 
            ",BadDebtTaxCode=" + pVenueInfoModel.BadDebtTaxCode.ToString()+ 
            ",AccountingSystemType=" + DBUtils.SQLSetIdStr(pVenueInfoModel.AccountingSystem) +
            ",PastelGLSupplierCode=" + DBUtils.SQLString(pVenueInfoModel.PastelGLSupplierCode,true) +
            ",PastelGLSupplierDescription=" + DBUtils.SQLString(pVenueInfoModel.PastelGLSupplierDescription,true) +
            ",PastelGLDepositCode=" + DBUtils.SQLString(pVenueInfoModel.PastelGLDepositCode,true) +
            ",PastelGLDepositDescription=" + DBUtils.SQLString(pVenueInfoModel.PastelGLDepositDescription,true) +
            ",PastelSupplierTaxID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.PastelSupplierTaxID) +
            ",PastelCompanyID=" + DBUtils.SQLSetIDLongStr(pVenueInfoModel.PastelCompanyID) +
            ",AutomatedEmailMessage=" + await Tables.SQLString("SdVenues", "AutomatedEmailMessage", pVenueInfoModel.AutomatedEmailMessage,true) + 
            ",PastelExludeSuppliersGRVs=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PastelExludeSuppliersGRVs) +
            ",PostSummary=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PostSummary) + 
            ",PayNowID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.PayNowID) + 
            ",DisallowUpgrade=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DisallowUpgrade) +
            ",SageUserName=" + await Tables.SQLString("SdVenues", "SageUserName", pVenueInfoModel.SageUserName, true) +
            ",SagePassword=" + await Tables.SQLString("SdVenues", "SagePassword", pVenueInfoModel.SagePassword, true) +
            ",PastelExcludePayments=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PastelExcludePayments) + 
            ",PermitInHouseCheckedOutOnly=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PermitInHouseCheckedOutOnly) + 
            ",IndemnityText=" + DBUtils.SQLString(pVenueInfoModel.IndemnityText, true) + 
            ",CMSAutomateAccomChg=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CMSAutomateAccomChg) +  
            ",CMSAutomateConfChg=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CMSAutomateConfChg)   + 
            ",RequestBackup=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.RequestBackup) +
            ",ActivateForeignCurrency=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ActivateForeignCurrency) +
            ",AlternativeCurrencyName=" + DBUtils.SQLString(pVenueInfoModel.ForeignCurrencyName, true) +
            ",FixCommission=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.FixCommission) +
            ",GOAText=" + DBUtils.SQLString(pVenueInfoModel.GOAText, true) +
            ",GOSMsgCellNo=" + DBUtils.SQLString(pVenueInfoModel.GOSMsgCellNo, true) +
            ",eGuestText=" + DBUtils.SQLString(pVenueInfoModel.eGuestTextLordalia, true) +
            ",IgnoreDatesOnCheckInAppSearch=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.IgnoreDatesOnCheckInAppSearch) +
            ",ReplicateOptionsMaster=" + pVenueInfoModel.ReplicateOptionsMaster +
            ",ReplicateOptionsSlave1=" + pVenueInfoModel.ReplicateOptionsSlave1 +
            ",ReplicateOptionsSlave2=" + pVenueInfoModel.ReplicateOptionsSlave2 +
            ",CancellationPolicyConference=" + await Tables.SQLString("SdVenues", "CancellationPolicyConference", pVenueInfoModel.CancellationPolicyConference, true) +
            ",AdminFirstName=" + await Tables.SQLString("SdVenues", "AdminFirstName", pVenueInfoModel.AdminFirstName, true) +
            ",AdminLastName=" + await Tables.SQLString("SdVenues", "AdminLastName", pVenueInfoModel.AdminLastName, true) +
            ",WebCancellationPolicy2=" + await Tables.SQLString("SdVenues", "WebCancellationPolicy2", pVenueInfoModel.WebCancellationPolicy2, true) +
            ",PetsPolicy=" + await Tables.SQLString("SdVenues", "PetsPolicy", pVenueInfoModel.PetsPolicy, true) +
            ",ChildPolicy2=" + await Tables.SQLString("SdVenues", "ChildPolicy2", pVenueInfoModel.ChildPolicy2, true) +
            ",GuestIdentification=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GuestIdentification) +
            ",InformArrivalTime=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InformArrivalTime) +
            ",Renovation=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.Renovation) +
            ",PayBeforeStay=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PayBeforeStay) +
            ",SecurityDeposit=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SecurityDeposit) +
            ",SecurityDepositAmount=" + pVenueInfoModel.SecurityDepositAmount +
            ",AirportCode=" + await Tables.SQLString("SdVenues", "AirportCode", pVenueInfoModel.AirportCode, true) +
            ",TransportPrice=" + pVenueInfoModel.TransportPrice +
            ",JourneyTime=" + await Tables.SQLString("SdVenues", "JourneyTime", pVenueInfoModel.JourneyTime, true) +
            ",TransportArranged=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.TransportArranged) +
            ",TransportType=" + await Tables.SQLString("SdVenues", "TransportType", pVenueInfoModel.TransportType, true) +
            ",TattooRestriction=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.TattooRestriction) +
            ",RenovationFrom=@RenovationFrom" +
            ",RenovationTo=@RenovationTo" +
            ",HasRestaurant=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.HasRestaurant) +
            ",BreakfastPrice=" + pVenueInfoModel.BreakfastPrice +
            ",ReportServers=" + DBUtils.SQLString(pVenueInfoModel.ReportServers, true) +
            ",Conference_RateNameID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultConferenceRateNameID) +
            ",DefaultCMSCalenderView=" + DBUtils.SQLSetIdStr(pVenueInfoModel.DefaultCMSCalenderView) +
            ",EnforceOnlineMobileNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineMobileNo) +             
            ",EnforceOnlineTelNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineTelNo) + 
            ",EnforceOnlineAddress=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineAddress) + 
            ",EnforceOnlineNationality=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineNationality) + 
            ",ShowOnlineMobileNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineMobileNo) +             
            ",ShowOnlineTelNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineTelNo) + 
            ",ShowOnlineAddress=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineAddress) + 
            ",ShowOnlineNationality=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineNationality) +
            ",Scale_EAN_Code=" + DBUtils.SQLSetIdStr(pVenueInfoModel.ScaleEANCode) + 
            ",ProformaFormat=" + DBUtils.SQLSetIdStr(pVenueInfoModel.ProformaFormat) + 
            ",QuotationFormat=" + DBUtils.SQLSetIdStr(pVenueInfoModel.QuotationFormat) +
            ",WaitlistFormat=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WaitlistFormat) + 
            ",DepositFormat=" + DBUtils.SQLSetIdStr(pVenueInfoModel.DepositFormat) + 
            ",WordInvoiceTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordInvoiceTemplate) +
            ",WordProformaTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordProformaTemplate) +
            ",WordDepositTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordDepositTemplate) + 
            ",WordQuotationTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordQuotationTemplate) + 
            ",WordWaitlistTemplate=" + DBUtils.SQLSetIdStr(pVenueInfoModel.WordWaitlistTemplate) + 
            ",CalendarDisplay=" + DBUtils.SQLString(pVenueInfoModel.CalendarDisplay, true) + 
            ",ServerNo=" + DBUtils.SQLSetIdStr(pVenueInfoModel.ServerNo) +
            ",SingleGroupContact=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SingleGroupContact) +
            ",PastelExpensesCode=" + DBUtils.SQLString(pVenueInfoModel.PastelExpensesCode, true) +
            ",PermitActiveOutDayEnd=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PermitActiveOutDayEnd) +
            ",ForceDayEndDays=" + DBUtils.SQLSetIdStr(pVenueInfoModel.ForceDayEndDays) +
            ",PastelExpensesDescription=" + DBUtils.SQLString(pVenueInfoModel.PastelExpensesDescription, true) +  
            ",PastelCOSCode=" + DBUtils.SQLString(pVenueInfoModel.PastelCOSCode, true) +
            ",PastelCOSDescription=" + DBUtils.SQLString(pVenueInfoModel.PastelCOSDescription, true) + 
            ",RemotePOSHostedURL=" + DBUtils.SQLString(pVenueInfoModel.POSRemoteRes.RemotePOSHostedURL, true) + 
            ",POSRemoteResPostCasualSales=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.POSRemoteRes.PostCasualSales) +
            ",PersonalInfoAuthText=" + DBUtils.SQLString(pVenueInfoModel.PersonalInfoAuthText, true) +
            ",MarketingAuthText=" + DBUtils.SQLString(pVenueInfoModel.MarketingAuthText, true) + 
            ",InvoiceSummarisePackagesByPax=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceSummarisePackagesByPax) +
            ",AutoCancelReservations=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoCancelReservations) + 
            ",BreakfastEndTime=" + DBUtils.SQLString(pVenueInfoModel.BreakfastEndTime, false) + 
            ",LunchEndTime=" + DBUtils.SQLString(pVenueInfoModel.LunchEndTime, false) + 
            ",DinnerStartTime=" + DBUtils.SQLString(pVenueInfoModel.DinnerStartTime, false) + 
            ",DinnerEndTime=" + DBUtils.SQLString(pVenueInfoModel.DinnerEndTime, false) +
            ",PostSummaryTotals=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PostSummaryTotals) +          
            ",PastelDebtorControlGuid='" + (pVenueInfoModel.PastelDebtorControlGuid.ToString()) + 
            "',PastelCashSaleGuid='" + (pVenueInfoModel.PastelCashSaleGuid.ToString()) + 
            "',PastelSupplierItemGuid='" + (pVenueInfoModel.PastelSupplierItemGuid.ToString()) +
            "',PastelCreateItemGuid='" + (pVenueInfoModel.PastelCreateItemGuid.ToString()) +
            "',BookingComVenueName=" + DBUtils.SQLString(pVenueInfoModel.BookingComVenueName, true)  +
            ",SecurityDepositCollectMethod=" + DBUtils.SQLString(pVenueInfoModel.SecurityDepositCollectMethod, true)  +
            ",SecurityDepositCollectWhen=" + DBUtils.SQLString(pVenueInfoModel.SecurityDepositCollectWhen, true)  +
            ",SecurityDepositCollectNumDays=" + DBUtils.SQLSetIdStr(pVenueInfoModel.SecurityDepositCollectNumDays)  +
            ",SecurityDepositReturnMethod=" + DBUtils.SQLString(pVenueInfoModel.SecurityDepositReturnMethod, true)  +
            ",SecurityDepositReturnWhen=" + DBUtils.SQLString(pVenueInfoModel.SecurityDepositReturnWhen, true) +
            ",EnforceOnlineIDPassport=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceOnlineIDPassport) + 
            ",ShowOnlineIDPassport=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineIDPassport) +
            ",PastelPayoutSuppAccountID=" + DBUtils.SQLSetIDLongStr(pVenueInfoModel.PastelPayoutSuppAccountID) +  
            ",ShowRatePDF=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowRatePDF) + 
            ",PayGateCompanyID=" + ((pVenueInfoModel.PayGateCompanyID > 0) ? pVenueInfoModel.PayGateCompanyID.ToString() : "NULL") +
            ",PayGatePassword=" + DBUtils.SQLString(pVenueInfoModel.PayGatePassword, true) + 
            ",SaveCancelAsNoShow=" +  DatabaseHandler.SQLBoolean(pVenueInfoModel.SaveCancelAsNoShow) + 
            ",ZapperMerchantID=" +  DBUtils.SQLSetIDLongStr(pVenueInfoModel.ZapperMerchantID) + 
            ",ZapperIP=" +  DBUtils.SQLString(pVenueInfoModel.ZapperIP, true) + 
            ",ZapperPort=" +  DBUtils.SQLSetIdStr(pVenueInfoModel.ZapperPort) + 
            ",ZapperToken='" + pVenueInfoModel.ZapperToken.ToString() + 
            "',ZapperKey='" + pVenueInfoModel.ZapperKey.ToString() + 
            "',ZapperCurrencyID=" +  DBUtils.SQLSetIdStr(pVenueInfoModel.ZapperCurrencyID) + 
            ",ZapperSiteID=" +  DBUtils.SQLSetIDLongStr(pVenueInfoModel.ZapperSiteID) +  
            ",AllocateSupervisorPaymentsToWaiter=" +  DatabaseHandler.SQLBoolean(pVenueInfoModel.AllocateSupervisorPaymentsToWaiter) + 
            ",ReviewTotalScore=" + pVenueInfoModel.ReviewTotalScore.ToString() + 
            ",ReviewCleanScore=" + pVenueInfoModel.ReviewCleanScore.ToString() + 
            ",ReviewLocationScore=" + pVenueInfoModel.ReviewLocationScore.ToString() + 
            ",ReviewComfortScore=" + pVenueInfoModel.ReviewComfortScore.ToString() + 
            ",ReviewValueScore=" + pVenueInfoModel.ReviewValueScore.ToString() + 
            ",EmployeeDoNotify=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EmployeeDoNotify) + 
            ",EmployeeNotifyID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.EmployeeNotifyID) +
            ",AutoSendAccomConfirmation=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoSendAccomConfirmation) + 
            ",AutoSendConfConfirmation=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoSendConfConfirmation) +
            ",AutoInvoiceBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoInvoiceBanking) +
            ",AutoInvoicePackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoInvoicePackage) + 
            ",AutoInvoiceCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoInvoiceCancel) +
            ",BookingcomMessage=@BookingcomMessage" + 
            ",ConfirmGuestDocumentID =" + DBUtils.SQLSetIdStr(pVenueInfoModel.ConfirmGuestDocumentID) + 
            ",ConfirmCompanyDocumentID =" + DBUtils.SQLSetIdStr(pVenueInfoModel.ConfirmCompanyDocumentID) +
            ",ConfirmGroupGuestDocumentID =" + DBUtils.SQLSetIdStr(pVenueInfoModel.ConfirmGroupGuestDocumentID)  +
            ",ConfirmGroupCompanyDocumentID =" + DBUtils.SQLSetIdStr(pVenueInfoModel.ConfirmGroupCompanyDocumentID)  + 
            ",DoAutoSendDocs =" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DoAutoSendDocs)  + 
            ",OnlineReservationText =@OnlineReservationText" + 
            ",ManualReservationText =@ManualReservationText" + 
            ",ShowOnlineModeOfTravel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineModeOfTravel) +
            ",ShowOnlineBusinessSource=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowOnlineBusinessSource) +
            ",CheckInEmailSubject =@CheckInEmailSubject" + 
            ",CheckInEmailSMSBody =@CheckInEmailSMSBody" +
            ",CurrencyNumber=@CurrencyNumber" + 
            ",ForeignCurrencyID=@ForeignCurrencyID" +
            ",PreOrderProductsOnCheckInApp =" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PreOrderProductsOnCheckInApp) +
            ",PreCheckInMessage =@PreCheckInMessage" + 
            ",EnforcePhotoMessage =@EnforcePhotoMessage" + 
            ",EnforceImageMessage =@EnforceImageMessage" + 
            ",PhotoButtonText =@PhotoButtonText" + 
            ",AttachPhotoButtonText =@AttachPhotoButtonText" +
            ",AccountingCompanyName=" + DBUtils.SQLString(pVenueInfoModel.AccountingCompanyName, true) +
            ",EmployeeGroupDoNotify=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EmployeeGroupDoNotify) +
            ",EmployeeNotifyGroupID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.EmployeeNotifyGroupID) + 
            ",ShowAvailability=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ShowAvailability) +  
            ",AllowPayLater=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AllowPayLater) + 
            ",RemotePOSHostedVenueID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.POSRemoteRes.RemotePOSHostedVenueID) +
            ",ManagePOSGratuities=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ManagePOSGratuities) + 
            ",ManageRESGratuities=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.ManageRESGratuities) + 
            ",GoogleMapsPin=" + DBUtils.SQLString(pVenueInfoModel.GoogleMapsPin,true) + 
            ",InvoiceStandardSummary=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceStandardSummary) + 
            ",InvoiceArrivalDepartDateCheck=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceArrivalDepartDateCheck) + 
            ",InvoiceRoomOption=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceRoomOption) +
            ",InvoicePerPerson=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoicePerPerson) + 
            ",InvoicePerNight=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoicePerNight) + 
            ",InvoiceGuestName=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.InvoiceGuestName) +
            ",EGuestMessage =@EGuestMessage" +  
            ",NightsBridgeBBID=" + DBUtils.SQLString(pVenueInfoModel.NightsBridgeBBID,true) +
            ",PreCheckInHTMLDocID=" + DBUtils.SQLSetIdStr(pVenueInfoModel.PreCheckInHTMLDocID) +
            ",CreateNoteOnGuestPreCheckIn=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CreateNoteOnGuestPreCheckIn) +
            ",CreateNoteOnEGuestFormComplete=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CreateNoteOnEGuestFormComplete) +
            ",CreateNoteOnManualPayment=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CreateNoteOnManualPayment) +
            ",AutomatedNotifyEmail1=" + DBUtils.SQLString(pVenueInfoModel.AutomatedNotifyEmail1,true) +
            ",AutomatedNotifyEmail2=" + DBUtils.SQLString(pVenueInfoModel.AutomatedNotifyEmail2,true) +
            ",SetIntCatTaxed=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SetIntCatTaxed) +
            ",CasualInvoiceBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualInvoiceBanking) +
            ",CasualInvoicePackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualInvoicePackage) +
            ",CasualInvoiceCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualInvoiceCancel) +
            ",CasualProformaBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualProformaBanking) +
            ",CasualProformaPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualProformaPackage) +
            ",CasualProformaCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CasualProformaCancel) +
            ",DebtorInvoiceBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorInvoiceBanking) +
            ",DebtorInvoicePackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorInvoicePackage) +
            ",DebtorInvoiceCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorInvoiceCancel) +
            ",DebtorProformaBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorProformaBanking) +
            ",DebtorProformaPackage=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorProformaPackage) +
            ",DebtorProformaCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DebtorProformaCancel) +
            ",GoogleHotelPropertyName=" + DBUtils.SQLString(pVenueInfoModel.GoogleHotelPropertyName, true) +
            ",GoogleHotelActivated=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GoogleHotelActivated) +
            ",GoogleHotelLinked=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GoogleHotelLinked) +
            ",DisplayUnitsLeft=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.DisplayUnitsLeft) +
            ",TelMobile=" + await Tables.SQLString("SdVenues", "TelMobile", pVenueInfoModel.TelMobile, true) +
            ",AutoInvPostedDebtorsFromPOS=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.AutoInvPostedDebtorsFromPOS) +
            ",PastelDeliveryCode=" + await Tables.SQLString("SdVenues", "PastelDeliveryCode", pVenueInfoModel.PastelDeliveryCode, true) +
            ",PastelDeliveryDescription=" + await Tables.SQLString("SdVenues", "PastelDeliveryDescription", pVenueInfoModel.PastelDeliveryDescription, true) +
            ",PastelSupDiscCode=" + await Tables.SQLString("SdVenues", "PastelSupDiscCode", pVenueInfoModel.PastelSupDiscCode, true) +
            ",PastelSupDiscDescription=" + await Tables.SQLString("SdVenues", "PastelSupDiscDescription", pVenueInfoModel.PastelSupDiscDescription, true) +
            ",AutoLogoutTime=" + (pVenueInfoModel.AutoLogoutTime <= 0 ? 30 : pVenueInfoModel.AutoLogoutTime) +
            ",PostPaymentsSummary=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.PostPaymentsSummary) +
            ",SupplierPrefix=" + await Tables.SQLString("SdVenues", "SupplierPrefix", pVenueInfoModel.SupplierPrefix, true) +
            ",PastelRCDepositCode=" + await Tables.SQLString("SdVenues", "PastelRCDepositCode", pVenueInfoModel.PastelRCDepositCode, true) +
            ",PastelRCDepositDescription=" + await Tables.SQLString("SdVenues", "PastelRCDepositDescription", pVenueInfoModel.PastelRCDepositDescription, true) +
            ",CompanyStatementBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CompanyStatementBanking) +
            ",CompanyStatementCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.CompanyStatementCancel) +
            ",GuestStatementBanking=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GuestStatementBanking) +
            ",GuestStatementCancel=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.GuestStatementCancel) +
            ",AccountingAnalysisTypeID=" + await Tables.SQLString("SdVenues", "AccountingAnalysisTypeID", pVenueInfoModel.AccountingAnalysisTypeID, true) +
            ",AccAnalysisTypeDescription=" + await Tables.SQLString("SdVenues", "AccAnalysisTypeDescription", pVenueInfoModel.AccAnalysisTypeDescription, true) +
            ",MapByCategory=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.MapByCategory) +
            ",MapBySubCategory=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.MapBySubCategory) +
            ",MapRevCentres=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.MapRevCentres) + 
            ",SendGuestConfirmationSMS="  + DatabaseHandler.SQLBoolean(pVenueInfoModel.SendGuestConfirmationSMS) +
            ",SendVenueConfirmationSMS=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.SendVenueConfirmationSMS) +
            ",SMSConfNumbers=" + DBUtils.SQLString(pVenueInfoModel.SMSConfNumbers, true) +
            ",EnforceIDNo=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceIDNo) +
            ",EnforcePassportNo="  + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforcePassportNo) +
            ",BlockPos=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.BlockPos) +
            ",GoogleTagID=" + DBUtils.SQLString(pVenueInfoModel.GoogleTagID, true) +
            ",EnforceMFA=" + DatabaseHandler.SQLBoolean(pVenueInfoModel.EnforceMFA) +
            ",EGuestEmailSubject=" + DBUtils.SQLString(pVenueInfoModel.EGuestEmailSubject, true) +
            ",PastelCreateItemCode=" + await Tables.SQLString("SdVenues", "PastelCreateItemCode", pVenueInfoModel.PastelCreateItemCode, true) +
            ",PastelCreateItemDescription=" + await Tables.SQLString("SdVenues", "PastelCreateItemDescription", pVenueInfoModel.PastelCreateItemDescription, true) +
            " WHERE VenueID=" + pVenueInfoModel.VenueID;

            // One handler carries every statement of the save; the finally block disposes it after
            // the transaction.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            // Every command below is created against this transaction. The venue row, the invoice
            // setup, the mapping purge, the shared contact labels and the account update are
            // therefore made permanent together at the commit, or all undone by the rollback in
            // the catch block. The transaction is opened outside the try block, so a failure here
            // propagates without a log entry.
            var dbTran = await DB.BeginTransaction();
            // Everything from the first command to the commit sits in this block, so an exception
            // from any statement or from the invoice setup save reaches the catch and its
            // rollback.
            try
            {
                // Creates the main UPDATE command. The AddParameter calls that follow supply
                // values for the 31 @ placeholders written into SQLstr, and each name given here
                // matches one of them exactly.
                DB.CreateCommand(SQLstr, dbTran);
                // These string parameters are trimmed of leading and trailing whitespace before
                // binding, so " 14:00 " is stored as "14:00". Trim is called directly on the
                // property, so a null TimeArrive, or a null value in any other trimmed field,
                // raises a NullReferenceException that the catch block logs, rolls back and
                // rethrows.
                DB.AddParameter("@TimeArrive", DbType.String, pVenueInfoModel.TimeArrive.Trim(), ParameterDirection.Input);
                DB.AddParameter("@TimeDepart", DbType.String, pVenueInfoModel.TimeDepart.Trim(), ParameterDirection.Input);
                DB.AddParameter("@SupportType", DbType.String, pVenueInfoModel.SupportType.Trim(), ParameterDirection.Input);
                // Version is bound as a parameter, while the IsRental and AmountAcquired columns
                // beside it in the statement are spliced in as text.
                DB.AddParameter("@Version", DbType.String, pVenueInfoModel.Version.Trim(), ParameterDirection.Input);
                DB.AddParameter("@SupportRemarks", DbType.String, pVenueInfoModel.SupportRemarks.Trim(), ParameterDirection.Input);
                // ExportPath is trimmed and otherwise passed as a parameter value, so characters
                // in the path are not written into the statement text.
                DB.AddParameter("@ExportPath", DbType.String, pVenueInfoModel.ExportPath.Trim(), ParameterDirection.Input);
                // The three child labels are trimmed like the other fields, and each goes to its
                // own placeholder, Child1Text to Child3Text.
                DB.AddParameter("@Child1Text", DbType.String, pVenueInfoModel.Child1Text.Trim(), ParameterDirection.Input);
                DB.AddParameter("@Child2Text", DbType.String, pVenueInfoModel.Child2Text.Trim(), ParameterDirection.Input);
                DB.AddParameter("@Child3Text", DbType.String, pVenueInfoModel.Child3Text.Trim(), ParameterDirection.Input);
                // Binds the comma-joined list built before the statement. Unlike the trimmed
                // fields, these three lists are passed exactly as joined, and an empty collection
                // binds an empty string.
                DB.AddParameter("@Location", DbType.String, locationList, ParameterDirection.Input);
                // Bound from facilitiesList, which was built from FacilitiesProvided before the
                // statement text was finished.
                DB.AddParameter("@FacilitiesProvided", DbType.String, facilitiesList, ParameterDirection.Input);
                DB.AddParameter("@ExtWebsites", DbType.String, websitesList, ParameterDirection.Input);
                // The CMS arrival and departure times are trimmed like TimeArrive and TimeDepart,
                // and a null value fails in the same way.
                DB.AddParameter("@CMSTimeArrive", DbType.String, pVenueInfoModel.CMSTimeArrive.Trim(), ParameterDirection.Input);
                DB.AddParameter("@CMSTimeDepart", DbType.String, pVenueInfoModel.CMSTimeDepart.Trim(), ParameterDirection.Input);
                // From here the message and text fields use ?? "" instead of Trim. A null value is
                // stored as an empty string, and surrounding whitespace is kept, so " Welcome " is
                // stored with its spaces.
                DB.AddParameter("@BookingcomMessage", DbType.String, pVenueInfoModel.BookingcomMessage ?? "", ParameterDirection.Input);
                // The reservation texts, check-in email fields and photo prompts below follow the
                // same null-to-empty rule and are never trimmed.
                DB.AddParameter("@OnlineReservationText", DbType.String, pVenueInfoModel.OnlineReservationText ?? "", ParameterDirection.Input);
                DB.AddParameter("@ManualReservationText", DbType.String, pVenueInfoModel.ManualReservationText ?? "", ParameterDirection.Input);
                DB.AddParameter("@CheckInEmailSubject", DbType.String, pVenueInfoModel.CheckInEmailSubject ?? "", ParameterDirection.Input);
                DB.AddParameter("@CheckInEmailSMSBody", DbType.String, pVenueInfoModel.CheckInEmailSMSBody ?? "", ParameterDirection.Input);
                DB.AddParameter("@PreCheckInMessage", DbType.String, pVenueInfoModel.PreCheckInMessage ?? "", ParameterDirection.Input);
                DB.AddParameter("@EnforcePhotoMessage", DbType.String, pVenueInfoModel.EnforcePhotoMessage ?? "", ParameterDirection.Input);
                DB.AddParameter("@EnforceImageMessage", DbType.String, pVenueInfoModel.EnforceImageMessage ?? "", ParameterDirection.Input);
                DB.AddParameter("@PhotoButtonText", DbType.String, pVenueInfoModel.PhotoButtonText ?? "", ParameterDirection.Input);
                DB.AddParameter("@AttachPhotoButtonText", DbType.String, pVenueInfoModel.AttachPhotoButtonText ?? "", ParameterDirection.Input);
                // Last of the null-to-empty text parameters; EGuestMessage is placed near the end
                // of the statement, after the invoice display flags.
                DB.AddParameter("@EGuestMessage", DbType.String, pVenueInfoModel.EGuestMessage ?? "", ParameterDirection.Input);
                // Only the date part is bound, so a value at 14:30 is stored as midnight of the
                // same day.
                DB.AddParameter("@LastBackupDate", DbType.DateTime, pVenueInfoModel.LastBackupDate.Date, ParameterDirection.Input);
                // RenovationFrom and RenovationTo are truncated to dates in the same way; the
                // Renovation flag column is written separately, as text, in the statement.
                DB.AddParameter("@RenovationFrom", DbType.DateTime, pVenueInfoModel.RenovationFrom.Date, ParameterDirection.Input);
                DB.AddParameter("@RenovationTo", DbType.DateTime, pVenueInfoModel.RenovationTo.Date, ParameterDirection.Input);
                // Bound as an Int32 and also used as the key for the symbol lookup on the next
                // line, so @CurrencyNumber and @CurrencySymbol always come from the same model
                // value.
                DB.AddParameter("@CurrencyNumber", DbType.Int32, pVenueInfoModel.CurrencyNumber, ParameterDirection.Input);
                // The symbol does not come from the model. It is looked up by CurrencyNumber in
                // the SdlCache currency codes at save time, so changing CurrencyNumber is what
                // changes the stored symbol.
                DB.AddParameter("@CurrencySymbol", DbType.Int32, SdlCache.CurrencyCodes.GetSymbol(pVenueInfoModel.CurrencyNumber), ParameterDirection.Input);
                // ForeignCurrencyID is bound as is; the related ActivateForeignCurrency flag and
                // AlternativeCurrencyName column are spliced into the statement text instead.
                DB.AddParameter("@ForeignCurrencyID", DbType.Int32, pVenueInfoModel.ForeignCurrencyID, ParameterDirection.Input);
                // Success means exactly one row changed. A VenueID that matches no row gives 0,
                // and Saved stays false. Even then, the later statements in this block still run
                // and the transaction is still committed.
                pVenueInfoModel.Saved = (await DB.ExecuteNonQuery() == 1);
                // The invoice setup save and the mapping purge run only when the venue row was
                // updated. The shared contact labels and the account update further down run
                // either way.
                if (pVenueInfoModel.Saved)
                {
                    // Saves the invoice layout through ConfInvoiceSetupClass.Save on the same
                    // handler and transaction, so it commits or rolls back with the venue row. A
                    // new ConfInvoiceSetupClassModel is filled field by field from the venue's
                    // ConfInvoiceSetup, which must therefore be non-null. Two flags are derived
                    // rather than copied: ConfSummarisePackages and AccomSummarisePackages are
                    // true when the matching SummariseBy value is zero or more, so -1 gives false
                    // while 0 and 2 give true.
                    await ConfInvoiceSetupClass.Save(new ConfInvoiceSetupClassModel
                    {
                        SetupID = pVenueInfoModel.ConfInvoiceSetup.SetupID,
                        ConfDetailedDesc = pVenueInfoModel.ConfInvoiceSetup.ConfDetailedDesc,
                        AccomDetailedDesc = pVenueInfoModel.ConfInvoiceSetup.AccomDetailedDesc,
                        SummarisePOSTrans = pVenueInfoModel.ConfInvoiceSetup.SummarisePOSTrans,
                        ConfPackagesSummariseBy = pVenueInfoModel.ConfInvoiceSetup.ConfPackagesSummariseBy,
                        ConfPackagesExclLevy = pVenueInfoModel.ConfInvoiceSetup.ConfPackagesExclLevy,
                        AccomPackagesSummariseBy = pVenueInfoModel.ConfInvoiceSetup.AccomPackagesSummariseBy,
                        AccomPackagesExclLevy = pVenueInfoModel.ConfInvoiceSetup.AccomPackagesExclLevy,
                        ConfSummariseBy = pVenueInfoModel.ConfInvoiceSetup.ConfSummariseBy,
                        ConfDisplayInvoiceLineAs = pVenueInfoModel.ConfInvoiceSetup.ConfDisplayInvoiceLineAs,
                        ConfShowRateNameIfPackage = pVenueInfoModel.ConfInvoiceSetup.ConfShowRateNameIfPackage,
                        ConfCustomDescription = pVenueInfoModel.ConfInvoiceSetup.ConfCustomDescription,
                        AccomSummariseBy = pVenueInfoModel.ConfInvoiceSetup.AccomSummariseBy,
                        AccomDisplayInvoiceLineAs = pVenueInfoModel.ConfInvoiceSetup.AccomDisplayInvoiceLineAs,
                        AccomShowRateNameIfPackage = pVenueInfoModel.ConfInvoiceSetup.AccomShowRateNameIfPackage,
                        AccomCustomDescription = pVenueInfoModel.ConfInvoiceSetup.AccomCustomDescription,
                        NonAccomSummariseBy = pVenueInfoModel.ConfInvoiceSetup.NonAccomSummariseBy,
                        NonAccomDisplayInvoiceLineAs = pVenueInfoModel.ConfInvoiceSetup.NonAccomDisplayInvoiceLineAs,
                        NonAccomShowRateNameIfPackage = pVenueInfoModel.ConfInvoiceSetup.NonAccomShowRateNameIfPackage,
                        NonAccomCustomDescription = pVenueInfoModel.ConfInvoiceSetup.NonAccomCustomDescription,
                        PayExpSummariseBy = pVenueInfoModel.ConfInvoiceSetup.PayExpSummariseBy,
                        PayExpDisplayInvoiceLineAs = pVenueInfoModel.ConfInvoiceSetup.PayExpDisplayInvoiceLineAs,
                        PDFShowSummary = pVenueInfoModel.ConfInvoiceSetup.PDFShowSummary,
                        PDFShowSubTotal = pVenueInfoModel.ConfInvoiceSetup.PDFShowSubTotal,
                        PDFShowCustomHeader = pVenueInfoModel.ConfInvoiceSetup.PDFShowCustomHeader,
                        ConfSummarisePackages = pVenueInfoModel.ConfInvoiceSetup.ConfPackagesSummariseBy >= 0,
                        AccomSummarisePackages = pVenueInfoModel.ConfInvoiceSetup.AccomPackagesSummariseBy >= 0,
                        AccInvoicePerNight = pVenueInfoModel.ConfInvoiceSetup.AccInvoicePerNight,
                        ConfInvoicePerPerson = pVenueInfoModel.ConfInvoiceSetup.ConfInvoicePerPerson,
                        AccInvoicePerPerson = pVenueInfoModel.ConfInvoiceSetup.AccInvoicePerPerson,
                        ConfInvoiceGuestName = pVenueInfoModel.ConfInvoiceSetup.ConfInvoiceGuestName,
                        AccInvoiceGuestName = pVenueInfoModel.ConfInvoiceSetup.AccInvoiceGuestName,
                        ConfInvoiceShowRateNameAcc  = pVenueInfoModel.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc,
                        AccInvoiceShowRateNameAcc  = pVenueInfoModel.ConfInvoiceSetup.AccInvoiceShowRateNameAcc,
                        ConfInvoiceArrivalDepartDateCheck = pVenueInfoModel.ConfInvoiceSetup.ConfInvoiceArrivalDepartDateCheck,
                        AccInvoiceArrivalDepartDateCheck = pVenueInfoModel.ConfInvoiceSetup.AccInvoiceArrivalDepartDateCheck
                    }, false, DB, dbTran);

                    // SdlCache.ActiveVenue still holds the values loaded before this save, because
                    // it is reloaded only after the commit at the end of the method. The purge
                    // therefore runs only when MapByCategory changes from off to on. Old false
                    // with new true deletes. Old true with new true, or any change to off, deletes
                    // nothing.
                    if ((!SdlCache.ActiveVenue.MapByCategory) && (pVenueInfoModel.MapByCategory))
                    {
                        // Removes every mapping row that references a product or a purchase
                        // product; rows where both ProductID and Purchase_ProductID are NULL are
                        // kept. The statement has no venue filter.
                        SQLstr = "DELETE FROM SdlPastelMappings WHERE ((ProductID IS NOT NULL) OR (Purchase_ProductID IS NOT NULL))";
                        // Created on the same transaction, so the deleted mappings come back if a
                        // later step fails and the catch block rolls back.
                        DB.CreateCommand(SQLstr, dbTran);
                        // Run for its effect only; the number of deleted rows is not used.
                        await DB.ExecuteNonQuery();
                    }

                }

                // Runs when the contact database named on the model differs from the name
                // DBUtils.DatabaseName returns. In that case the two contact labels are also
                // written to the table whose name SdlCache.GetSharedTableName gives for SdVenues.
                if (pVenueInfoModel.ContactDatabaseName != DBUtils.DatabaseName())
                {
                    // Touches every row with VenueID above zero, not only the venue being saved.
                    // The labels are spliced in as text by DBUtils.SQLString with the same values
                    // and second argument as the ContactText1 and ContactText2 columns in the main
                    // statement.
                    SQLstr = "UPDATE " + SdlCache.GetSharedTableName("SdVenues")
                        + " SET ContactText1 = " + DBUtils.SQLString(pVenueInfoModel.ContactText1, false)
                        + ",ContactText2 = " + DBUtils.SQLString(pVenueInfoModel.ContactText2, false)
                        + " WHERE VenueID > 0";
                    // Part of the same transaction, so a failure here also undoes the venue row
                    // written above.
                    DB.CreateCommand(SQLstr, dbTran);
                    await DB.ExecuteNonQuery();
                }

                // Keeps the account record in step with the venue. The table name comes from
                // SdlCache.GetSharedTableName for SdAccounts, and the row is chosen by the model's
                // AccountID, appended as text. This runs even when the venue update changed no
                // row.
                SQLstr = "UPDATE "
                         + SdlCache.GetSharedTableName("SdAccounts")
                         + " SET Name = @Name,AccountNumber = @AccountNumber WHERE AccountID = " +
                         pVenueInfoModel.AccountID;
                // Name and AccountNumber are bound as parameters on this new command, so they are
                // added after CreateCommand.
                DB.CreateCommand(SQLstr, dbTran);
                // The name is first passed through Tables.SQLStringParm with the SdAccounts table
                // and Name column; it is the same source value as the venue's Name column.
                DB.AddParameter("@Name", DbType.String, await Tables.SQLStringParm("SdAccounts", "Name", pVenueInfoModel.Name, false), ParameterDirection.Input);
                // AccountNumber goes through DBUtils.SQLStringPar before binding; it is the same
                // value written to the AccountNumber column of SdVenues earlier.
                DB.AddParameter("@AccountNumber", DbType.String, DBUtils.SQLStringPar(pVenueInfoModel.AccountNumber, true), ParameterDirection.Input);
                // The affected row count is not checked. An AccountID with no matching row leaves
                // the rest of the save unchanged, and it still commits.
                await DB.ExecuteNonQuery();

                // Commit happens only after every statement above has run without throwing; none
                // of them is made permanent before this point.
                dbTran.Commit();
            }
            catch (Exception Ex)
            {
                // Logged as an SQLError under SdlCache.ActiveVenue's VenueID, which is the cached
                // venue's id and not necessarily the VenueID being saved.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SQLError, "", Ex);
                // ReSharper disable once UseNullPropagation
                if (dbTran != null)
                {
                    // Rollback is attempted only while the transaction still has a connection.
                    if (dbTran.Connection != null) dbTran.Rollback();
                }
                // Wraps the original exception as InnerException and names the VenueID in the
                // message. When any step in the try block fails, the caller therefore never
                // reaches the cache reload or the return below.
                throw new Exception ("Could not save Venue information for VenueID=" + pVenueInfoModel.VenueID, Ex);
            }
            finally
            {
                // ReSharper disable once UseNullPropagation
                if (dbTran != null) dbTran.Dispose();
                // ReSharper disable once UseNullPropagation
                if (DB != null) DB.Dispose();
            }

            // Reached only after a commit, since every failure path above throws, and it runs even
            // when Saved is false. With no venue cached, nothing is loaded.
            if (SdlCache.ActiveVenue != null)
            {
                // Replaces the cached venue with what Load returns for the saved VenueID, even if
                // a different venue was cached before. Later reads, including the MapByCategory
                // comparison on the next save, see that result.
                SdlCache.ActiveVenue = await Load(pVenueInfoModel.VenueID);
            }

            // Same instance the caller passed in. Saved reports whether the main UPDATE changed
            // exactly one row, and ManageRESGratuities may have been switched on by the check at
            // the start.
            return pVenueInfoModel;
        }
 }
}
