/*
 * Reference type for a task note: description, due date, reminder and checked flags, assigned user
 * or group, creator, linked entity, and names for display.
 */
namespace Infrastructure.Common.Structs
{
    public class EmployeeTaskNotes
    {
        public int NoteID { get; set; }

        public string Description { get; set; }

        public int UserID { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue until it is set.
        /// </summary>
        public System.DateTime DueDate { get; set; }

        public bool IsReminded { get; set; }

        public int EmployeeGroupID { get; set; }

        public int UserCreatedID { get; set; }

        public int NoteEntityID { get; set; }

        public string NoteEntityText { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool Checked { get; set; }

        public string CreatedByName { get; set; }
    }
}
