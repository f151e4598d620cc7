/*
 * Maps DBCategory to the Category table with a database-generated Id; Name must not be null, while
 * PersonId and SortOrder are plain integer columns.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBCategoryMap : ClassMapping<DBCategory>
{
    public DBCategoryMap()
    {
        Table("Category");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.PersonId);
        Property(x => x.Name, m => m.NotNullable(true));
        Property(x => x.SortOrder);
        Property(x => x.Archived);
    }
}
