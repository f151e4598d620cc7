/*
 * Retired alerts stay in the Alert table; DataService.GetDataAlerts leaves them out unless
 * showRetired is true, and UpdateAlert overwrites every field.
 */
using BusinessObjects;

namespace BusinessLogic.Repo.Domain;

/// <summary>A stored price alert.</summary>
public class DBAlert
{
    public virtual int Id { get; set; }

    public virtual string Name { get; set; }

    public virtual AlertType Typ { get; set; }

    public virtual string Symbol { get; set; }

    public virtual short Dir { get; set; }

    public virtual decimal Price { get; set; }

    public virtual string Data { get; set; }

    public virtual bool Retired { get; set; }
}
