using BusinessLogic;
using BusinessObjects;
using Coinbase.Net.Clients;
using CryptoExchange.Net.SharedApis;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Coinbase prices and candles through the public Advanced Trade market data, with no key or
    /// account. Pairs are spelled like "BTC-USD".
    /// </summary>
    public class CoinbaseMarketDataService : SharedApiMarketDataProviderBase
    {
        private CoinbaseRestClient _client;

        public CoinbaseMarketDataService(IWebLog webLog)
            : base(webLog)
        {
        }

        public override string Name => "Coinbase";

        protected override char SymbolSeparator => '-';

        protected override bool IsLocallyEnabled => XTradeConfig.Self()?.EnabledLocalCrypto == true;

        protected override void CreateClient()
        {
            _client = new CoinbaseRestClient();
        }

        protected override ISpotTickerRestClient TickerClient => _client?.AdvancedTradeApi.SharedClient;

        protected override IKlineRestClient KlineClient => _client?.AdvancedTradeApi.SharedClient;

        protected override (string BaseCurrency, string QuoteCurrency) HealthProbeSymbol => ("BTC", "USD");

        /// <summary>
        /// The quote as asked, then USD for a stablecoin quote, since most pairs are quoted in USD.
        /// </summary>
        protected override IEnumerable<string> BuildQuoteCandidates(string quote)
        {
            yield return quote.ToUpperInvariant();
            if (quote.Equals("USDT", StringComparison.OrdinalIgnoreCase) || quote.Equals("USDC", StringComparison.OrdinalIgnoreCase))
                yield return "USD";
        }
    }
}
