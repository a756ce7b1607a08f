/*
 * One contact search result row. Apart from the integer client number every member is text,
 * including visits, last visit, surveys and blacklist values, so they arrive already formatted for
 * display.
 */
namespace Infrastructure.Common.Structs
{
    public struct SearchContactResultModel
    {
        public int ClientNo { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string IDNo { get; set; }
        public string PassportNo { get; set; }
        public string CellNumber { get; set; }
        public string Surveys { get; set; }
        public string BlackListed { get; set; }
        public string LastVisited { get; set; }
        public string Visits { get; set; }
        public string EmailAddress { get; set; }
    }
}
