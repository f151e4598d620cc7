namespace BusinessObjects.BusinessObjects
{
    /// <summary>Per-run overrides for the market scan, each falling back to the saved (fixed) setting when null.</summary>
    public class MarketScanOptions
    {
        /// <summary>
        /// A null value means the saved setting applies; a value only overrides that one run.
        /// </summary>
        public int? UniverseSize { get; set; }
        public int? TrendingSlots { get; set; }
        public int? AiMaxCoins { get; set; }
        public double? AiMinScore { get; set; }
        public double? TelegramMinScore { get; set; }
    }
}
