namespace BusinessLogic.Repo.Domain;

/// <summary>An account's balance on a day.</summary>
public class DBAccountState
{
    public virtual int Id { get; set; }

    public virtual int AccountId { get; set; }

    public virtual DateTime Date { get; set; }

    public virtual decimal Balance { get; set; }
}
