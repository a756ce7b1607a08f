/*
 * Flag values are powers of two, so they combine. For example, Accommodation | Internet gives 5,
 * and EnumMember exposes each name to data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Infrastructure.Common.Enums
{
    [Flags]
    public enum SalesDepartment
    {
        [EnumMember]
        Accommodation = 1,
        [EnumMember]
        Conference = 2,
        [EnumMember]
        Internet = 4
    }
}
