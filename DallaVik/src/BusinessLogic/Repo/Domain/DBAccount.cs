using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Repo.Domain;

public class DBAccount
{
    public virtual int Id { get; set; }

    public virtual string Description { get; set; }

    public virtual bool Retired { get; set; }

    /// <summary>The person whose spending account this is; empty for an account of no person.</summary>
    public virtual int? PersonId { get; set; }

    public virtual AccountType? Type { get; set; }
}
