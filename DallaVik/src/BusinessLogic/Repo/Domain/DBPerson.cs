namespace BusinessLogic.Repo.Domain;

public class DBPerson
{
    /// <summary>The administrator a new database is seeded with.</summary>
    public const string SeedAdministrator = "admin@dallavik.local";

    public virtual int Id { get; set; }

    public virtual string Mail { get; set; }

    /// <summary>"ADMIN" for an administrator.</summary>
    public virtual string Privilege { get; set; }

    /// <summary>Salted hash, see PasswordHash.</summary>
    public virtual string Password { get; set; }

    public virtual bool Retired { get; set; }
}
