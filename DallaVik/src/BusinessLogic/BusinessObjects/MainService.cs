/*
 * Implements the main service and the sign-in lookups over the SQLite database. Each query opens
 * and closes its own session through ConnectionHelper.WithSession and maps the database rows to
 * plain business objects. The constructor stores the container and publishes the instance in
 * thisGlobal, so a later construction replaces the earlier one.
 */
using Autofac;
using BusinessLogic.Repo.Domain;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using NHibernate.Linq;

namespace BusinessLogic.BusinessObjects;

/// <summary>
/// The main service, one per process; thisGlobal is the instance the container made.
/// </summary>
public class MainService : IMainService, IDataService
{
    public static MainService thisGlobal;

    public ILifetimeScope Container { get; }

    public MainService(ILifetimeScope container)
    {
        Container = container;
        thisGlobal = this;
    }

    /// <summary>
    /// Any other entity kind throws ArgumentOutOfRangeException. With showRetired false, only rows
    /// whose Retired flag is clear are listed.
    /// </summary>
    public IEnumerable<object> GetObjects(EntitiesEnum entityType, bool showRetired = false) => entityType switch
    {
        EntitiesEnum.Account => ConnectionHelper.WithSession(session => session.Query<DBAccount>()
            .Where(a => showRetired || !a.Retired)
            .Select(a => new Account { Id = a.Id, Description = a.Description })
            .ToList()),
        _ => throw new ArgumentOutOfRangeException(nameof(entityType))
    };

    public Person? LoginPerson(string mail, string password)
    {
        var person = FindPerson(p => p.Mail == mail);
        return person != null && PasswordHash.Verify(password, person.Password) ? ToPerson(person) : null;
    }

    /// <summary>The first administrator, by id.</summary>
    public Person? FindVaultOwner()
    {
        var owner = FindPerson(p => p.Privilege == "ADMIN");
        return owner == null ? null : ToPerson(owner);
    }

    public bool HasAnyPerson() => ConnectionHelper.WithSession(session => session.Query<DBPerson>().Any());

    /// <summary>
    /// Retired people are never matched, and ordering by id makes the lowest id win. For example,
    /// administrators with ids 3 and 7 give 3.
    /// </summary>
    private static DBPerson FindPerson(System.Linq.Expressions.Expression<Func<DBPerson, bool>> match) =>
        ConnectionHelper.WithSession(session => session.Query<DBPerson>().Where(p => !p.Retired).Where(match).OrderBy(p => p.Id).FirstOrDefault());

    private static Person ToPerson(DBPerson person) => new() { Mail = person.Mail, Privilege = person.Privilege };
}
