/*
 * Maps DBAccountState to the AccountState table; the mapping declares no unique key on AccountId
 * and Date, so UpdateBalance finds today's row by query.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBAccountStateMap : ClassMapping<DBAccountState>
{
    public DBAccountStateMap()
    {
        Table("AccountState");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.AccountId);
        Property(x => x.Date);
        Property(x => x.Balance);
    }
}
