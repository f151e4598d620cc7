/*
 * Maps DBTerminal to the Terminal table; AccountNumber is unique, so DataService.GetTerminal's
 * lookup by account number matches at most one row.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBTerminalMap : ClassMapping<DBTerminal>
{
    public DBTerminalMap()
    {
        Table("Terminal");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.AccountNumber, m => m.Unique(true));
        Property(x => x.Broker);
        Property(x => x.Currency);
    }
}
