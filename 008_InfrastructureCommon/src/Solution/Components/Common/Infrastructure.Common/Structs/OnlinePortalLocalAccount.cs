/*
 * OnlinePortalLocalAccount carries an account's company, contact and address details, type,
 * deposit, active flag and rate list. It is marked for binary serialization and as a Json.NET
 * object. OnlinePortalSearch holds company name and email search terms.
 */
namespace Infrastructure.Common.Structs
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Infrastructure.Common;

    //---------------------------------------------------------------------------------
    [Serializable]
    [JsonObject]
    public struct OnlinePortalLocalAccount
    {
        
        public int AccountID { get; set; }
        public string CompanyName { get; set; }
        public string TelNumber { get; set; }
        public string EmailAddress { get; set; }
        public int AddressCountryID { get; set; }
        public string AddressCountry { get; set; }
        public string AddressProvince { get; set; }
        public string AddressCity { get; set; }
      
        public int AccountTypeID { get; set; }
        public float DepositRequired { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Null in a default instance. Each AccountRatesInfo is a struct, so it is copied into the
        /// list.
        /// </summary>
        public List<AccountRatesInfo> Rates { get; set; }
    }
   
    public struct OnlinePortalSearch 
    {
        public string CompanyName { get; set; }
        public string EmailAddress { get; set; }
    }
}
