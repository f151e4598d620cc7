// Stand-in stub of AutoMapper's mapper, not the real library. A registered pair is mapped by
// creating the destination and copying each source property of the same name (ignoring case),
// converting values through the registered maps, collections, enums and plain conversions.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AutoMapper;

/// <summary>
/// Walks the source graph recursively and gives a source met again the same destination; unlike
/// AutoMapper, IMapper here has only Map&lt;TDestination&gt;(object).
/// </summary>
public interface IMapper
{
    TDestination Map<TDestination>(object source);
}

public class Mapper : IMapper
{
    private readonly HashSet<(Type Source, Type Destination)> _maps;

    public Mapper(MapperConfiguration configuration)
    {
        _maps = configuration.Maps;
    }

    public TDestination Map<TDestination>(object source) =>
        (TDestination)Convert(source, typeof(TDestination), new Dictionary<(object, Type), object>(ReferenceKey.Comparer))!;

    private object? Convert(object? source, Type destination, Dictionary<(object, Type), object> done)
    {
        if (source is null)
            return destination.IsValueType && Nullable.GetUnderlyingType(destination) is null ? Activator.CreateInstance(destination) : null;

        if (IsRegistered(source.GetType(), destination))
            return MapObject(source, destination, done);
        if (destination.IsInstanceOfType(source))
            return source;

        if (source is IEnumerable items && source is not string && ElementType(destination) is { } element)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element))!;
            foreach (var item in items)
                list.Add(Convert(item, element, done));
            if (!destination.IsArray)
                return list;
            var array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        var target = Nullable.GetUnderlyingType(destination) ?? destination;
        if (target == typeof(string))
            return source.ToString();
        if (target.IsEnum)
            return source is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, source);
        if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            return System.Convert.ChangeType(source is Enum ? System.Convert.ToInt64(source) : source, target);

        // AutoMapper throws AutoMapperMappingException for an unmapped pair; this stub throws
        // InvalidOperationException.
        throw new InvalidOperationException($"Missing map from {source.GetType().Name} to {destination.Name}");
    }

    /// <summary>Also true for a subclass of a registered source, such as a lazy-loading proxy.</summary>
    private bool IsRegistered(Type source, Type destination)
    {
        for (var type = source; type is not null; type = type.BaseType)
            if (_maps.Contains((type, destination)))
                return true;
        return false;
    }

    private object MapObject(object source, Type destination, Dictionary<(object, Type), object> done)
    {
        // An object met again in the same graph maps to the same destination, so cycles end.
        if (done.TryGetValue((source, destination), out var mapped))
            return mapped;

        // Needs a public parameterless constructor, whereas AutoMapper can also build the
        // destination through a constructor with arguments.
        var result = Activator.CreateInstance(destination)!;
        done[(source, destination)] = result;
        var sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        // Only same-named properties are copied; AutoMapper's flattening, such as Customer.Name
        // into CustomerName, is not done here.
        foreach (var property in destination.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanWrite || property.GetIndexParameters().Length > 0 || !sourceProperties.TryGetValue(property.Name, out var from))
                continue;
            property.SetValue(result, Convert(from.GetValue(source), property.PropertyType, done));
        }
        return result;
    }

    private static Type? ElementType(Type destination)
    {
        if (destination.IsArray)
            return destination.GetElementType();
        if (!destination.IsGenericType)
            return null;
        var definition = destination.GetGenericTypeDefinition();
        return definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>)
               || definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>)
            ? destination.GetGenericArguments()[0]
            : null;
    }

    /// <summary>Compares the source part of a key by reference, not by Equals.</summary>
    private sealed class ReferenceKey : IEqualityComparer<(object, Type)>
    {
        public static readonly ReferenceKey Comparer = new();

        public bool Equals((object, Type) x, (object, Type) y) => ReferenceEquals(x.Item1, y.Item1) && x.Item2 == y.Item2;

        public int GetHashCode((object, Type) key) => HashCode.Combine(RuntimeHelpers.GetHashCode(key.Item1), key.Item2);
    }
}
