using BusinessLogic;
using BusinessObjects;
using CryptoExchange.Net.SharedApis;
using HyperLiquid.Net.Clients;

namespace DallaVik.CryptoExchanges
{
    /// <summary>
    /// Hyperliquid spot prices and candles through its public market data, with no key or
    /// wallet. Spot pairs are quoted in USDC and spelled like "UBTC/USDC"; <see cref="Client"/>
    /// also serves HyperliquidService's wallet-address queries.
    /// </summary>
    public class HyperliquidMarketDataService : SharedApiMarketDataProviderBase
    {
        // Unit-Protocol assets trade on Hyperliquid spot under a "U" name (BTC as UBTC), the same
        // list HyperliquidService maps back to the canonical symbol.
        private static readonly HashSet<string> UnitAssets = new(StringComparer.OrdinalIgnoreCase) {
            "BTC", "ETH", "SOL", "FART", "PUMP"
        };

        private static readonly HashSet<string> UsdQuotes = new(StringComparer.OrdinalIgnoreCase) {
            "USD", "USDT", "USDC"
        };

        public HyperliquidMarketDataService(IWebLog webLog)
            : base(webLog)
        {
        }

        /// <summary>Null until Init creates it.</summary>
        public HyperLiquidRestClient Client { get; private set; }

        public override string Name => "Hyperliquid";

        protected override char SymbolSeparator => '/';

        protected override bool IsLocallyEnabled => XTradeConfig.Self()?.EnabledLocalCrypto == true;

        protected override void CreateClient()
        {
            Client = new HyperLiquidRestClient();
        }

        protected override ISpotTickerRestClient TickerClient => Client?.SpotApi.SharedClient;

        protected override IKlineRestClient KlineClient => Client?.SpotApi.SharedClient;

        /// <summary>The exchange's own token, listed on spot under its plain name.</summary>
        protected override (string BaseCurrency, string QuoteCurrency) HealthProbeSymbol => ("HYPE", "USDC");

        /// <summary>
        /// The quote as asked, then USDC for any dollar quote, since spot pairs are quoted in USDC.
        /// </summary>
        protected override IEnumerable<string> BuildQuoteCandidates(string quote)
        {
            yield return quote.ToUpperInvariant();
            if (UsdQuotes.Contains(quote) && !quote.Equals("USDC", StringComparison.OrdinalIgnoreCase))
                yield return "USDC";
        }

        protected override IEnumerable<string> BuildBaseCandidates(string baseCcy)
        {
            yield return baseCcy.ToUpperInvariant();
            if (UnitAssets.Contains(baseCcy))
                yield return "U" + baseCcy.ToUpperInvariant();
        }
    }
}
