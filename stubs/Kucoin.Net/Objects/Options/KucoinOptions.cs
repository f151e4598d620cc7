// Stand-in stub of Kucoin.Net's client options, not the real library.
namespace Kucoin.Net.Objects.Options;

public class KucoinRestOptions
{
    public KucoinCredentials? ApiCredentials { get; set; }
}

public class KucoinSocketOptions
{
    public KucoinCredentials? ApiCredentials { get; set; }
}
