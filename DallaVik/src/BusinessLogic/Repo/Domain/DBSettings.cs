namespace BusinessLogic.Repo.Domain;

/// <summary>One stored setting: its key and its value as text.</summary>
public class DBSettings
{
    public virtual int Id { get; set; }

    public virtual string Propertyname { get; set; }

    public virtual string Value { get; set; }

    public virtual string Description { get; set; }
}
