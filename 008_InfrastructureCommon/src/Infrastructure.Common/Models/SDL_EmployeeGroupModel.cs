/*
 * Holds an employee group with its responsible employee and member IDs; both IDs start at -1, and
 * EmployeeIDs starts as an empty list, so Add works without a null check.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlEmployeeGroupModel
    {
        public int EmployeeGroupID { get; set; } = -1;
        public string EmployeeGroupName { get; set; } = string.Empty;
        public int ResponsibleEmployeeID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public List<int> EmployeeIDs { get; set; } = new List<int>();
        public bool Saved { get; set; }

        public SdlEmployeeGroupModel()
        { 
        }
    }
}
