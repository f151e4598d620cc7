namespace BusinessLogic.Repo.Domain;

/// <summary>A person's spending category.</summary>
public class DBCategory
{
    public virtual int Id { get; set; }

    public virtual int PersonId { get; set; }

    public virtual string Name { get; set; }

    /// <summary>Place in the person's list, from 0.</summary>
    public virtual int SortOrder { get; set; }

    public virtual bool Archived { get; set; }
}
