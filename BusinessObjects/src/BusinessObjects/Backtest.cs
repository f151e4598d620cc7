/*
 * Describes one backtest: the symbol, timeframe and date range tested, with an optional test set
 * and trading parameters, and results kept as a JSON string.
 */
using System;

namespace BusinessObjects.BusinessObjects
{
    public class Backtest
    {
        public int Id { get; set; }
        public TestSet? TestSet { get; set; }
        public string? Symbol { get; set; }
        public string? Description { get; set; }
        public int Timeframe { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TradingParameters? TradingParameters { get; set; }
        public string? JsonResults { get; set; }
    }
}
