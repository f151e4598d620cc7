/*
 * A bot row whose Symbol and Adviser load as referenced rows; retired bots stay stored and
 * DataService.GetBots hides them unless showRetired is true.
 */
namespace BusinessLogic.Repo.Domain;

public class DBBot
{
    public virtual int Id { get; set; }

    public virtual string Timeframe { get; set; }

    public virtual DBSymbol Symbol { get; set; }

    public virtual DBAdviser Adviser { get; set; }

    /// <summary>An EnumRisk value.</summary>
    public virtual short RiskBuy { get; set; }

    public virtual short RiskSell { get; set; }

    public virtual bool LotsByRisk { get; set; }

    public virtual bool Retired { get; set; }
}
