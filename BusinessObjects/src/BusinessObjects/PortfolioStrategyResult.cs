using System;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>One row in the portfolio's Strategies tab — a Pyth verdict that would change the rebalance BUY into a SELL.</summary>
    public class PortfolioStrategyResult
    {
        public int Id { get; set; }
        public string MetaSymbol { get; set; }
        public string Symbol { get; set; }
        public string Strategy { get; set; }
        public string Timeframe { get; set; }
        public string Direction { get; set; }
        /// <summary>
        /// Edge is a raw double here, unlike RecommendedOrder, which stores it as a formatted
        /// string.
        /// </summary>
        public double Edge { get; set; }
        /// <summary>
        /// Entry, SL and TP are null when the verdict carries no order levels.
        /// </summary>
        public double? Entry { get; set; }
        public double? SL { get; set; }
        public double? TP { get; set; }
        public int OrdersCount { get; set; }
        public string Status { get; set; }
        public string Summary { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>A portfolio instrument selected to be checked by the Pyth-SELL pre-rebalance job — one Spot symbol row per meta symbol id, or the portfolio's held (Spot/Wallet) meta symbols.</summary>
    public class PortfolioInstrument
    {
        /// <summary>
        /// Source records which selection path produced the instrument: a Spot symbol row or a held
        /// Spot/Wallet symbol.
        /// </summary>
        public string MetaSymbol { get; set; }
        public string Symbol { get; set; }
        public string Source { get; set; }
    }

    /// <summary>Outcome of a Pyth-SELL pre-rebalance run — written to the job log by the runner job.</summary>
    public class PortfolioStrategyRunSummary
    {
        /// <summary>
        /// Ok plus Errors is expected to add up to Instruments for a completed run.
        /// </summary>
        public int Instruments { get; set; }
        public int Ok { get; set; }
        public int Errors { get; set; }
        public bool Skipped { get; set; }

        public override string ToString()
        {
            // A skipped run shows no counts, since another run is already in progress.
            return Skipped ? "skipped: a run is already in progress" : $"instruments={Instruments} ok={Ok} errors={Errors}";
        }
    }
}
