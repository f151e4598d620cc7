namespace BusinessLogic.Repo.Domain;

/// <summary>How much of a metered metric was used in one month ("yyyy-MM", UTC).</summary>
public class DBFeatureUsage
{
    public virtual int Id { get; set; }

    public virtual string Metric { get; set; }

    public virtual string Month { get; set; }

    public virtual int Used { get; set; }
}
