/*
 * Lists every setting the settings page shows, each with an area, label, help text, kind, default
 * and display order within its area. Db and App build each SettingDefinition and fix where its
 * value is read: Database entries from the Settings rows, AppSettings entries from IConfiguration.
 * SettingsService returns All as the schema and uses Find to resolve values and to validate saves.
 * When the stored value is empty, it falls back to the entry's default.
 */
using BusinessLogic.Features;
using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Services.Settings;

/// <summary>
/// One definition per setting that some line of the code reads. Database settings are the
/// Settings rows (Propertyname, Value); AppSettings ones come from the configuration
/// (appsettings.json, environment or command line), and their defaults are the code's own.
/// </summary>
public static class SettingsCatalog
{
    /// <summary>
    /// The effect text for entries whose value is only read at start.
    /// </summary>
    private const string Restart = "Takes effect after a restart.";

    /// <summary>
    /// Order numbers restart at 1 in each area. For Integer entries Db also sets bounds that Save
    /// enforces: UpdateCheck.IntervalHours accepts 1 to 720, so "0" gets "Must be at least 1." and
    /// "721" gets "Must be at most 720.". The KuCoin account ids have a floor of 0 and no ceiling,
    /// and Telegram.ChatId has neither, since a comparison with a null bound is false. Defaults are
    /// text, so with no UpdateCheck.Enabled row GetValue returns "true". EnableAlerts and the
    /// Server App entries pass effect and order positionally.
    /// </summary>
    public static readonly IReadOnlyList<SettingDefinition> All = new[]
    {
        Db("PrimaryCryptoSource", "Crypto", "Primary crypto source", "The exchange the crypto positions and balances come from: Hyperliquid, Coinbase, Gateio or KuCoin. Empty means Hyperliquid; any other name means KuCoin.", SettingKind.CryptoSources, null, effect: Restart, order: 1),
        Db("EnabledLocalCrypto", "Crypto", "Local crypto", "Open the exchange clients in this process: the market data of every source, KuCoin with the API credentials below.", SettingKind.Boolean, "false", order: 2),
        Db("KuCoinAPIKey", "Crypto", "KuCoin API key", "", SettingKind.Secret, null, effect: Restart, order: 3),
        Db("KuCoinAPISecret", "Crypto", "KuCoin API secret", "", SettingKind.Secret, null, effect: Restart, order: 4),
        Db("KuCoinPassPhrase", "Crypto", "KuCoin API passphrase", "", SettingKind.Secret, null, effect: Restart, order: 5),
        Db("KuCoinRiskAccountId", "Crypto", "KuCoin risk account", "The account KuCoin's bitcoin and altcoin balance is written to.", SettingKind.Integer, "0", 0, null, order: 6),
        Db("KuCoinStableAccountId", "Crypto", "KuCoin stable account", "The account KuCoin's stablecoin balance is written to.", SettingKind.Integer, "0", 0, null, order: 7),
        Db("HyperliquidWalletAddress", "Crypto", "Hyperliquid wallet", "The public wallet address whose Hyperliquid positions and balances are read.", SettingKind.WalletAddress, null, order: 8),
        Db("CryptoAPIKey", "Crypto", "Crypto API key", "Callers that are not signed in send it in the X-Crypto-API-Key header. With no key set, only this machine may call the crypto endpoints.", SettingKind.Secret, null, order: 9),
        App("FrontendConfig:cryptoApiKey", "Crypto", "Front end crypto API key", "A second accepted X-Crypto-API-Key.", SettingKind.Secret, null, order: 10),
        App("EnableAlerts", "Crypto", "Alerts", "Alert subscriptions open KuCoin websockets; only self-hosted, online crypto instances should enable them.", SettingKind.Boolean, "false", Restart, 11),

        Db("Telegram.BotToken", "Notifications", "Telegram bot token", "The bot the Telegram notifier sends alerts with.", SettingKind.Secret, null, order: 1),
        Db("Telegram.ChatId", "Notifications", "Telegram chat", "The chat the alerts are sent to.", SettingKind.Integer, null, order: 2),
        App("Telegram:ApiUrl", "Notifications", "Telegram Bot API server", "Another Bot API server than Telegram's own; empty means Telegram's.", SettingKind.Text, null, order: 3),

        Db("Support.Token", "Support", "Support account", "The token of this installation's account at the support server; bug reports are filed with it.", SettingKind.Secret, null, order: 1),
        App("Support:ServerUrl", "Support", "Support server", "Where bug reports are filed.", SettingKind.Text, BugReportService.DefaultServerUrl, order: 2),

        Db("UpdateCheck.Enabled", "Updates", "Check for updates", "Ask the update feed for a newer version by itself.", SettingKind.Boolean, "true", order: 1),
        Db("UpdateCheck.IntervalHours", "Updates", "Check interval (hours)", "How often the update feed is asked.", SettingKind.Integer, "24", 1, 720, order: 2),
        App("Updates:FeedUrl", "Updates", "Update feed", "Answers the latest version.", SettingKind.Text, UpdateCheckService.DefaultFeedUrl, order: 3),

        App("Database", "Server", "Database file", "The SQLite database outside desktop mode; in desktop mode it is vault.db in DALLAVIK_DATA_DIR.", SettingKind.Path, "dallavik.db", Restart, 1),
        App("Jwt:Key", "Server", "Token signing key", "Without one a random key is made at start, so sign-ins last until the process stops.", SettingKind.Secret, null, Restart, 2),
        App("Jwt:Issuer", "Server", "Token issuer", "", SettingKind.Text, "DallaVik", Restart, 3),
        App("Jwt:Audience", "Server", "Token audience", "", SettingKind.Text, "DallaVik", Restart, 4),
        App("AllowDefaultCredentials", "Server", "Default password from other machines", "Lets an account that still has the default password sign in from another machine.", SettingKind.Boolean, "false", order: 5),
        App("LocalApiKey", "Server", "Local API key", "Callers that are not signed in and not on this machine send it in the X-DallaVik-Key header.", SettingKind.Secret, null, order: 6),
        App("LocalApiTrustedNetworks", "Server", "Trusted networks", "Comma- or semicolon-separated IPs or CIDR ranges whose callers need no sign-in; empty means none.", SettingKind.Text, null, order: 7),
        App("Licensing:ServerUrl", "Server", "Licensing server", "", SettingKind.Text, LicenseService.DefaultServerUrl, Restart, 8),
    };

    /// <summary>
    /// A linear search that compares keys with ordinal, case-sensitive equality. An unknown or null
    /// key gives null, which GetValue turns into an ArgumentException and Save into an "Unknown
    /// setting." error.
    /// </summary>
    public static SettingDefinition Find(string key) => All.FirstOrDefault(d => d.Key == key);

    /// <summary>
    /// Database entries are the only ones that carry Min and Max; the fixed false and the three
    /// nulls are the same for every entry.
    /// </summary>
    private static SettingDefinition Db(string key, string area, string label, string description, SettingKind kind, string @default,
        decimal? min = null, decimal? max = null, string effect = null, int order = 0) =>
        new(key, area, label, description, kind, SettingSource.Database, @default, false, min, max, null, null, null, effect, order);

    /// <summary>
    /// Keys with a colon are configuration section paths, so "Jwt:Key" is the Key value inside the
    /// Jwt section. Save rejects every entry built here.
    /// </summary>
    private static SettingDefinition App(string key, string area, string label, string description, SettingKind kind, string @default,
        string effect = null, int order = 0) =>
        new(key, area, label, description, kind, SettingSource.AppSettings, @default, false, null, null, null, null, null, effect, order);
}
