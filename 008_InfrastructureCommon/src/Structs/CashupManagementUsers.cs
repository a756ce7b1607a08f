/*
 * Employees per date. Date and EmployeeCount are strings set independently of the Employees list.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashupManagementUsers
    {
        public string Date { get; set; }
        public List<int> Employees { get; set; }
        public string EmployeeCount { get; set; }
    }
}
