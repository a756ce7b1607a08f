/*
 * Returns time and attendance records together with the employee list, both of them lists that are
 * null until set.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TimeAndAttendanceScreenDataResponse
    {
        public List<TimeAndAttendanceModel> TimeAndAttendance { get; set; }
        public List<SdlUserModel> Employees { get; set; }
    }
}
