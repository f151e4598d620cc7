namespace BusinessLogic.Repo.Domain;

/// <summary>A trading terminal, known by its account number.</summary>
public class DBTerminal
{
    public virtual int Id { get; set; }

    public virtual long AccountNumber { get; set; }

    public virtual string Broker { get; set; }

    public virtual string Currency { get; set; }
}
