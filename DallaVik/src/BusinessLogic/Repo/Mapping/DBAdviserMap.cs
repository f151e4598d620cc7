/*
 * Maps DBAdviser to the Adviser table; the code assigns the Id, which is the magic number, and
 * SymbolId references a Symbol row.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBAdviserMap : ClassMapping<DBAdviser>
{
    public DBAdviserMap()
    {
        Table("Adviser");
        Id(x => x.Id, m => m.Generator(Generators.Assigned));
        ManyToOne(x => x.Symbol, m => m.Column("SymbolId"));
    }
}
