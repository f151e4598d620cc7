using BusinessLogic;
using BusinessObjects;
using CryptoExchange.Net.SharedApis;
using GateIo.Net.Clients;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Gate.io prices and candles through the public v4 spot market data, with no key or account.
    /// Pairs are spelled like "BTC_USDT".
    /// </summary>
    public class GateioMarketDataService : SharedApiMarketDataProviderBase
    {
        private GateIoRestClient _client;

        public GateioMarketDataService(IWebLog webLog)
            : base(webLog)
        {
        }

        public override string Name => "Gateio";

        protected override char SymbolSeparator => '_';

        protected override bool IsLocallyEnabled => XTradeConfig.Self()?.EnabledLocalCrypto == true;

        protected override void CreateClient()
        {
            _client = new GateIoRestClient();
        }

        protected override ISpotTickerRestClient TickerClient => _client?.SpotApi.SharedClient;

        protected override IKlineRestClient KlineClient => _client?.SpotApi.SharedClient;

        protected override (string BaseCurrency, string QuoteCurrency) HealthProbeSymbol => ("BTC", "USDT");

        /// <summary>
        /// The quote as asked, then USDT for a USD quote, since pairs are quoted in USDT.
        /// </summary>
        protected override IEnumerable<string> BuildQuoteCandidates(string quote)
        {
            yield return quote.ToUpperInvariant();
            if (quote.Equals("USD", StringComparison.OrdinalIgnoreCase))
                yield return "USDT";
        }
    }
}
