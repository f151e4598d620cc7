/*
 * Holds one account's positions with its margin mode, currency, server time and sequence number;
 * Items starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace BusinessObjects.BusinessObjects
{
    public class AccountSnapshot
    {
        public long Account { get; set; }
        public System.Collections.Generic.List<PositionInfo> Items { get; set; } = new System.Collections.Generic.List<PositionInfo>();
        public AccountMarginMode MarginMode { get; set; }
        public string Currency { get; set; }
        public long ServerTime { get; set; }
        public long Seq { get; set; }
    }
}
