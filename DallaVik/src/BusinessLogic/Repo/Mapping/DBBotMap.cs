/*
 * Maps DBBot to the Bot table; the SymbolId and AdviserId columns load as DBSymbol and DBAdviser
 * references, which DataService.GetBots fetches in the same query.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBBotMap : ClassMapping<DBBot>
{
    public DBBotMap()
    {
        Table("Bot");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Timeframe);
        ManyToOne(x => x.Symbol, m => m.Column("SymbolId"));
        ManyToOne(x => x.Adviser, m => m.Column("AdviserId"));
        Property(x => x.RiskBuy);
        Property(x => x.RiskSell);
        Property(x => x.LotsByRisk);
        Property(x => x.Retired);
    }
}
