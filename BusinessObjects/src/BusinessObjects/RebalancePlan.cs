using System;
using System.Collections.Generic;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>Rebalance plan — per-row actions (Hold / Buy / Sell / Advisory) built from target vs current shares.</summary>
    public class RebalancePlan
    {
        public DateTime GeneratedAt { get; set; }
        public decimal TotalValue { get; set; }
        public decimal RiskSleeveValue { get; set; }
        /// <summary>
        /// Turnover counts each moved dollar once: buying 100 and selling 100 gives 200 / 2 = 100.
        /// </summary>
        public decimal Turnover { get; set; }          // sum |ΔUSD| / 2
        public string Summary { get; set; }            // "Risk-off · BTC 45/25/30 · F&G 52"
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<RebalanceRow> Rows { get; set; } = new List<RebalanceRow>();
        public List<string> Warnings { get; set; } = new List<string>();
        public RebalanceMarketContext MarketContext { get; set; }
        public RebalanceSettings Settings { get; set; }
    }
}
