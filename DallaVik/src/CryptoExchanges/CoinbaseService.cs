using BusinessObjects;
using BusinessObjects.BusinessObjects;
using System.Collections.Concurrent;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Anonymous market-data-only integration with Coinbase's public Advanced Trade
    /// market-data endpoints (no API key or account). All open-order, position, balance
    /// and trade work is a no-op and order placement is unsupported.
    /// </summary>
    public class CoinbaseService : MarketDataOnlyCryptoService
    {
        public CoinbaseService(CoinbaseMarketDataService market)
            : base(market, "Account operations are not supported on the anonymous Coinbase provider")
        {
        }
    }
}
