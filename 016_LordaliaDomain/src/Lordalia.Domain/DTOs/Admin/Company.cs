namespace Lordalia.Domain.DTOs.Admin
{
    /// <summary>
    /// Represents a company entity with a unique identifier, name, and activity status.
    /// </summary>
    public class Company
    {
        /// <summary>
        /// Gets or sets the unique code identifier for the company.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the company is active.
        /// </summary>
        public int IsActive { get; set; }
    }
}
