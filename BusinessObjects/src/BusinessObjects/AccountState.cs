/*
 * Records an account's balance on a date, and implements Idable through its Id and Retired flag.
 */
using System;

namespace BusinessObjects.BusinessObjects
{
    public class AccountState : BusinessObjects.Idable
    {
        public int AccountId { get; set; }
        public System.DateTime Date { get; set; }
        public decimal Balance { get; set; }
        public int Id { get; set; }
        public bool Retired { get; set; }
    }
}
