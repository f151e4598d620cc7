// Stand-in stub of AutoMapper's configuration (profiles, CreateMap, MapperConfiguration), not the
// real library.
using Microsoft.Extensions.Logging;

namespace AutoMapper;

public interface IMapperConfigurationExpression
{
    void AddProfile(Profile profile);
}

/// <summary>A set of maps; a subclass calls CreateMap in its constructor.</summary>
public abstract class Profile
{
    internal HashSet<(Type Source, Type Destination)> Maps { get; } = new();

    public void CreateMap<TSource, TDestination>() => Maps.Add((typeof(TSource), typeof(TDestination)));
}

public class MapperConfiguration : IMapperConfigurationExpression
{
    internal HashSet<(Type Source, Type Destination)> Maps { get; } = new();

    /// <summary>The logger factory is taken and not used by the stand-in.</summary>
    public MapperConfiguration(Action<IMapperConfigurationExpression> configure, ILoggerFactory loggerFactory)
    {
        configure(this);
    }

    void IMapperConfigurationExpression.AddProfile(Profile profile) => Maps.UnionWith(profile.Maps);

    public IMapper CreateMapper() => new Mapper(this);
}
