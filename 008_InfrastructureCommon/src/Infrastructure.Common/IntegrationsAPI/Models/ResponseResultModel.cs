/*
 * Pairs a numeric Id with a Description; no attributes fix its JSON names.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ResponseResultModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

}
