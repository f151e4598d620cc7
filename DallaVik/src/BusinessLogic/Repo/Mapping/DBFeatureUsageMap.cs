/*
 * Maps DBFeatureUsage to the FeatureUsage table with a database-generated Id.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBFeatureUsageMap : ClassMapping<DBFeatureUsage>
{
    public DBFeatureUsageMap()
    {
        Table("FeatureUsage");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        // Metric and Month share the unique key UX_FeatureUsage, so there is at most one row for
        // each metric and month.
        Property(x => x.Metric, m => { m.NotNullable(true); m.UniqueKey("UX_FeatureUsage"); });
        Property(x => x.Month, m => { m.NotNullable(true); m.UniqueKey("UX_FeatureUsage"); });
        Property(x => x.Used);
    }
}
