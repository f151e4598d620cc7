using System.Globalization;
using BusinessLogic.Repo.Mapping;
using DallaVik;
using Microsoft.Extensions.Configuration;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using ISession = NHibernate.ISession;

namespace BusinessLogic;

/// <summary>
/// The SQLite database through NHibernate. In desktop mode it is the vault file
/// (Program.DesktopVaultPath); otherwise the file the "Database" setting names.
/// </summary>
public static class ConnectionHelper
{
    /// <summary>True for the SQLite connection.</summary>
    public static bool isSqlite = true;

    private static IConfiguration configuration;
    private static ISessionFactory sessionFactory;
    private static readonly Lock sync = new();

    public static void Configure(IConfiguration config)
    {
        lock (sync)
        {
            configuration = config;
            sessionFactory?.Dispose();
            sessionFactory = null;
        }
    }

    public static string DatabasePath =>
        string.IsNullOrEmpty(Program.DesktopVaultPath) ? configuration?["Database"] ?? "dallavik.db" : Program.DesktopVaultPath;

    /// <summary>The configured value, or defaultValue when the key is missing or empty.</summary>
    public static T ReadConfig<T>(string key, T defaultValue)
    {
        var value = configuration?[key];
        return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static NHibernate.Cfg.Configuration BuildConfiguration(string path)
    {
        var cfg = new NHibernate.Cfg.Configuration();
        cfg.DataBaseIntegration(db =>
        {
            db.Dialect<SQLiteDialect>();
            db.Driver<SQLite20Driver>();
            db.ConnectionString = $"Data Source={path}";
        });
        var mapper = new ModelMapper();
        mapper.AddMappings(typeof(DBPersonMap).Assembly.GetExportedTypes().Where(t => t.Namespace == typeof(DBPersonMap).Namespace));
        cfg.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
        return cfg;
    }

    /// <summary>Creates missing tables and columns; throws when the schema cannot be brought up to date.</summary>
    public static void EnsureSchema()
    {
        var update = new SchemaUpdate(BuildConfiguration(DatabasePath));
        update.Execute(false, true);
        if (update.Exceptions.Count > 0)
            throw new InvalidOperationException("Schema update failed: " + update.Exceptions[0].Message, update.Exceptions[0]);
    }

    public static ISession CreateNewSession()
    {
        lock (sync)
            sessionFactory ??= BuildConfiguration(DatabasePath).BuildSessionFactory();
        return sessionFactory.OpenSession();
    }

    public static T WithSession<T>(Func<ISession, T> work)
    {
        using var session = CreateNewSession();
        return work(session);
    }
}
