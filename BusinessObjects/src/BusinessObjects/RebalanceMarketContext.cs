/*
 * Collects the market readings reported with a rebalance plan: current and average Fear & Greed
 * and AltSeason values with their sources and timestamps, the season label, the stable percentages
 * and the gold/stable weight with its mode.
 */
using System;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>Snapshot of model inputs (F&G + AltSeason now/avg, alt history coverage, season, reserve band).</summary>
    public class RebalanceMarketContext
    {
        public double? FearGreedNow { get; set; }
        public double? FearGreedAvg { get; set; }
        public string FearGreedSource { get; set; }
        public DateTime? FearGreedAsOf { get; set; }
        public double? AltSeasonNow { get; set; }
        public double? AltSeasonAvg { get; set; }
        public string AltSeasonSource { get; set; }
        public DateTime? AltSeasonAsOf { get; set; }
        public string Season { get; set; }
        /// <summary>
        /// Only the target may be null, so current and planned stable shares are still reported
        /// when no target exists.
        /// </summary>
        public decimal? StableTargetPct { get; set; }
        public decimal StableCurrentPct { get; set; }
        public decimal StablePlannedPct { get; set; }
        public decimal GoldStableWeight { get; set; }
        public string GoldStableWeightMode { get; set; }  // "fixed" | "fg+b_season" — human-readable label
        /// <summary>
        /// This is a percent of the portfolio, as in RebalanceSettings, whose Validate keeps it
        /// within 0–50.
        /// </summary>
        public decimal ReserveBand { get; set; }
    }
}
