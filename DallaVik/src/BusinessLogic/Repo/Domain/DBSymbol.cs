/*
 * A Symbol row that bots and advisers reference through SymbolId.
 */
namespace BusinessLogic.Repo.Domain;

public class DBSymbol
{
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }

    public virtual string Description { get; set; }

    public virtual bool Retired { get; set; }
}
