/*
 * Value types for interface transactions and lookups: POS and TEL transaction rows with posting
 * state, a wrapper pairing a POS row list with a checkbox flag, rate names, rate-name levy links
 * and POS accounts.
 */
using System;
using System.Collections.Generic;


namespace Infrastructure.Common.Structs
{
    public struct POSInterfaceStruct
    {
        public DateTime DateEffective { get; set; }
        public int ReservationID { get; set; }
        public string PostedToStr { get; set; }
        public string From { get; set; }
        public int AccountID { get; set; }
        public string Comments { get; set; }
        public decimal Amount { get; set; }
        public string PosName { get; set; }
        /// <summary>
        /// IsPosted and PosTransactionID are set independently, and an unassigned PosTransactionID
        /// is 0.
        /// </summary>
        public bool IsPosted { get; set; }
        public int PosTransactionID { get; set; }
        public int Tag { get; set; }
    }

    public struct POSInterfaceStructWrapper
    {
        public bool DisplayUnpostedTransCheckBox { get; set; }
        /// <summary>
        /// This list is null until assigned, and copying the wrapper shares it.
        /// </summary>
        public List<POSInterfaceStruct> Trans { get; set; }

    }

    /// <summary>
    /// This has the same members as POSInterfaceStruct, but the two are distinct types, so one
    /// cannot be assigned to the other without copying each field.
    /// </summary>
    public struct TELInterfaceStruct
    {
        public DateTime DateEffective { get; set; }
        public int ReservationID { get; set; }
        public string PostedToStr { get; set; }
        public string From { get; set; }
        public int AccountID { get; set; }
        public string Comments { get; set; }
        public decimal Amount { get; set; }
        public string PosName { get; set; }
        public bool IsPosted { get; set; }
        public int PosTransactionID { get; set; }
        public int Tag { get; set; }
    }

    public struct PosRateNames
    {
        public int RateNameID { get; set; }
        public string RateName { get; set; }
    }

    /// <summary>
    /// One link between a rate name and a levy, identified by LinkID. LevyRateType is a plain int,
    /// the same type as RateLevyInfo.mLevyRateType.
    /// </summary>
    public struct RateNameLevyInfo
    {
        public int LinkID { get; set; }
        public int RateNameID { get; set; }
        public int LevyID { get; set; }
        public int LevyRateType { get; set; }
    }

    public struct PosAccount
    {
        public int AccountID { get; set; }

        public string Name { get; set; }
        public string Number { get; set; }

        public int AccountTypeID { get; set; }
    }
}
