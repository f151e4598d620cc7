using System;

namespace BusinessObjects.BusinessObjects
{
    public class RecommendedOrder
    {
        public Guid   Id        { get; set; }
        public string Symbol    { get; set; }
        public string Strategy  { get; set; }
        public string OrderType { get; set; }
        public string Direction { get; set; }
        public double Entry     { get; set; }
        public double SL        { get; set; }
        public double TP        { get; set; }
        public double Volume    { get; set; }
        /// <summary>
        /// RR is likewise stored as text rather than as a number.
        /// </summary>
        public string RR        { get; set; }
        /// <summary>e.g. "14.4bp" — signed percentage edge vs coin flip, estimated from backtest winrate when available.</summary>
        public string Edge      { get; set; }
        /// <summary>e.g. "53% (n=1338)" — backtest-measured winrate of this bot alone (Pyth step-2 sim8 confirm, or the step-1 lens historical fallback).</summary>
        public string PWin      { get; set; }
        public string Reason    { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
