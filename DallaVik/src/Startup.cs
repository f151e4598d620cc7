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
    /// whose password is the default "test" (AuthController.DefaultSeedPassword) and its spending account.
    /// </summary>
    public static void RunStartupChecks()
    {
        ConnectionHelper.EnsureSchema();
        ConnectionHelper.WithSession(session =>
        {
            if (session.Query<DBPerson>().Any()) return false;
            using var tx = session.BeginTransaction();
            var admin = new DBPerson { Mail = DBPerson.SeedAdministrator, Privilege = "ADMIN", Password = PasswordHash.Hash("test") };
            session.Save(admin);
            // Its spending account, so the ledger can be used from the start.
            session.Save(new DBAccount { Description = "Cash", PersonId = admin.Id, Type = BusinessObjects.BusinessObjects.AccountType.Checking });
            tx.Commit();
            log.Information("Seeded administrator {Mail}", DBPerson.SeedAdministrator);
            return true;
        });
    }
}
