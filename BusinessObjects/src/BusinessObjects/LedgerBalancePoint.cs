/*
 * Pairs a date with the balance recorded for it.
 */
using System;

namespace BusinessObjects.BusinessObjects
{
    public class LedgerBalancePoint
    {
        public System.DateTime Date { get; set; }
        public decimal Balance { get; set; }
    }
}
