/*
 * Trading bot record that ties a symbol and an adviser to a timeframe, with separate buy and sell
 * risk levels and flags for sizing lots by risk and for retirement.
 */
namespace BusinessObjects
{
    public class TradeBot : BusinessObjects.Idable
    {
        public virtual int Id { get; set; }
        public virtual string Timeframe { get; set; }
        public virtual BusinessObjects.Symbol Symbol { get; set; }
        public virtual BusinessObjects.Adviser Adviser { get; set; }
        public virtual EnumRisk RiskBuy { get; set; }
        public virtual EnumRisk RiskSell { get; set; }
        public virtual bool LotsByRisk { get; set; } = false;
        public virtual bool Retired { get; set; } = false;
    }
}
