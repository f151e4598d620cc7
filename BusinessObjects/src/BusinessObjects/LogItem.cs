using System;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>
    /// The log catalog entry with configuration
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// The property is named Name but serves as the identifier, so it should be unique across
        /// log items.
        /// </summary>
        public String Name { get; set; }  // this is in fact ID
        public String? TabTitle { get; set; }  // title of tab
        public String DataSource { get; set; }  // initial value of data
        public String TextChangedEvent { get; set; }  // event name emitted
        public String Theme { get; set; }  // color theme/style of the tab
        public String Path { get; set; }  // path to the file in which logs are stored
        public String LogType { get; set; }  // type of log shown
        public string? Broker { get; set; }  // optional broker filter (for "bots")
        public bool Retired { get; set; }
    }

    /// <summary>
    /// Helpers for log keys. Dynamic bot keys are "bots:SYMBOL:STRATEGY" (e.g. "bots:BTCUSDT:pyth"),
    /// falling back to the "default" strategy when none is given.
    /// </summary>
    public static class LogKeys
    {
        public const string BotsPrefix = "bots:";

        /// <summary>Dynamic log key for a bot instance: "bots:SYMBOL:STRATEGY".</summary>
        public static string ForBot(string symbol, string strategy)
        {
            // Symbol is not checked for ':'; a symbol containing one would be split at its first
            // colon by TryParseBotKey.
            if (string.IsNullOrWhiteSpace(symbol)) throw new ArgumentException("symbol required", nameof(symbol));
            // A blank strategy becomes "default", so ForBot("BTCUSDT", "") and ForBot("BTCUSDT",
            // "default") yield the same key.
            if (string.IsNullOrWhiteSpace(strategy)) strategy = "default";
            return $"{BotsPrefix}{symbol}:{strategy}";
        }

        /// <summary>Parses a "bots:SYMBOL:STRATEGY" key into its parts; false when the key isn't a bot key.</summary>
        public static bool TryParseBotKey(string key, out string? symbol, out string? strategy)
        {
            symbol = null;
            strategy = null;
            // The prefix match is ordinal and case-sensitive, so "BOTS:..." is not a bot key.
            if (string.IsNullOrEmpty(key) || !key.StartsWith(BotsPrefix, StringComparison.Ordinal)) return false;

            var rest = key.Substring(BotsPrefix.Length);
            var sep = rest.IndexOf(':');
            // Rejects an empty symbol ("bots::x") and an empty strategy ("bots:BTC:"); a key with
            // no second colon also fails.
            if (sep <= 0 || sep >= rest.Length - 1) return false;
            symbol = rest.Substring(0, sep);
            // Everything after the first colon is the strategy, so "bots:BTC:a:b" parses as symbol
            // "BTC", strategy "a:b".
            strategy = rest.Substring(sep + 1);
            return true;
        }
    }
}
