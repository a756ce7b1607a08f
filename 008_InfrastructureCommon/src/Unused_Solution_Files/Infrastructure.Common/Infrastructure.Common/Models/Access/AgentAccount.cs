/*
 * Flat record of an agent's company details: phone, email, address parts, tax and registration
 * numbers, and a Saved flag.
 */
namespace Infrastructure.Common.Models
{
    public class AgentAccount
    {
        /// <summary>
        /// AgentID and AddressCountryID start at -1, and every string starts empty rather than
        /// null, so reading any text property of a new instance gives an empty string.
        /// </summary>
        public int AgentID { get; set; } = -1;
        public string CompanyName { get; set; } = "";
        public string TelNumber { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public int AddressCountryID { get; set; } = -1;
        public string AddressCountry { get; set; } = "";
        public string AddressProvince { get; set; } = "";
        public string AddressCity { get; set; } = "";
        public string AgentAddress { get; set; } = "";
        public string AddressCode { get; set; } = "";
        public string TaxNumber { get; set; } = "";
        public string CompanyRegNo { get; set; } = "";
        public bool Saved { get; set; }
    }
}
