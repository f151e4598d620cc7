/*
 * Maps DBAccount to the Account table with a database-generated Id; PersonId and Type are nullable
 * properties, so a row may leave them empty.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBAccountMap : ClassMapping<DBAccount>
{
    public DBAccountMap()
    {
        Table("Account");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Description);
        Property(x => x.Retired);
        Property(x => x.PersonId);
        Property(x => x.Type);
    }
}
