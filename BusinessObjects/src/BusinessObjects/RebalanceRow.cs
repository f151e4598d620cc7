using System;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>One rebalance row — instrument with its recommended Action and the target/current shares of the portfolio.</summary>
    public class RebalanceRow
    {
        public string Asset { get; set; }              // symbol/meta symbol name (e.g. BTCUSDT)
        public int? Typ { get; set; }                  // risk meta typ (1=major, 2=large alt, 3=small alt, 6=stable, 7=gold); null for reserve/advisory
        public string Tier { get; set; }               // Reserve | 1 | 2 | 3 | Stable | Gold
        public decimal CurrentValue { get; set; }      // USD notional
        public decimal HoldPercent { get; set; }
        public decimal TargetValue { get; set; }
        public decimal TargetPercent { get; set; }
        /// <summary>
        /// SuggestedTargetPercent is null when the model makes no suggestion and TargetPercent
        /// stands.
        /// </summary>
        public decimal? SuggestedTargetPercent { get; set; }
        /// <summary>
        /// Amount is always non-negative, so the direction comes from Recommend or the sign of
        /// EstUnits.
        /// </summary>
        public decimal Amount { get; set; }            // |Δ| in USD notional
        /// <summary>
        /// EstUnits is null when no native quantity can be estimated, for example for reserve or
        /// advisory rows.
        /// </summary>
        public decimal? EstUnits { get; set; }         // native qty delta for execution (positive = Buy)
        public string Recommend { get; set; }          // Buy | Sell | Hold | Advisory
        public string Advisory { get; set; }           // manual-exchange hint for WK / fiat
        public bool IsReserve { get; set; }
        public bool IsGold { get; set; }
    }
}
