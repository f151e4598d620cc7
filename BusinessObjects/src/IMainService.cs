using Autofac;

namespace BusinessObjects;

/// <summary>
/// The main service: the container the services resolve from, and the stored objects by entity.
/// </summary>
public interface IMainService
{
    ILifetimeScope Container { get; }

    /// <summary>Retired objects are left out unless showRetired is true.</summary>
    IEnumerable<object> GetObjects(EntitiesEnum entityType, bool showRetired = false);
}
