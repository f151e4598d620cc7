/*
 * Maps DBSymbol to the Symbol table with a database-generated Id; bot and adviser rows point to it
 * through their SymbolId columns.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBSymbolMap : ClassMapping<DBSymbol>
{
    public DBSymbolMap()
    {
        Table("Symbol");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Name);
        Property(x => x.Description);
        Property(x => x.Retired);
    }
}
