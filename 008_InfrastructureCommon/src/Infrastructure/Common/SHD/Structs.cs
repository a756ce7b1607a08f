/*
 * Defines parameter shapes for saves, searches and reports, nested in the Structs container class
 * and mostly written as structs with p-prefixed properties. Because most are value types, passing
 * one copies its fields, while the lists and sequences inside are shared by reference. Many carry
 * a non-nullable date alongside a bool flag, since a DateTime cannot be null; others use DateTime?
 * instead. The [Serializable] attribute on many of them matters to formatters that check it, such
 * as BinaryFormatter, and not to JSON serializers.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.SHD
{
    public class Structs
    {
        /// <summary>
        /// The version is held as four integer parts in the same order as System.Version (major,
        /// minor, build, revision). In default(PMSSaveStruct), pProducts and the strings are null.
        /// </summary>
        public struct PMSSaveStruct
        {
            public int pVenueID { get; set; }
            public int pRooms { get; set; }
            public int pMajorVersion { get; set; }
            public int pMinorVersion { get; set; }
            public int pBuildVersion { get; set; }
            public int pRevisionVersion { get; set; }
            public string pWebsite { get; set; }

            /// <summary>
            /// Each service and interface switch is a plain bool and is false when not set.
            /// </summary>
            public bool pAllowSmsService { get; set; }
            public bool pAllowWhatsAppService { get; set; }
            public bool pAllowGRVImport { get; set; }

            public bool pActivateSurveyInterface { get; set; }
            public bool pActivateMajesticInterface { get; set; }
            public int pConfRooms { get; set; }

            public List<ProductCountStruct> pProducts { get; set; }
            public string pSQLVersion { get; set; }
        }

        /// <summary>
        /// Pairs a product code with a count and an integer EnumID. All three default to null or 0
        /// in a default struct.
        /// </summary>
        public struct ProductCountStruct
        {
            public string ProductCode { get; set; }
            public int Count { get; set; }
            public int EnumID { get; set; }
        }

        /// <summary>
        /// Uses nullable dates, so either bound can be absent without a separate flag.
        /// </summary>
        public struct SHDSmsSearchParam
        {
            public int pClientID { get; set; }
            public DateTime? pStartDate { get; set; }
            public DateTime? pEndDate { get; set; }
        }
    
        [Serializable]
        public struct ActiveCampaignNote
        {
            public string pClientName { get; set; }
            public string pRemarks { get; set; }
            public string pUser { get; set; }
        }

        /// <summary>
        /// pDate cannot be null and is DateTime.MinValue when unset. pHasDate is the only field
        /// here that can mark the date as absent.
        /// </summary>
        [Serializable]
        public struct OLDClientSearch
        {
            public string pFilter { get; set; }
            public bool pHasDate { get; set; }
            public DateTime pDate { get; set; }
        }

        [Serializable]
        public struct IncomeSplitSearch
        {
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
            public bool pIsEffective { get; set; }
        }

        [Serializable]
        public struct StringFilter
        {
            public string pFilter { get; set; }
        }

        [Serializable]
        public struct OLDActivitiesSearch
        {
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
            public bool pCheckDates { get; set; }
            public int pClientID { get; set; }
        }

        [Serializable]
        public struct OLDSmsSave
        {
            public int pActiveUserID { get; set; }
            public int pClientID { get; set; }
            public string pName { get; set; }
            public string pNumber { get; set; }
            public string pSmsData { get; set; }
        }

        [Serializable]
        public struct OLDSmsSearch
        {
            public string pFilter { get; set; }
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
            public bool pHasDate { get; set; }
        }

        [Serializable]
        public struct OLDSMSReportSummaryParams
        {
            public int pClientID { get; set; }
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
        }

        /// <summary>
        /// Has separate flags for the start and end dates, so each bound can be switched on or off
        /// independently of the other.
        /// </summary>
        [Serializable]
        public struct OLDCountRows
        {
            public string pTableName { get; set; }
            public string pWhere { get; set; }
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
            public bool pHasDate { get; set; }
            public bool pHasEndDate { get; set; }
        }

        /// <summary>
        /// Filters by a single int per criterion, while TicketsReportParam below accepts a sequence
        /// of ids for each.
        /// </summary>
        [Serializable]
        public struct OldTicketsReportParam
        {
            public int pClientID { get; set; }
            public int pActiveUserID { get; set; }
            public int pResponsibleUserID { get; set; }
            public int pCreatedUserID { get; set; }
            public int pTicketPriorityID { get; set; }
            public int pTicketStatusID { get; set; }
            public int pContactMethodID { get; set; }
            /// <summary>
            /// Both the date and a flag are nullable-aware here, so they can disagree; for example,
            /// pHasDateAmended can be true while pDateAmended is null.
            /// </summary>
            public DateTime? pDateAmended { get; set; }
            public bool pHasDateAmended { get; set; }
            public DateTime? pDateCreatedStart { get; set; }
            public DateTime? pDateCreatedEnd { get; set; }
            public bool pHasDateCreated { get; set; }

            /// <summary>
            /// An IEnumerable may be lazily evaluated. If a caller passes an unmaterialized query,
            /// it runs again on each enumeration.
            /// </summary>
            public IEnumerable<string> pHandledProducts { get; set; }
        }

        public struct TicketsReportParam
        {
            /// <summary>
            /// Each id sequence is null in a default struct. This type has no [Serializable]
            /// attribute, unlike its single-id counterpart above.
            /// </summary>
            public IEnumerable<int> pClientIDs { get; set; }
            public int pActiveUserID { get; set; }
            public IEnumerable<int> pResponsibleUserIDs { get; set; }
            public IEnumerable<int> pCreatedUserIDs { get; set; }
            public IEnumerable<int> pTicketPriorityIDs { get; set; }
            public IEnumerable<int> pTicketStatusIDs { get; set; }
            public IEnumerable<int> pContactMethodIDs { get; set; }
            public DateTime? pDateAmended { get; set; }
            public bool pHasDateAmended { get; set; }
            public DateTime? pDateCreatedStart { get; set; }
            public DateTime? pDateCreatedEnd { get; set; }
            public bool pHasDateCreated { get; set; }

            public IEnumerable<string> pHandledProducts { get; set; }
        }

        [Serializable]
        public struct OLDInvoiceReportParam
        {
            public int pReportType { get; set; }
            public int pClientID { get; set; }
            public string pFilter { get; set; }
        }

        [Serializable]
        public struct OLDAccountReportParam
        {
            public int pAreaID { get; set; }
            public DateTime pEffectiveDate { get; set; }
            public string pFilter { get; set; }
        }

        [Serializable]
        public struct OLDProductsSalesParams
        {
            public int pAreaID { get; set; }
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
            public string pFilter { get; set; }
        }

        [Serializable]
        public struct OLDClientByDateParams
        {
            public bool pIsSummary { get; set; }
            public DateTime pDate { get; set; }
        }

        /// <summary>
        /// A class among mostly structs, so an instance is shared rather than copied when assigned
        /// or passed.
        /// </summary>
        public class ClientCEDData
        {
            public bool IsOAth { get; set; }
            public string CEDDomain { get; set; }
            public string CEDPort { get; set; }
            public string CEDUsername { get; set; }
            public string CEDPassword { get; set; }
        }

        /// <summary>
        /// The ids and amount are non-nullable and read as 0 when not set, and both dates default
        /// to DateTime.MinValue.
        /// </summary>
        public struct PaymentsReportParams
        {
            public decimal pAmount { get; set; }
            public int pClientID { get; set; }
            public string pReference { get; set; }
            public int pReservationID { get; set; }
            public int pBankingProductId { get; set; }
            public DateTime pStartDate { get; set; }
            public DateTime pEndDate { get; set; }
        }
    }
}
