/*
 * Extends the portfolio row with flat copies of details about the linked account, the symbol and
 * the meta symbol, plus nullable price, value and score figures, so that one object carries
 * everything a portfolio view shows.
 */
using System;
using BusinessObjects.BusinessObjects;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>
    /// Represents a portfolio with enriched information including MetaSymbol details and account description.
    /// </summary>
    public class PortfolioView : Portfolio
    {
        public string AccountDescription { get; set; }
        public string SymbolDescription { get; set; }
        public string SymbolContractAddress { get; set; }
        public BlockchainNetworkType? SymbolNetworkType { get; set; }
        public DateTime? SymbolExpiration { get; set; }
        public bool SymbolRetired { get; set; }

        /// <summary>
        /// MetaSymbolId is not nullable, so a row with no meta symbol shows 0 here rather than
        /// null.
        /// </summary>
        public int MetaSymbolId { get; set; }
        public string MetaSymbolName { get; set; }
        public string MetaSymbolDescription { get; set; }
        public string MetaSymbolC1 { get; set; }
        public string MetaSymbolC2 { get; set; }
        public int? MetaSymbolTyp { get; set; }
        public bool MetaSymbolRetired { get; set; }

        /// <summary>
        /// These mirror MetaSymbol's score symbol names and rolling period; ZScoreBase has no
        /// counterpart here.
        /// </summary>
        public string MetaSymbolBaseScoreSymbol { get; set; }
        public string MetaSymbolAlterScoreSymbol { get; set; }
        public int MetaSymbolRollingPeriod { get; set; }

        /// <summary>
        /// These fields are nullable, unlike MetaSymbol's decimal ZScoreAlter, so an unfilled
        /// figure stays null rather than showing as zero.
        /// </summary>
        public decimal? PriceDifference { get; set; }
        public decimal? TotalValueDifference { get; set; }
        public decimal? Score { get; set; }
        public decimal? ZScoreAlter { get; set; }
    }
}
