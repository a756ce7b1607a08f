/*
 * Holds the option sets and row shapes used by the reports, as types nested inside
 * SdlReportModels. Most of them are structs, so assigning one or passing it to a method copies
 * every field. A default struct instance has every flag false, every number zero, and every
 * string, list and array null. ArrivalDepartStruct, ReservationByStruct and ResStatusStruct are
 * classes despite their names, so they are shared by reference and must be created with new before
 * use. OccGraphStruct and ReportParams take their product type lists from types in the Structs
 * namespace.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// Only a container: it declares no fields or methods of its own, so its nested types are
    /// reached as SdlReportModels.TypeName.
    /// </summary>
    public class SdlReportModels
    {
        /// <summary>
        /// One product row with its stock figures. ReOrderLevel and StockOnHand are strings while
        /// OrderQty and Stock are decimals, so any numeric comparison between them has to parse the
        /// string fields first.
        /// </summary>
        public struct StockPlannerProductList
        {
            public int ProductID { get; set; }
            public string ProductTypeName { get; set; }
            public string SubCategory { get; set; }
            public string ProductName { get; set; }
            public string ProductDescription { get; set; }
            public string ReOrderLevel { get; set; }
            public decimal OrderQty { get; set; }            
            /// <summary>
            /// The storage area IDs are held as one string rather than a collection, beside the
            /// matching names in StorageAreas. Nothing in this type fixes the separator or keeps
            /// the two strings aligned.
            /// </summary>
            public string StorageAreaIDs { get; set; }
            public string StorageAreas { get; set; }
            public string StockOnHand { get; set; }
            public decimal Stock { get; set; }
            /// <summary>
            /// These three flags are false on a default instance and are never derived from Stock
            /// or ReOrderLevel inside the struct.
            /// </summary>
            public Boolean Visible { get; set; }
            public Boolean NegativeStock { get; set; }
            public Boolean ReOrderedStock { get; set; }
        }

        /// <summary>
        /// Mirrors a set of form controls. The RadioButton members are separate Booleans, so
        /// nothing here stops Arrival, BookedBy, Departure and PayResp from being true at the same
        /// time; keeping them exclusive is left to the code that fills the struct.
        /// </summary>
        public struct AccountsReportModel
        {
            public Boolean ArrivalRadioButton { get; set; }
            public Boolean BookedByRadioButton { get; set; }
            public Boolean CompanyCheckBox { get; set; }
            public Boolean CountryCheckBox { get; set; }
            /// <summary>
            /// CountryID sits beside CountryCheckBox and is 0 on a default instance, not -1 as in
            /// several of the model classes.
            /// </summary>
            public int CountryID { get; set; }
            public Boolean CustomerCheckBox { get; set; }
            public Boolean DepartureRadioButton { get; set; }
            public Boolean EmployeeCheckBox { get; set; }
            public Boolean InternetChannelCheckBox { get; set; }
            public Boolean IntTourOperatorCheckBox { get; set; }
            public Boolean OtherCheckBox { get; set; }
            public Boolean PayRespRadioButton { get; set; }
            public Boolean PCOCheckBox { get; set; }
            public Boolean ReservationCheckBox { get; set; }
            public Boolean SupplierCheckBox { get; set; }
            public Boolean TourOperatorCheckBox { get; set; }
            public Boolean TravelAgentCheckBox { get; set; }
        }

        /// <summary>
        /// ByDate, Entity and SummarisedBy are plain ints rather than enums, so the meaning of each
        /// value is decided by the code that reads them.
        /// </summary>
        public struct AllInvoicesSelectionStruct
        {
            public int ByDate { get; set; }
            public int Entity { get; set; }
            public Boolean RespEmpCheckbox { get; set; }
            public int SummarisedBy { get; set; }
        }      

        /// <summary>
        /// Repeats the checkbox and radio flags of AccountsReportModel and adds city, province,
        /// class, nationality, instance and contact text selections. The two are separate struct
        /// types, so values must be copied field by field between them.
        /// </summary>
        public struct ContactReportModel
        {
            public Boolean ArrivalRadioButton { get; set; }
            public Boolean BookedByRadioButton { get; set; }
            public Boolean checkBoxBL { get; set; }
            /// <summary>
            /// CityID and CityName are stored independently, and nothing here keeps them matching;
            /// the same holds for ProvinceID and ProvinceName.
            /// </summary>
            public int CityID { get; set; }
            public string CityName { get; set; }
            public int ClassID { get; set; }
            public Boolean CompanyCheckBox { get; set; }
            public int ContactText1ID { get; set; }
            public int ContactText2ID { get; set; }
            public Boolean CountryCheckBox { get; set; }
            public int CountryID { get; set; }
            public Boolean CustomerCheckBox { get; set; }
            public Boolean DepartureRadioButton { get; set; }
            public Boolean EmployeeCheckBox { get; set; }
            public int InstanceID { get; set; }
            public Boolean InternetChannelCheckBox { get; set; }
            public Boolean IntTourOperatorCheckBox { get; set; }
            public int NationalityID { get; set; }
            public Boolean OtherCheckBox { get; set; }
            public Boolean PayRespRadioButton { get; set; }
            public Boolean PCOCheckBox { get; set; }
            public int ProvinceID { get; set; }
            public string ProvinceName { get; set; }
            public Boolean ReservationCheckBox { get; set; }
            public Boolean SupplierCheckBox { get; set; }
            public Boolean TourOperatorCheckBox { get; set; }
            public Boolean TravelAgentCheckBox { get; set; }
        }

        /// <summary>
        /// Options for one daily revenue run identified by ReconID and DayEndDate. A default
        /// instance has DayEndDate equal to DateTime.MinValue and every Include flag false.
        /// </summary>
        public struct DailyRevenueDetails
        {
            public bool checkBoxBL { get; set; }
            public DateTime DayEndDate { get; set; }
            public bool IncludeComp { get; set; }
            public bool IncludeGhost { get; set; }
            public bool IncludeHourly { get; set; }
            public bool PackagesOnly { get; set; }
            public int ReconID { get; set; }
            public bool SplitGL { get; set; }
            public bool VatIncl { get; set; }
        }

        /// <summary>
        /// Keeps int selectors and flags next to counts such as RoomNights, BedNights, TotalRooms
        /// and TotalBeds and the decimals RoomOcc and BedOcc. No member derives the occupancy
        /// values from the counts, so whoever fills the struct sets them directly.
        /// </summary>
        public struct OccGraphStruct
        {
            public decimal AccValue { get; set; }
            public int AdultNight { get; set; }
            public int BedNights { get; set; }
            public decimal BedOcc { get; set; }
            public int BookedBy { get; set; }
            public int BusSource { get; set; }
            public int ChildrenNight { get; set; }
            public bool Complimentary { get; set; }
            public bool  IncludingTax { get; set; }
            public int Nationality { get; set; }
            public int PayResp { get; set; }
            public bool Product { get; set; }
            /// <summary>
            /// A list inside a struct: copying the struct copies only the reference, so both copies
            /// share and change the same list. On a default instance the list is null.
            /// </summary>
            public List<Structs.ProductTypeStruct> ProductTypes { get; set; }
            public int ReservationStatus { get; set; }
            public int ResText1 { get; set; }
            public int Room { get; set; }
            public int RoomNights { get; set; }
            public decimal RoomOcc { get; set; }
            public int TotalBeds { get; set; }
            public int TotalRooms { get; set; }
            public int Type { get; set; }
        }

        /// <summary>
        /// One day-end record holding ReconID, close and creation dates, creator, description and
        /// DayEndTotal; a default instance has both dates equal to DateTime.MinValue.
        /// </summary>
        public struct RevenueBudgetsDayEnds
        {
            public DateTime CloseDate { get; set; }
            public string CreatedBy { get; set; }
            public DateTime CreatedDate { get; set; }
            public decimal DayEndTotal { get; set; }
            public string Description { get; set; }
            public int ReconID { get; set; }
        }

        /// <summary>
        /// Both arrays are null on a default instance, so readers have to check for null as well as
        /// for an empty array.
        /// </summary>
        public struct StorageAreaVarianceStruct
        {
            public int[] SelectedCategoryIDs { get; set; }
            public int[] SelectedStorageIDs { get; set; }
        }

        /// <summary>
        /// Pairs Checked flags with selection values: LocationChecked with LocationSelection,
        /// RoomTypeChecked with RoomTypeSelection, UserChecked with UserID and AccountChecked with
        /// AccountID. Nothing clears a selection when its flag is false.
        /// </summary>
        public struct UserSelectedStruct
        {
            public bool AccountChecked { get; set; }
            public int AccountID { get; set; }
            public bool ArrivalChecked { get; set; }
            public bool BookedByChecked { get; set; }
            public int ByDateRadio { get; set; }
            public int CategoryTypeSelection { get; set; }
            public bool DepartureChecked { get; set; }
            public bool DetailedTrans { get; set; }
            public int FilterBySelection { get; set; }
            public bool GuestChecked { get; set; }
            public bool InActiveProds { get; set; }
            public bool LocationChecked { get; set; }
            public int LocationSelection { get; set; }
            public bool MainCategory { get; set; }
            public bool NationalityChecked { get; set; }
            public bool NoShowChecked { get; set; }
            public bool RoomTypeChecked { get; set; }
            public int RoomTypeSelection { get; set; }
            public bool ShowUnderMainChecked { get; set; }
            public Int32 TransOptionsID { get; set; }
            public bool UserChecked { get; set; }
            public int UserID { get; set; }
        }

        /// <summary>
        /// A class despite its name, so instances are shared by reference and a field of this type
        /// stays null until new is called. Each member is an independent bool that starts false.
        /// </summary>
        public class ArrivalDepartStruct
        {
            public bool AccomVal { get; set; }
            public bool BookedBy { get; set; }
            public bool CarRegNo2 { get; set; }
            public bool ChargeMaster { get; set; }
            public bool CompanyBalance { get; set; }
            public bool ContactText1 { get; set; }
            public bool ContactText2 { get; set; }
            public bool Email { get; set; }
            public bool Eta { get; set; }
            public bool Etd { get; set; }
            public bool Folio { get; set; }
            public bool GroupName { get; set; }
            public bool GuestBalance { get; set; }
            public bool Id { get; set; }
            public bool Nationality { get; set; }
            public bool Passport { get; set; }
            public bool PayResp { get; set; }
            public bool RateSelect { get; set; }
            public bool Remarks { get; set; }
            public bool ResidentialAdd { get; set; }
            public bool RespEmployee { get; set; }
            public bool ResText1 { get; set; }
            public bool ResText2 { get; set; }
            public bool ResText3 { get; set; }
            public bool ResText4 { get; set; }
            public bool RoomName { get; set; }
            public bool Status { get; set; }
            public bool TelExtension { get; set; }
            public bool TotalAccomVal { get; set; }
        }

        /// <summary>
        /// Contains every flag of ResStatusStruct under the same names and adds eleven more, from
        /// Blocked through NoCars. The two are unrelated classes, so one cannot be passed where the
        /// other is expected.
        /// </summary>
        public class ReservationByStruct
        {
            public bool ActiveOut { get; set; }
            public bool Arrival { get; set; }
            public bool ArrivalAndStayOver { get; set; }
            public bool BookedBy { get; set; }
            public bool BusSource { get; set; }
            public bool Capture { get; set; }
            public bool CarReg { get; set; }
            public bool CheckedOut { get; set; }
            public bool Blocked { get; set; }
            public bool Confirmed { get; set; }
            public bool Departure { get; set; }
            public bool Discount { get; set; }
            public bool Eta { get; set; }
            public bool Etd { get; set; }
            public bool InHouse { get; set; }
            public bool Nationality { get; set; }
            public bool PayResp { get; set; }
            public bool Province { get; set; }
            public bool Provisional { get; set; }
            public bool Remarks { get; set; }
            public bool ResStatus { get; set; }
            public bool ResText1 { get; set; }
            public bool ResText2 { get; set; }
            public bool ResType { get; set; }
            public bool Tentative { get; set; }
            public bool WebReference { get; set; }
            public bool Town { get; set; }
            public bool BookedByContact { get; set; }
            public bool ResidentialCountry { get; set; }
            public bool ResidentialProvince { get; set; }
            public bool PostalCountry { get; set; }
            public bool ReservationReason { get; set; }
            public bool NoVisits { get; set; }
            public bool Voucher { get; set; }
            public bool NoCars { get; set; }
        }
     
        /// <summary>
        /// Holds a subset of the ReservationByStruct flags with identical names, so values can be
        /// mapped between the two classes by property name.
        /// </summary>
        public class ResStatusStruct
        {
            public bool ActiveOut { get; set; }
            public bool Arrival { get; set; }
            public bool ArrivalAndStayOver { get; set; }
            public bool BookedBy { get; set; }
            public bool BusSource { get; set; }
            public bool Capture { get; set; }
            public bool Discount { get; set; }
            public bool Eta { get; set; }
            public bool Etd { get; set; }
            public bool Nationality { get; set; }
            public bool PayResp { get; set; }
            public bool Province { get; set; }
            public bool Remarks { get; set; }
            public bool ResStatus { get; set; }
            public bool ResText1 { get; set; }
            public bool ResText2 { get; set; }
            public bool ResType { get; set; }
            public bool CarReg { get; set; }
            /// <summary>
            /// The status flags are independent bools, so several of InHouse, Confirmed,
            /// Provisional, Tentative, Departure and CheckedOut can be true together.
            /// </summary>
            public bool InHouse { get; set; }
            public bool Confirmed { get; set; }
            public bool Provisional { get; set; }
            public bool Tentative { get; set; }
            public bool Departure { get; set; }
            public bool CheckedOut { get; set; }
        }

        /// <summary>
        /// Common date range and inclusion options. Nothing checks that StartDate is not after
        /// EndDate, and a default instance has both set to DateTime.MinValue.
        /// </summary>
        public struct ReportParams
        {            
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public bool InclComplimentaryTypes { get; set; }
            public bool InclGhostRooms { get; set; }
            public bool InclHourlyRooms { get; set; }
            public bool ShowAmountsVatIncl { get; set; }    
            /// <summary>
            /// Uses Structs.TypeStruct, while OccGraphStruct uses Structs.ProductTypeStruct, so the
            /// two lists cannot be swapped. As a list inside a struct, it is shared between copies
            /// and null by default.
            /// </summary>
            public List<Structs.TypeStruct> ProductTypes { get; set; }
        }
    }
}
