namespace Lordalia.Domain.DTOs.Admin
{
    /// <summary>
    /// Represents an API URL configuration, including its unique identifier, associated company, name, value, and key details.
    /// </summary>
    public class ApiUrl
    {
        /// <summary>
        /// Gets or sets the unique identifier for the API URL.
        /// </summary>
        public int ApiCode { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the company associated with the API URL.
        /// </summary>
        public int CompanyCode { get; set; }

        /// <summary>
        /// Gets or sets the name of the API URL.
        /// </summary>
        public string ApiName { get; set; }

        /// <summary>
        /// Gets or sets the value of the API URL.
        /// </summary>
        public string ApiValue { get; set; }

        /// <summary>
        /// Gets or sets the key value associated with the API URL.
        /// </summary>
        public string KeyValue { get; set; }
    }
}
