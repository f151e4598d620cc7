using BusinessLogic;
using BusinessObjects;

namespace DallaVik.CryptoExchanges;

/// <summary>
/// Every registered market data provider, by name. Default follows PrimaryCryptoSource as
/// MainServerModule picks the crypto service: missing means Hyperliquid, an unknown name KuCoin.
/// </summary>
public class CryptoExchangeRegistry : ICryptoExchangeRegistry
{
    private readonly List<IMarketDataProvider> providers;

    public CryptoExchangeRegistry(IEnumerable<IMarketDataProvider> providers)
    {
        this.providers = providers.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public IReadOnlyCollection<IMarketDataProvider> Providers => providers;

    /// <summary>Null when no provider has the name; case is ignored.</summary>
    public IMarketDataProvider Get(string name) =>
        providers.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    public IMarketDataProvider Default => Get(XTradeConfig.Self().PrimaryCryptoSource ?? "Hyperliquid") ?? Get("KuCoin");
}
