using System;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>
    /// Represents a portfolio value snapshot at a specific timestamp.
    /// </summary>
    public class PortfolioHistoryPoint
    {
        public int Id { get; set; }
        public DateTime Timestamp { get; set; }
        public decimal ValueUSDT { get; set; }
        public decimal ValueBTC { get; set; }
        /// <summary>
        /// BTCPrice is kept so the USDT and BTC values can be converted; ValueBTC equals ValueUSDT
        /// divided by BTCPrice, for example 60000 / 60000 = 1.
        /// </summary>
        public decimal BTCPrice { get; set; }
        public int PortfolioCount { get; set; }
        
        /// <summary>
        /// Type of snapshot: Manual, Symbol_Refresh, Bulk_Refresh, Account_Refresh.
        /// </summary>
        public string SnapshotType { get; set; }

        /// <summary>
        /// Both indices are nullable because a snapshot may be taken while the index source is
        /// unavailable.
        /// </summary>
        public double? FearGreedIndex { get; set; }
        public double? AltSeasonIndex { get; set; }

        public decimal? ZScoreUSDT { get; set; }
        public decimal? ZScoreBTC { get; set; }
    }

    /// <summary>
    /// Represents a point in time for the portfolio chart (Date and Value).
    /// </summary>
    public class ChartDataPoint
    {
        public DateTime Date { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Represents aggregated statistics for portfolio history over a period.
    /// </summary>
    public class PortfolioStatistics
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        
        // USDT statistics
        public decimal StartValueUSDT { get; set; }
        public decimal EndValueUSDT { get; set; }
        public decimal ChangeUSDT { get; set; }
        /// <summary>
        /// Derived from Start and End, for example 100 to 110 gives ChangeUSDT 10 and
        /// ChangePercentUSDT 10.
        /// </summary>
        public decimal ChangePercentUSDT { get; set; }
        public decimal HighValueUSDT { get; set; }
        public decimal LowValueUSDT { get; set; }
        public decimal AverageValueUSDT { get; set; }
        
        // BTC statistics
        public decimal StartValueBTC { get; set; }
        public decimal EndValueBTC { get; set; }
        public decimal ChangeBTC { get; set; }
        public decimal ChangePercentBTC { get; set; }
        public decimal HighValueBTC { get; set; }
        public decimal LowValueBTC { get; set; }
        public decimal AverageValueBTC { get; set; }
        
        /// <summary>
        /// These hold the values from the latest point in the period and are null if that point has
        /// none.
        /// </summary>
        public double? LastFearGreedIndex { get; set; }
        public double? LastAltSeasonIndex { get; set; }

        /// <summary>
        /// A count of 0 means there are no snapshots in the period, and the aggregate values then
        /// carry no meaning.
        /// </summary>
        public int DataPointCount { get; set; }
    }
}
