using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;
using Infrastructure.Common.Structs;
using Wrapper;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        ///Not used
        ///<para>Not used</para>
        /// </summary>
        /// <param name="pGroupResID">Not used.</param>
        /// <returns>The calculated guest balance.</returns>
        public static decimal CalcBalanceGuestOnGroup(int pGroupResID)
        {
            decimal guestBalance = 0;
            decimal accBalance = 0;

            if (pGroupResID <= 0)
                return decimal.Zero;

            calcReservationBalance(pGroupResID, ref guestBalance, ref accBalance, true, false);

            return guestBalance;
        }
        /// <summary>
        ///Not used
        ///<para>Not used</para>
        /// </summary>
        /// <param name="pGroupResID">Not used.</param>
        /// <returns>The calculated account balance.</returns>
        public static decimal CalcBalanceCompanyOnGroup(int pGroupResID)
        {
            decimal guestBalance = 0;
            decimal accBalance = 0;

            if (pGroupResID <= 0)
                return decimal.Zero;

            calcReservationBalance(pGroupResID, ref guestBalance, ref accBalance, true, false);

            return accBalance;
        }
        /// <summary>
        ///Calculates the balance for <paramref name="pResID"/>.
        ///<para>Calculates the balance for <paramref name="pResID"/>.</para>
        /// </summary>
        /// <param name="pResID">The <see cref="ReservationID"/> to calculate the balance for.</param>
        /// <returns>The calculated balance.</returns>
        public static decimal CalcReservationBalance(int pResID)
        {
            if (pResID <= 0)
                return decimal.Zero;

            decimal retVal = 0;
            decimal accBalance = 0;
            calcReservationBalance(pResID, ref retVal, ref accBalance, false, false);

            return retVal + accBalance;
        }

        /// <summary>
        ///Calculates the balance for <paramref name="pResID"/>, <paramref name="pContactID"/> and <paramref name="pAccountID"/>.
        ///<para>Calculates the balance for <paramref name="pResID"/>, <paramref name="pContactID"/> and <paramref name="pAccountID"/>.</para>
        /// </summary>
        /// <param name="pResID">The <see cref="ReservationID"/> to calculate the balance for.</param>
        /// <param name="pContactID">The <see cref="ContactID"/> to calculate the balance for.</param>
        /// <param name="pAccountID">The <see cref="AccountID"/> to calculate the balance for.</param>
        /// <param name="pReturnContactBalance">Indicated whether the guest balance should be returned. If <c>false</c> the account balance is returned.</param>
        /// <returns>The calculated balance.</returns>
        public static decimal CalcReservationContactAccountBalance(int pResID, int pContactID, int pAccountID = -1, bool pReturnContactBalance = true)
        {
            if (pResID <= 0 || (pContactID <= 0 && pAccountID <= 0))
                return decimal.Zero;

            decimal retVal = 0;
            decimal accBalance = 0;
            calcReservationBalance(pResID, ref retVal, ref accBalance, false, false, pContactID, pAccountID);

            if (pReturnContactBalance)
                return retVal;
            return accBalance;
        }
        /// <summary>
        ///Gets a <c>List</c> of the <see cref="SdhTransactionModel"/>s on <paramref name="pReservationID"/>.
        ///<para>Gets a <c>List</c> of the <see cref="SdhTransactionModel"/>s on <paramref name="pReservationID"/>.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to get the <c>List</c> for.</param>
        /// <param name="pIsGroup">Indicated whether the transactions are group transactions.</param>
        /// <returns>A <c>List</c> of <see cref="SdhTransactionModel"/>s on <paramref name="pReservationID"/>.</returns>
        public static async Task<List<SdhTransactionModel>> GetReservationGroupTransactions(int pReservationID, bool pIsGroup)
        {
            List<SdhTransactionModel> ret = null;

            try
            {
                ret = await GetResGroupTrans(pReservationID, pIsGroup, false, null, null);

                //Null to empty list
                ret = ret ?? new List<SdhTransactionModel>();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw;
            }

            return ret;
        }
        public static async Task<string> GetReservationRatePrice(int pResID, string ActiveTerminalID)
        {
            string ret = string.Empty;

            if (pResID <= 0)
                return ret;

            SdhReservationModel res = await SdhReservation.Load(pResID);
            var T4U = new SdhTransactionGenerate(ActiveTerminalID);
            res.RateTotal = await T4U.GetReservationRateAmount(res);

            decimal lRateAmount = res.RateTotal;
            if (res.GroupReservationFolio > 0 && res.ReservationID == res.GroupReservationFolio && res.ChargeMaster)
            {
                //Get Rate amount for every room in group that has been linked
                lRateAmount = await SdhTransactionGenerate.GetGroupRateAmount(res.ReservationID);
            }

            String contactName = "No contact specified";

            if (res.AgentID > 0)
                contactName = await GarletorAccount.GetName(res.AgentID);
            else if (res.ContactID > 0)
                contactName = SdlContact.ContactDisplayName(await SdlContact.getContact(res.ContactID));

            ret = contactName + " : " + SdlCache.ActiveVenue.CurrencySymbol + " " + lRateAmount.ToString("0.00");

            return ret;
        }
        /// <summary>
        ///Calculates the balance for <paramref name="pReservationID"/>.
        ///<para>Calculates the balance for <paramref name="pReservationID"/>.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the balance for.</param>
        /// <param name="pGuestBalance">The variable to hold the calculated guest balance.</param>
        /// <param name="pAccountBalance">The variable to hold the calculated account balance.</param>
        /// <param name="pIsGroup">Indicated whether the transactions are group transactions.</param>
        /// <param name="DB">The <see cref="IDatabase"/> object to use when executing duplicate commands (or share transactions.)</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static void CalcReservationBalance(int pReservationID, ref decimal pGuestBalance, ref decimal pAccountBalance,
            bool pIsGroup = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            calcReservationBalance(pReservationID, ref pGuestBalance, ref pAccountBalance, pIsGroup, false, DB: DB, pDBTran: pDBTran);
        }
        /// <summary>
        ///Calculates the balance for <paramref name="pReservationID"/>.
        ///<para>Calculates the balance for <paramref name="pReservationID"/>.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the balance for.</param>
        /// <param name="pisEntireGroup">Indicated whether the whole group has to be considered.</param>
        public static ReservationBalances CalcReservationBalances(int pReservationID, bool pisEntireGroup = false)
        {
            decimal guestBalance = 0;
            decimal accBalance = 0;
            calcReservationBalance(pReservationID, ref guestBalance, ref accBalance, pisEntireGroup, false);

            return new ReservationBalances
            {
                GuestBalance = guestBalance,
                AccountBalance = accBalance,
                TotalBalance = guestBalance + accBalance
            };
        }
        /// <summary>
        /// Calculates the balance for reservation via conference pReservationID.
        /// </summary>
        /// <param name="pReservationID">The pReservationID.</param>
        /// <param name="pGuestBalance">The pGuestBalance.</param>
        /// <param name="pAccountBalance">The pAccountBalance.</param>
        public static void CalcReservationBalanceOnConf(int pReservationID, ref decimal pGuestBalance, ref decimal pAccountBalance)
        {
            calcReservationBalance(pReservationID, ref pGuestBalance, ref pAccountBalance, false, true);
        }
        /// <summary>
        ///Calculates the balance for <paramref name="pReservationID"/>.
        ///<para>Calculates the balance for <paramref name="pReservationID"/>.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the balance for.</param>
        /// <param name="pGuestBalance">The variable to hold the calculated guest balance.</param>
        /// <param name="pAccountBalance">The variable to hold the calculated account balance.</param>
        /// <param name="isGroup">Indicated whether the transactions are group transactions.</param>
        /// <param name="isConf">Indicated whether the transactions are conference transactions.</param>
        /// <param name="pContactID">The <see cref="ContactID"/> to calculate the balance for.</param>
        /// <param name="pAccountID">The <see cref="AccountID"/> to calculate the balance for.</param>
        /// <param name="DB">The <see cref="IDatabase"/> object to use when executing duplicate commands (or share transactions.)</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        private static void calcReservationBalance(int pReservationID, ref decimal pGuestBalance, ref decimal pAccountBalance,
            bool isGroup, bool isConf, int pContactID = -1, int pAccountID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            pGuestBalance = 0;
            pAccountBalance = 0;

            if (pReservationID <= 0)
                return;

            bool disposeDB = DB == null;
            try
            {
                decimal lCustomerDebtorAmount = SdhDebtor.GetDebtorAlloctions(pReservationID, DB, pDBTran).Result;

                string lGuestPart = "SELECT ROUND(SUM(SdTransactions.Amount), 2) FROM SdTransactions WITH (NOLOCK)";
                lGuestPart += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID";

                if (isConf)
                    lGuestPart += " WHERE SdReservations.Conf_ReservationID=" + pReservationID.ToString() + " AND (IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + ")";
                else if (isGroup)
                    lGuestPart += " WHERE SdReservations.Group_ReservationID=" + pReservationID.ToString();
                else
                    lGuestPart += " WHERE SdTransactions.ReservationID=" + pReservationID.ToString();

                lGuestPart += " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.AccountID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL";
                if (pContactID > 0)
                    lGuestPart += " AND SdTransactions.ContactID=" + pContactID.ToString();

                string lAccPart = "SELECT SUM(ROUND(SdTransactions.Amount,2)) FROM SdTransactions WITH (NOLOCK)";
                lAccPart += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID";

                if (isConf)
                    lAccPart += " WHERE SdReservations.Conf_ReservationID=" + pReservationID.ToString() + " AND (IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + ")";
                else if (isGroup)
                    lAccPart += " WHERE SdReservations.Group_ReservationID=" + pReservationID.ToString();
                else
                    lAccPart += " WHERE SdTransactions.ReservationID=" + pReservationID.ToString();

                lAccPart += " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID=" + DBUtils.SQLSetIdStr(pAccountID) : "SdTransactions.AccountID IS NOT NULL") + " AND SdTransactions.Cancel_TransactionID IS NULL";

                string lSQL = "SELECT (" + lGuestPart + ") AS resBalance,(" + lAccPart + ") AS accBalance" +
                    " FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=" + pReservationID.ToString();

                if (disposeDB)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(lSQL, pDBTran);
                DB.SetCommandTimeout(0);
                using (DbDataReader lSQLdta = DB.ExecuteReader(true).Result)
                {
                    if (lSQLdta.Read())
                    {
                        pGuestBalance = DB.SQLGetDecimal(lSQLdta, 0).Result;
                        pAccountBalance = DB.SQLGetDecimal(lSQLdta, 1).Result;
                    }
                }

                pAccountBalance = pAccountBalance + lCustomerDebtorAmount;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Could not calculate balance", ex);
            }
            finally
            {
                if (disposeDB && DB != null)
                    DB.Dispose();
            }
        }
        /// <summary>
        ///Calculates the charges for a reservation.
        ///<para>Calculates the charges for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the charges for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcChargesOnReservation(int pReservationID, bool pAll)
        {
            if (pReservationID <= 0)
                return decimal.Zero;

            try
            {
                string sql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString() +
                    " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL AND (ProductID IS NOT NULL OR LevyID IS NOT NULL)";

                if (!pAll)
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    object retObj = await DB.ExecuteScalar();

                    if (retObj != null && retObj != DBNull.Value)
                        return ((decimal)retObj);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Calculates the difference in balance amount changes due to stay length extensions or cutbacks
        /// </summary>
        /// <param name="pRes">The SdhReservationModel model</param> 
        /// <param name="pOldDateDepart">The old departure date</param> 
        /// <returns>The new balance</returns>
        public static async Task<decimal> CalcStayChangeNewAmount(SdhReservationModel pRes, DateTime pOldDateDepart)
        {
            decimal balAmount = decimal.Zero;

            if (pRes.ReservationID <= 0)
                return decimal.Zero;

            try
            {
                //re-calculate
                //get tariff charge for ongoing stay
                SdhTransactionGenerate t4u = new SdhTransactionGenerate();
                List<SdhTransactionModel> trans = await t4u.ChargeReservation(pRes, false, pRes.RateNameID, -1, true, true, false);

                //get tariff charge but don't charge if not ready to charge (pay-per-night rates etc.)
                for (int i = 0; i < trans.Count; i++)
                {
                    if (trans[i].ProductID > 0)
                        if (trans[i].PackageID > 0 || SdhProduct.IsAccommodation(trans[i].ProductID))
                            balAmount += trans[i].Amount * trans[i].Quantity;

                    if (trans[i].LevyID > 0)
                        balAmount += trans[i].Amount * trans[i].Quantity; //add levies
                }

                //track stay discounted charges if applicable
                string policyWhereString = string.Empty;
                string policySelectString = string.Empty;
                List<string> policyNames = new List<string>();

                //1.  Get Policy for apply stay discounted charges
                //find future fee policies we have for the day and reduce proportionally if staying less
                int lChannelPropertiesID = await new CommunicationWrapper(APIs.Channel).GetAsync<int>("/ChannelProperty/GetChannelPropertyID?pChannelID" + pRes.ChannelID.ToString() +
                    "&pVenueID" + SdlCache.ActiveVenue.VenueID.ToString() + "&pHotelCode" + string.Empty + "&pProductTypeID" + SdhProduct.GetProductTypeID(pRes.ProductID).ToString());

                if (lChannelPropertiesID > 0)
                {

                    List<SdlFeePoliciesModel> fp = await GarletorFeePolicies.LoadAll(lChannelPropertiesID);

                    if (!SdlCache.ListIsNullOrEmpty(fp))
                    {
                        int lStayDaysChange = (pRes.DateDeparture - pOldDateDepart).Days;

                        for (int j = 0; j < fp.Count; j++)
                        {
                            if (fp[j].Type.ToLower() == "inclusive")
                            {
                                switch (fp[j].ChargeFrequency.ToLower())
                                {
                                    case "per person per night":
                                    case "per room per night":
                                        if (!string.IsNullOrEmpty(policyWhereString))
                                            policyWhereString += " , ";
                                        policyWhereString += "@Policy" + policyNames.Count.ToString();
                                        policyNames.Add(fp[j].Name);
                                        break;
                                    case "per person per stay":
                                    case "per stay":
                                        string lPolicyParam = "@Policy" + policyNames.Count.ToString();
                                        policyNames.Add(fp[j].Name);
                                        if (!string.IsNullOrEmpty(policyWhereString))
                                            policyWhereString += " , ";
                                        policyWhereString += lPolicyParam;
                                        if (lStayDaysChange <= 0)
                                        {
                                            if (!string.IsNullOrEmpty(policySelectString))
                                                policySelectString += " , ";
                                            policySelectString += lPolicyParam;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                //is pay-per-stay or per person per stay products to reduce in tariff charge, apply stay discounted fee in tariff charge
                //2. Work out any reductions (apply only if reduction in stay and first night, do not apply for any other new future dates)
                int lOldNumNights = (pOldDateDepart - pRes.DateArrival).Days;
                int lNumNights = (pRes.DateDeparture - pRes.DateArrival).Days;

                string rateAmtGet = "Amount";
                if (!string.IsNullOrEmpty(policySelectString) && lNumNights < lOldNumNights && lOldNumNights != 0) //if shortening stay, apply stay proportional fee
                    rateAmtGet = "(CASE WHEN (SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.Name IN (" + policySelectString + "))) THEN ((Amount*" + (Convert.ToDecimal(lNumNights) / Convert.ToDecimal(lOldNumNights)).ToString() + ")) ELSE (Amount) END)";

                //get Guest tariff charges
                //3.  no need to reduce, tariff charge was not made in the first place due to not ready on arrival...use the reduced stay value normally (unless we found reduction in policy charges to apply in #6
                //NOTE: This function only caters for stays for guests with certain stay discounting (or per person per stay etc.) policies defined for the chain...futher works needed here if the issue is to be revisited more precisely
                string sql = "SELECT (" + rateAmtGet + "),DateEffective,ProductID,LevyID FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pRes.ReservationID.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL AND " +
                    //Get tariffs made on next day(X, X+1 etc..) or take advantages of any stay discount or unique fee in policy for room as it's only incurred once (stays are reduced only and no check on 'DayUseOnly' or 'SelectableOnConfirmation')
                    "((ProductID IS NOT NULL AND ((Package_RateNameID IS NOT NULL) OR ((SELECT SdlProductTypes.ProductTypeType FROM SdlProducts WITH (NOLOCK) INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID WHERE SdlProducts.ProductID = SdTransactions.ProductID) = " + 0.ToString() + ")" + (string.IsNullOrEmpty(policyWhereString) ? "" : " OR (SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.Name IN (" + policyWhereString + ")))") + ")) " +
                    "OR ((SdTransactions.LevyID IS NOT NULL) AND (SdTransactions.LevyID IN (SELECT X.LevyID FROM SxRateNameLevy X WITH (NOLOCK) WHERE X.LevyRateType <> " + ((int)SxLevyRateType.PayPerStay).ToString() + " AND X.RateNameID = ISNULL(SdTransactions.RateNameID,SdTransactions.Package_RateNameID))))) " +
                    "AND SdTransactions.DateEffective >= @Arrival AND SdTransactions.DateEffective < @Depart;";

                DateTime lDateArrival = pRes.DateArrival;
                DateTime lDateDepart = pRes.DateDeparture;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@Arrival", DbType.DateTime, lDateArrival, ParameterDirection.Input);
                    DB.AddParameter("@Depart", DbType.DateTime, lDateDepart, ParameterDirection.Input);
                    for (int k = 0; k < policyNames.Count; k++)
                        DB.AddParameter("@Policy" + k.ToString(), DbType.String, policyNames[k], ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            //skip any affected transactions as they're already considered above for the new stay lengths
                            if (!SdlCache.ListIsNullOrEmpty(trans))
                            {
                                DateTime lDateEffective = await DB.SQLGetDateTime(SQLdta, 1);
                                bool doContinue = false;

                                for (int i = 0; i < trans.Count; i++)
                                {
                                    if (trans[i].DateEffective == lDateEffective)
                                    {
                                        if (trans[i].ProductID > 0 && await DB.SQLGetId(SQLdta, 2) == trans[i].ProductID)
                                        {
                                            doContinue = true;
                                            break;
                                        }
                                        if (trans[i].LevyID > 0 && await DB.SQLGetId(SQLdta, 3) == trans[i].LevyID)
                                        {
                                            doContinue = true;
                                            break;
                                        }
                                    }
                                }

                                if (doContinue)
                                    continue;
                            }

                            balAmount += await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }

                if (pRes.CurrencyNumber > decimal.Zero && pRes.CurrencyNumber != SdlCache.ActiveVenue.CurrencyNumber)
                {
                    foreach (SdhCurrencyModel cur in SdlCache.Currencies)
                    {
                        if (cur.CurrencyNumber == pRes.CurrencyNumber)
                        {
                            balAmount *= cur.ExchangeRate;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }
            return balAmount;
        }
        /// <summary>
        ///Calculates the payments for a reservation.
        ///<para>Calculates the payments for a reservation.</para>
        /// </summary>
        /// <param name="reservationID">The <see cref="ReservationID"/> to calculate the payments for.</param>
        /// <param name="all">Indicated whether all transactions should be considered.</param>
        /// <param name="pInternetCCOnly">Indicated whether only internet credit card transaction should be considered. Overwrites <paramref name="all"/>.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcPaymentsOnReservation(int reservationID, bool all, bool pInternetCCOnly)
        {
            if (reservationID <= 0)
                return decimal.Zero;

            try
            {
                string sql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + reservationID.ToString() +
                    " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL" +
                    " AND (" + (!pInternetCCOnly ? "(PaymentTypeID<>" + ((int)PaymentTypeNumber.InternetCC).ToString() + ") OR " : "") +
                    "((PaymentTypeID=" + ((int)PaymentTypeNumber.InternetCC).ToString() + ") AND (Amount < 0)))" +
                    " AND PaymentTypeID IS NOT NULL";

                if (!all)
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    object retObj = await DB.ExecuteScalar();

                    if (retObj != null && retObj != DBNull.Value)
                        return ((decimal)retObj);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }

            return decimal.Zero;
        }

        public static async Task<bool> MustRefundReservation(int pReservationID, bool pForAccount)
        {
            if (pReservationID <= 0)
                return false;

            decimal balAmount = decimal.Zero;

            try
            {
                string sql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
                           + " AND Cancel_TransactionID IS NULL AND (((PaymentTypeID IS NOT NULL) AND (PaymentTypeID<>" + ((int)PaymentTypeNumber.InternetCC).ToString() + "))"
                           + " OR ((PaymentTypeID=" + ((int)PaymentTypeNumber.InternetCC).ToString() + ") AND (Amount < 0)))"
                           + " AND (((ReservationID = " + pReservationID.ToString() + ") AND ((SELECT R.IsConference FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = " + pReservationID.ToString() + ") = 0))"
                           + " OR ((Conf_ReservationID = " + pReservationID.ToString() + ") AND ((SELECT R.IsConference FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = " + pReservationID.ToString() + ") = 1)))";

                if (pForAccount)
                    sql += " AND AccountID IS NOT NULL";
                else
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    object retObj = await DB.ExecuteScalar();

                    if (retObj != null && retObj != DBNull.Value)
                        balAmount = (decimal)retObj;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }

            return (balAmount < decimal.Zero ? true : false);
        }

        /// <summary>
        ///Calculates the expenses for a reservation.
        ///<para>Calculates the expenses for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the expenses for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcExpensesOnReservation(int pReservationID, bool pAll)
        {
            if (pReservationID <= 0)
                return decimal.Zero;

            try
            {
                string sql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString() +
                    " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL" +
                    " AND ExpenseTypeID IS NOT NULL";

                if (!pAll)
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    object retObj = await DB.ExecuteScalar();

                    if (retObj != null && retObj != DBNull.Value)
                        return ((decimal)retObj);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }

            return decimal.Zero;
        }
        /// <summary>
        ///Calculates the total tax on all charges for a reservation.
        ///<para>Calculates the total tax on all charges for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the total tax on charges for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcTotalTaxOnCharges(int pReservationID, bool pAll)
        {
            return await calcTotalTax(pReservationID, pAll, "AND (ProductID IS NOT NULL OR LevyID IS NOT NULL)");
        }
        /// <summary>
        ///Calculates the total tax on all payments for a reservation.
        ///<para>Calculates the total tax on all payments for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the total tax on payments for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcTotalTaxOnPayments(int pReservationID, bool pAll)
        {
            return await calcTotalTax(pReservationID, pAll, "AND PaymentTypeID IS NOT NULL");
        }
        /// <summary>
        ///Calculates the total tax on all expenses for a reservation.
        ///<para>Calculates the total tax on all expenses for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the total tax on expenses for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcTotalTaxOnExpenses(int pReservationID, bool pAll)
        {
            return await calcTotalTax(pReservationID, pAll, "AND ExpenseTypeID IS NOT NULL");
        }
        /// <summary>
        ///Calculates the total tax on all transactions for a reservation.
        ///<para>Calculates the total tax on all transactions for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the total tax on transactions for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcTotalTaxOnReservation(int pReservationID, bool pAll)
        {
            return await calcTotalTax(pReservationID, pAll, "");
        }
        /// <summary>
        ///Calculates the total tax for a reservation.
        ///<para>Calculates the total tax for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the total tax on transactions for.</param>
        /// <param name="pAll">Indicated whether all transactions should be considered.</param>
        /// <param name="pStr">An <example>AND ExpenseTypeID IS NOT NULL</example> string to add to the sql query.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        private static async Task<decimal> calcTotalTax(int pReservationID, bool pAll, string pStr)
        {
            if (pReservationID <= 0)
                return decimal.Zero;

            decimal totalTaxAmount = (decimal)0;

            try
            {
                string sql = "SELECT SUM(Tax1) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL";
                if (pStr.Trim().Length > 0)
                    sql += " " + pStr;

                if (!pAll)
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                            totalTaxAmount += (await SQLdta.IsDBNullAsync(0) ? decimal.Zero : SQLdta.GetDecimal(0));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate taxes", ex);
            }

            return totalTaxAmount;
        }
        /// <summary>
        ///Calculates the deposits for a reservation.
        ///<para>Calculates the deposits for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to calculate the deposits for.</param>
        /// <param name="pContactID">The <see cref="ContactID"/> to calculate the deposits for.</param>
        /// <param name="pAccountID">The <see cref="AccountID"/> to calculate the deposits for.</param>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<decimal> CalcDepositsOnReservation(int pReservationID, int pContactID, int pAccountID)
        {
            if (pReservationID <= 0)
                return decimal.Zero;

            try
            {
                string sql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString() +
                    " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND Cancel_TransactionID IS NULL" +
                    " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + " > " + DBUtils.SQLSetDateNoTimeStr("BankDate") + " AND PaymentTypeID IS NOT NULL";

                if (pContactID > 0)
                    sql += " AND ContactID=" + pContactID.ToString();
                else
                    sql += " AND ContactID IS NULL";

                if (pAccountID > 0)
                    sql += " AND AccountID=" + pAccountID.ToString();
                else
                    sql += " AND AccountID IS NULL";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    object retObj = await DB.ExecuteScalar();

                    if (retObj != null && retObj != DBNull.Value)
                        return ((decimal)retObj);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate balance", ex);
            }

            return decimal.Zero;
        }
        /// <summary>
        ///Cancels all transactions for a reservation.
        ///<para>Cancels all transactions for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to cancel the transactions for.</param>
        /// <param name="pIsGroup">Indicates whether the transactions are for a group reservation.</param>
        /// <param name="pReason">The reason the transactions are cancelled. This will be logged to indicate the reason.</param>
        /// <param name="pActiveUserID">The primary key of the <see cref="SdlUserModel"/> that is executing the operation.</param>
        /// <param name="pIsCancellation">Indicates that transaction action is cancellation related and should not validate "IsClosed"</param>
        public static async Task<bool> CancelAllTransactions(int pReservationID, bool pIsGroup, string pReason, int pActiveUserID, bool pIsCancellation = true)
        {
            return await CancelAllTransactions(pReservationID, pIsGroup, pReason, false, pActiveUserID, pIsCancellation);
        }
        /// <summary>
        ///Cancels all transactions for a reservation.
        ///<para>Cancels all transactions for a reservation.</para>
        /// </summary>
        /// <param name="pReservationID">The <see cref="ReservationID"/> to cancel the transactions for.</param>
        /// <param name="pIsGroup">Indicates whether the transactions are for a group reservation.</param>
        /// <param name="pReason">The reason the transactions are cancelled. This will be logged to indicate the reason.</param>
        /// <param name="pCancelInvoice">Indicates whether the invoice should be cancelled if the transactions are on an invoice.</param>
        /// <param name="pActiveUserID">The primary key of the <see cref="SdlUserModel"/> that is executing the operation.</param>
        /// <param name="pIsCancellation">Indicates that transaction action is cancellation related and should not validate "IsClosed"</param>
        /// <param name="DB">The <see cref="IDatabase"/> object to use when executing duplicate commands (or share transactions.)</param>
        /// <param name="pDBTran">The <see cref="SqlTransaction"/> to use when executing commands.</param>
        /// <exception cref="ArgumentException">If the <paramref name="pCancelInvoice"/> parameter is <c>true</c> and the <paramref name="pDBTran"/> is not <c>null</c>.</exception>
        /// <exception cref="Exception">If there where any unhandled exceptions.</exception>
        public static async Task<bool> CancelAllTransactions(int pReservationID, bool pIsGroup, string pReason, bool pCancelInvoice, int pActiveUserID,
            bool pIsCancellation, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            #region Validation
            if (pCancelInvoice && pDBTran != null)
                throw new ArgumentException("pCancelInvoice cannot be used inside a DB transaction - call VoidCancellationInvoices before the transaction instead", "pCancelInvoice");

            #endregion

            if (pReservationID <= 0)
                return false;

            string whereClause = getCancelAllWhereClause(pReservationID, pIsCancellation);
            var batch = new TransactionEditBatch();

            try
            {
                //See if any of the transactions are on any invoice
                List<SdhTransactionModel> lTranList = await SdhTransaction.LoadTransactions(whereClause, 0, null, DB, pDBTran);
                SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);

                if (lTranList != null)
                {
                    System.Collections.Generic.HashSet<int> invoicedTranIDs = new System.Collections.Generic.HashSet<int>(await IsAllOnInvoice(lTranList.Select(T => T.TransactionID).ToList()));

                    foreach (SdhTransactionModel tran in lTranList)
                    {
                        if (invoicedTranIDs.Contains(tran.TransactionID))
                        {
                            if (!pCancelInvoice)
                                continue;

                            int lInvoiceID;
                            if (IsOnInvoice(tran.TransactionID, out lInvoiceID))
                            {
                                if (!SdhInvoice.VoidInvoice(ref inv, lInvoiceID, pReason, pActiveUserID, true))
                                    continue;

                                await SdhTransaction.CancelTransaction(tran, pReason, pActiveUserID);
                                continue;
                            }
                        }

                        await cancelTransaction(tran, pReason, false, pActiveUserID, false, -1, false, DB, pDBTran, batch);
                    }
                }

                updateBatchBalances(batch, DB, pDBTran);
            }
            catch (Exception ex)
            {
                if (pDBTran == null)
                    updateBatchBalances(batch, DB, pDBTran);

                throw new Exception("Could not cancel transactions", ex);
            }

            return true;
        }
        /// <summary>
        /// Called to update the balances on required reservations as result from using TransactionEditBatch.
        /// </summary>
        /// <param name="pBatch">The TransactionEditBatch</param>
        /// <param name="DB">The DB object</param>
        /// <param name="pDBTran">The DBTran transaction object.</param>
        private static void updateBatchBalances(TransactionEditBatch pBatch, IDatabase DB, DbTransaction pDBTran)
        {
            foreach (int resID in pBatch.AffectedReservationIDs)
                UpdateBalances(resID, DB, pDBTran);
        }
    }
}
