/*
 * Maps DBPerson to the Person table; Mail is required and unique, so no two persons share an
 * address, and Password holds the PasswordHash text.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBPersonMap : ClassMapping<DBPerson>
{
    public DBPersonMap()
    {
        Table("Person");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Mail, m => { m.NotNullable(true); m.Unique(true); });
        Property(x => x.Privilege);
        Property(x => x.Password);
        Property(x => x.Retired);
    }
}
