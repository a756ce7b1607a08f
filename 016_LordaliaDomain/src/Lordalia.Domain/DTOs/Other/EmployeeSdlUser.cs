using Infrastructure.Common.Models;

namespace Lordalia.Domain.DTOs.Other
{
    /// <summary>
    /// Represents an employee in the system, including their user details, commission information, and permissions.
    /// </summary>
    public class EmployeeSdlUser
    {
        /// <summary>
        /// Gets or sets the user details of the employee.
        /// </summary>
        public SdlUserModel User { get; set; }

        /// <summary>
        /// Gets or sets the commission details of the employee.
        /// </summary>
        public EmployeeCommission Commission { get; set; }

        /// <summary>
        /// Gets or sets the permission details of the employee.
        /// </summary>
        public EmployeePermission Permission { get; set; }

        /// <summary>
        /// Represents the permissions granted to an employee.
        /// </summary>
        public class EmployeePermission
        {
            public int AuthApps { get; set; }
        }

        /// <summary>
        /// Represents the commission details of an employee.
        /// </summary>
        public class EmployeeCommission
        {
            public bool CommCalculateExclTaxes { get; set; }
            public double? CommDeductCCPerc { get; set; }
            public double? CommPercOnPosSales { get; set; }
        }
    }
}
