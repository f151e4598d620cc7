using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

/// <summary>
/// The sign-in lookups of the people table.
/// </summary>
public interface IDataService
{
    /// <summary>Null when the user is unknown, retired, or the password is wrong.</summary>
    Person? LoginPerson(string mail, string password);

    /// <summary>The administrator who owns a desktop vault; null when there is none.</summary>
    Person? FindVaultOwner();

    bool HasAnyPerson();
}
