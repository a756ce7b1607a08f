/*
 * Reference type for one allocation line: amount, transaction ID, expense type ID, creation date
 * and description.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class AllocDetail
    {
        public decimal Amount { get; set; }

        public int TransactionID { get; set; }

        public int ExpenseTypeID { get; set; }

        public DateTime DateCreated { get; set; }

        public string Description { get; set; }
    }
}
