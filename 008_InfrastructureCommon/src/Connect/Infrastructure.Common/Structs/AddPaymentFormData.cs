/*
 * Groups everything an add-payment form needs for one reservation: the reservation in two models,
 * an income transaction, and the payment types, payment devices and currencies lists, plus a forex
 * date.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AddPaymentFormData
    {
        public SdhReservationModel BackEndReservation { get; set; }
        public StructuredReservationModel Reservation { get; set; }
        public SdhTransactionModel IncomeTran { get; set; }
        public List<SdlPaymentTypeModel> PaymentTypes { get; set; }
        /// <summary>
        /// Being a non-nullable DateTime, this reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime ForexDate { get; set; }
        public List<SdlPaymentDevicesModel> PaymentDevices { get; set; }
        public List<SdhCurrencyModel> Currencies { get; set; }
    }
}
