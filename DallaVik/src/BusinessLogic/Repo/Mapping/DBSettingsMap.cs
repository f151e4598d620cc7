/*
 * Maps DBSettings to the Settings table; Propertyname is required and unique, so each key has at
 * most one row for SettingsService to read and save.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBSettingsMap : ClassMapping<DBSettings>
{
    public DBSettingsMap()
    {
        Table("Settings");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.Propertyname, m => { m.NotNullable(true); m.Unique(true); });
        Property(x => x.Value);
        Property(x => x.Description);
    }
}
