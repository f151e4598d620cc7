/*
 * Looks up market data providers by name and exposes the full set plus a default.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

public interface ICryptoExchangeRegistry
{
    IReadOnlyCollection<IMarketDataProvider> Providers { get; }

    IMarketDataProvider Get(string name);

    IMarketDataProvider Default { get; }
}
