/*
 * Describes an expense type for a venue and channel, with identifiers starting at -1 and the
 * active and credit flags starting true.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineExpenseTypeModel
    {
        public int Row_ExpenseID { get; set; } = -1;
        public int ExpenseTypeID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public bool IsCredit { get; set; } = true;
        /// <summary>
        /// Of the three flags, only IsTaxable starts false.
        /// </summary>
        public bool IsTaxable { get; set; }
        public bool Saved { get; set; }
    }
}
