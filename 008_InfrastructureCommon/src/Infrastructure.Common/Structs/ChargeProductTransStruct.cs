/*
 * Parameters for charging an item: the quote, reservation, product, package, levy or expense type,
 * effective date, quantity, amount, occupancy, rate, storage area, category and payment type. The
 * Buyer fields carry buyer tax details as text and numeric codes, and the Tip fields name a user
 * and an account. As a struct with no constructor, any field left unset stays 0, false or null.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ChargeProductTransStruct
    {
        public int QuoteID { get; set; }

        public int ReservationID { get; set; }

        public int ProductID { get; set; }

        public int PackageID { get; set; }

        public int LevyID { get; set; }

        public int ExpenseTypeID { get; set; }

        public DateTime EffectiveDate { get; set; }

        public string Comments { get; set; }

        public int Quantity { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// The occupancy counts are short, so each holds at most 32767.
        /// </summary>
        public short Adults { get; set; }

        public short Child1 { get; set; }

        public short Child2 { get; set; }

        public short Child3 { get; set; }

        public int RateNameID { get; set; }

        public int StorageAreaID { get; set; }

        public bool IsMiniBarProduct { get; set; }

        public int CategoryID { get; set; }

        public bool IsMainCategory { get; set; }

        public int SubCategoryID { get; set; }

        public decimal AmountInclLevies { get; set; }

        public int PaymentTypeID { get; set; }

        public string BuyerRegName { get; set; }

        public string BuyerLPONumber { get; set; }

        public int BuyerTPINSource { get; set; }

        public string BuyerTPIN { get; set; }

        public string BuyerTaxAccName { get; set; }

        public string BuyerAddress { get; set; }

        public int BuyerInvoiceType { get; set; }

        public string BuyerProjectName { get; set; }
        public string BuyerCertificateNumber { get; set; }

        public int Tip_UserID { get; set; }
        public int Tip_AccountID { get; set; }

        public int BuyerType { get; set; }

        public int OriginalReservationID { get; set; }

        /// <summary>
        /// This is a float, unlike the decimal money fields, so the percentage may not be exact in
        /// binary.
        /// </summary>
        public float OwnerCommissionPerc { get; set; }
    }
}
