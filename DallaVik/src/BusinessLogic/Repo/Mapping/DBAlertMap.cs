/*
 * Maps every DBAlert property to a column of the Alert table with a database-generated Id, which
 * DataService.AddAlert reads back after inserting.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBAlertMap : ClassMapping<DBAlert>
{
    public DBAlertMap()
    {
        Table("Alert");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Name);
        Property(x => x.Typ);
        Property(x => x.Symbol);
        Property(x => x.Dir);
        Property(x => x.Price);
        Property(x => x.Data);
        Property(x => x.Retired);
    }
}
