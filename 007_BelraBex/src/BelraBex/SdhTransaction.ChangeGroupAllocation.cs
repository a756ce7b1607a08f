/*
 * Switches a group reservation's billing between its master folio and its member reservations'
 * folios, moving transactions with TransferTrans. The shorter overload loads the group's
 * transactions and passes them to the full one. The group-level allocation is switched first. Then
 * each accommodation, package, accommodation-levy or channel-commission transaction that is not
 * invoiced, exported or a paid tip is moved or, for some channel comms, cancelled. When charging
 * back to reservations, commissions are then rechecked for each original reservation.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID)
        {
            // Both overloads therefore apply the same rules to the group's current transactions.
            var groupTrans = await GetResGroupTrans(pGroupResID);
            await ChangeGroupAllocation(pGroupResID, pChargeMaster, groupTrans, pActiveUserID);
        }

        /// <summary>
        /// Moves the group's transactions to the master folio (pChargeMaster=true) or back to their
        /// original reservation folios (pChargeMaster=false).
        /// 
        /// When charging the master, channel comm (Expense=2) transactions are cancelled unless
        /// SaveChannelComms reports that they are kept; kept ones move with the rest.
        /// 
        /// Afterwards, when charging the reservations, commissions on those reservations are checked
        /// via SdhCommission.CheckCommissionForReservation.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, List<SdhTransactionModel> pTransList, int pActiveUserID)
        {
            // A non-positive group ID does nothing, not even the group-level switch.
            if (pGroupResID <= 0) return;

            // The group record is switched before any transaction moves.
            await SdhGroupReservation.ChangeGroupAllocation(pGroupResID, pChargeMaster);

            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Transaction);

            if (pTransList != null)
            {
                // Lazily determined: null = not yet checked, then true/false after first expense trans
                bool? saveChannelComms = null;

                foreach (var TInfo in pTransList)
                {
                    // SaveChannelComms is called once, for the first channel-comm transaction met
                    // while charging the master. Its answer then decides the fate of every later
                    // channel-comm transaction in the list.
                    if (saveChannelComms == null && pChargeMaster &&
                        TInfo.ExpenseTypeID > 0 && TInfo.ExpenseTypeID == 2)
                    {
                        bool hasHeader = await SaveChannelComms(TInfo);
                        saveChannelComms = hasHeader;
                    }

                    // A levy moves with its source transaction when that source is an accommodation product.
                    bool isAccomLevy = false;
                    if (TInfo.LevyID > 0)
                    {
                        // The source is searched for only in the given list. A levy whose source
                        // is not in that list is not treated as an accommodation levy.
                        foreach (var sourceTran in pTransList)
                        {
                            if (TInfo.LevySource_TransactionID == sourceTran.TransactionID)
                            {
                                if (sourceTran.ProductID > 0 && !SdhProduct.IsNonAccommodation(sourceTran.ProductID))
                                    isAccomLevy = true;
                                break;
                            }
                        }
                    }

                    bool isExpenseTrans = TInfo.ExpenseTypeID > 0 && 2 == TInfo.ExpenseTypeID;
                    // Only accommodation products, packages, levies on accommodation and channel
                    // comms are moved. Other charges stay where they are.
                    if (isAccomLevy || TInfo.PackageID > 0 || isExpenseTrans ||
                        (TInfo.ProductID > 0 && !SdhProduct.IsNonAccommodation(TInfo.ProductID)))
                    {
                        if (tran.PaymentTypeID > 0 && tran.PaymentTypeID == 12)
                        {
                            var tran2 = await SdhTransaction.Load(tran.TransactionID);
                            if (tran2.BPayRefundID > 0)
                                continue;
                        }

                        // Invoiced, exported or tip-paid transactions are left untouched in both
                        // directions.
                        if (tran.PaymentTypeID != 30 && !IsInvoiced(TInfo.TransactionID) && !TInfo.TipPaid && !await IsExported(TInfo.TransactionID))
                        {
                            if (pChargeMaster)
                            {
                                if (TInfo.ExpenseTypeID > 0 && TInfo.ExpenseTypeID == 2)
                                {
                                    // Channel comms are cancelled rather than moved when
                                    // SaveChannelComms returned false.
                                    if (!saveChannelComms.HasValue || !saveChannelComms.Value)
                                    {
                                        await SdhTransaction.CancelTransaction(TInfo, "Group allocation changed", pActiveUserID);
                                        continue;
                                    }
                                }

                                // A transaction already on the master folio has nothing to move.
                                if (TInfo.ReservationID != pGroupResID)
                                    await SdhTransaction.TransferTrans(TInfo.TransactionID, pGroupResID, pActiveUserID);
                            }
                            else
                            {
                                // A transaction goes back only when it has a different original
                                // reservation, so charges that started on the group stay on the
                                // master.
                                if (TInfo.OriginalReservationID > 0 && TInfo.OriginalReservationID != pGroupResID)
                                    await SdhTransaction.TransferTrans(TInfo.TransactionID, TInfo.OriginalReservationID, pActiveUserID);
                            }
                        }
                    }
                }

                // When trans were moved to reservation folios (pChargeMaster=false), commissions on those
                // reservations are checked again.
                var reservationsToCheck = pTransList.Select(T => T.OriginalReservationID).Where(ID => !pChargeMaster && ID != pGroupResID).Distinct().ToList();
                // The list is empty when charging the master, because the filter then rejects
                // every ID. Otherwise it covers every transaction's original reservation other
                // than the group, whether that transaction moved or not.
                foreach (var resID in reservationsToCheck)
                {
                    await SdhCommission.CheckCommissionForReservation(resID, pActiveUserID);
                }
            }
        }

        public static async Task UpdateBalances(List<int> pReservationIDs)
        {
            foreach (var resID in pReservationIDs)
            {
                decimal pTempBalance = 0, pTotalBalance = 0;
                // Balances are recomputed per reservation, and the temporary and total balances
                // reported back are discarded.
                SdhTransaction.UpdateBalances(resID, ref pTempBalance, ref pTotalBalance);
            }
        }
    }
}
