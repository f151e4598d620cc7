using System.Collections.Generic;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>Plain settings DTO for the Rebalance Strategy card — Prefixed "Rebalance.*" when persisted by services.</summary>
    public class RebalanceSettings
    {
        /// <summary>
        /// Persisted keys are Prefix plus the property name, for example "Rebalance.FgMin", so
        /// renaming a property orphans its saved value.
        /// </summary>
        public const string Prefix = "Rebalance.";

        public decimal FgMin { get; set; } = 10m;
        public decimal FgMax { get; set; } = 90m;
        public int FgSmoothDays { get; set; } = 7;

        public decimal ReserveBand { get; set; } = 10m;       // % of portfolio parked in fiat reserve

        public decimal BtcSeasonBelow { get; set; } = 45m;     // AltSeason <45 → Risk-off
        /// <summary>
        /// The two thresholds form a hysteresis gap: between 45 and 55 the previous season holds.
        /// Validate requires BtcSeasonBelow to be less than AltSeasonAbove.
        /// </summary>
        public decimal AltSeasonAbove { get; set; } = 55m;     // AltSeason ≥55 → Risk-on (hysteresis)
        /// <summary>
        /// With a buffer of 2 and the defaults, a flip needs AltSeason below 43 or at least 57.
        /// </summary>
        public decimal SeasonBuffer { get; set; } = 2m;        // points of margin past a threshold to flip season

        public int LargeCapRankMax { get; set; } = 30;              // rank ≤ N → Large cap (CoinMarketCap, stablecoins excluded)

        public decimal RotationShare { get; set; } = 50m;        // % of the risk sleeve rotated into large-cap alts in RiskOn
        /// <summary>
        /// Using the defaults on a 1000 USD risk sleeve, a 50% rotation moves 500, and a 50% stable
        /// split sends 250 to stables and 250 to alts.
        /// </summary>
        public decimal RotationStableSplit { get; set; } = 50m;  // % of rotation flow routed to stables (USDC/USDT per GoldStableWeight) instead of the alts
        public int OutperformDays { get; set; } = 30;            // window: picked alt must beat BTC over it
        public int BestAltsCount { get; set; } = 3;              // 1–20

        public bool GoldStableWeightAuto { get; set; } = true;   // true = F&G + AltSeason formula; false = fixed value below
        /// <summary>
        /// 0 means all stable and 1 means all gold; the value is ignored while GoldStableWeightAuto
        /// is true.
        /// </summary>
        public decimal GoldStableWeight { get; set; } = 0.5m;    // [0..1] GOLD : STABLE tilt (used only when not auto)

        /// <summary>
        /// A value of 0 disables suppression; Validate rejects negative values.
        /// </summary>
        public decimal MinOrderUsd { get; set; } = 5m;           // Buy rows below this are suppressed

        /// <summary>Returns a human-readable list of validation problems (empty when the settings are valid).</summary>
        public List<string> Validate()
        {
            var problems = new List<string>();
            // Only the outer bounds are checked here; FgMin above 100 is caught by the next rule,
            // which requires FgMin to be less than FgMax.
            if (FgMin < 0 || FgMax > 100) problems.Add("FgMin and FgMax must be within 0–100");
            if (FgMin >= FgMax) problems.Add("FgMin must be less than FgMax");
            if (FgSmoothDays < 1 || FgSmoothDays > 30) problems.Add("FgSmoothDays must be within 1–30");
            if (ReserveBand < 0 || ReserveBand > 50) problems.Add("ReserveBand must be within 0–50");
            // Only the lower bound of BtcSeasonBelow and the upper bound of AltSeasonAbove are
            // checked; ordering constrains the rest.
            if (BtcSeasonBelow < 0 || AltSeasonAbove > 100) problems.Add("Season thresholds must be within 0–100");
            if (BtcSeasonBelow >= AltSeasonAbove) problems.Add("BtcSeasonBelow must be less than AltSeasonAbove");
            if (SeasonBuffer < 0 || SeasonBuffer > 20) problems.Add("SeasonBuffer must be within 0–20");
            if (LargeCapRankMax < 1 || LargeCapRankMax > 250) problems.Add("LargeCapRankMax must be within 1–250");
            if (RotationShare < 0 || RotationShare > 100) problems.Add("RotationShare must be within 0–100");
            if (RotationStableSplit < 0 || RotationStableSplit > 100) problems.Add("RotationStableSplit must be within 0–100");
            if (OutperformDays < 1 || OutperformDays > 365) problems.Add("OutperformDays must be within 1–365");
            if (BestAltsCount < 1 || BestAltsCount > 20) problems.Add("BestAltsCount must be within 1–20");
            if (GoldStableWeight < 0 || GoldStableWeight > 1) problems.Add("GoldStableWeight must be within 0–1");
            if (MinOrderUsd < 0) problems.Add("MinOrderUsd must not be negative");
            return problems;
        }
    }
}
