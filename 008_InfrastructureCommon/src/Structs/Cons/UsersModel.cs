/*
 * One user's cash-up line within a revenue centre: sales, selection and float-control flags,
 * terminal numbers and payments. Both lists are null until assigned and are shared between struct
 * copies.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct UsersModel {
        public int UserID { get; set; }
        public int RevenueCentreID { get; set; }
        public string RevenueCentreName { get; set; }
        public string Username { get; set; }
        public decimal Sales { get; set; }
        public bool UserSelected { get; set; }
        public List<string> TerminalNos { get; set; }
        public List<UserCashupPayments> UserPayments { get; set; }
        public bool FloatControl { get; set; }
    }

}
