namespace BusinessLogic.Repo.Domain;

/// <summary>An expert adviser; its Id is the magic number its orders carry.</summary>
public class DBAdviser
{
    public virtual int Id { get; set; }

    public virtual DBSymbol Symbol { get; set; }
}
