namespace Lordalia.Domain.DTOs.Other
{
    /// <summary>
    /// Represents the result of an admin operation, including the ID of the resource and a description of the response.
    /// </summary>
    public class ResponseResult
    {
        /// <summary>
        /// Gets or sets the unique identifier for the result.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the description of result.
        /// </summary>
        public string Description { get; set; }
    }

    public class PromotionErrorResponse
    {
        public string Error { get; set; } = null!;
    }
}
