// Stand-in stub of Kucoin.Net's paged list, not the real library.
namespace Kucoin.Net.Objects.Models;

public class KucoinPaginated<T>
{
    public required T[] Items { get; init; }
}
