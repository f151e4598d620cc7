using BusinessObjects;
using BusinessObjects.BusinessObjects;
using System.Collections.Concurrent;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Anonymous market-data-only integration with the Gate.io public v4 market-data endpoints
    /// (no API key or account). All open-order, position, balance and trade work is a no-op and
    /// order placement is unsupported.
    /// </summary>
    public class GateioService : MarketDataOnlyCryptoService
    {
        public GateioService(GateioMarketDataService market)
            : base(market, "Account operations are not yet supported on the Gate.io provider")
        {
        }
    }
}
