using BusinessLogic;
using BusinessLogic.Repo.Domain;
using NHibernate.Linq;
using Serilog;

namespace DallaVik;

public static class Startup
{
    private static readonly ILogger log = Log.ForContext(typeof(Startup));

    /// <summary>The folder the web front end is served from.</summary>
    public static string AngularFolder => Path.Combine(AppContext.BaseDirectory, "wwwroot");

    /// <summary>
    /// Brings the database schema up to date, and seeds a new database with one administrator
    /// whose password is the default "test" (AuthController.DefaultSeedPassword).
    /// </summary>
    public static void RunStartupChecks()
    {
        ConnectionHelper.EnsureSchema();
        ConnectionHelper.WithSession(session =>
        {
            if (session.Query<DBPerson>().Any()) return false;
            using var tx = session.BeginTransaction();
            session.Save(new DBPerson { Mail = DBPerson.SeedAdministrator, Privilege = "ADMIN", Password = PasswordHash.Hash("test") });
            tx.Commit();
            log.Information("Seeded administrator {Mail}", DBPerson.SeedAdministrator);
            return true;
        });
    }
}
