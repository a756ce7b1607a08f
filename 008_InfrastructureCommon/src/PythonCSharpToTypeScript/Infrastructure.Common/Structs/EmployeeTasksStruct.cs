/*
 * Counts the tasks of one type, with the type ID and name.
 */
namespace Infrastructure.Common.Structs
{
    public struct EmployeeTasksStruct
    {
        public int TypeID { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
    }
}
