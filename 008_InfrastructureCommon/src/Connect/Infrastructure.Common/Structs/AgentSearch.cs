/*
 * Holds the company name and email address used to search for agents.
 */
namespace Infrastructure.Common.Structs
{
    public struct AgentSearch
    {
        public string CompanyName { get; set; }
        public string EmailAddress { get; set; }
    }
}
