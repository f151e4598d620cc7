using Autofac;
using BusinessObjects.BusinessObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#region interfaces
namespace BusinessObjects
{
    public interface IMarketScanService
    {
        bool IsRunning { get; }

        /// <summary>Default source; a request may override it per call.</summary>
        string DefaultSource { get; }

        MarketScanOptions DefaultOptions { get; }

        MarketScanResult Get(string source);

        Task<MarketScanRunSummary> RunAsync(string? source = null,
                                            MarketScanOptions? options = null,
                                            CancellationToken ct = default);
    }

    public interface IMessagingServer
    {
        public bool MulticastText(string text);
        public bool Start();
        public bool Stop();
    }

    public interface IMessagingService
    {
        IMessagingServer Server { get; }
        IMessagingServer LocalServer { get; }
        IMessagingServer Hub { get; }
        void Init();
        void SendMessage(BusinessObjects.WsMessage wsMessage);
        void SendMessage<T>(WsMessageType type, T obj);
        void SendTcpMessage(BusinessObjects.WsMessage wsMessage);
        void SendTcpMessage<T>(WsMessageType type, T obj);
    }

    public interface IMultiSourceCryptoService
    {
        /// <summary>Names of all enabled crypto providers.</summary>
        IReadOnlyList<string> EnabledProviderNames { get; }

        /// <summary>Check API status and local allocation per provider.</summary>
        Task<Dictionary<string, (string? Status, string Alloc)>> CheckHealthAsync();

        /// <summary>Return {providerName: price} for a trading pair, e.g. baseCurrency="BTC", quoteCurrency="USDT".</summary>
        Task<Dictionary<string, decimal?>> GetTickerPricesAsync(string baseCurrency, string quoteCurrency);

        /// <summary>Fetch historical klines from all enabled provider</summary>
        Task<Dictionary<string, List<decimal>>> FetchHistoricalKlinesAsync(
            string symbol, string interval, DateTime startTime, DateTime endTime);

        /// <summary> Fetches historical prices for a list of symbols using each enabled provider</summary>
        Task<Dictionary<string, Dictionary<string, decimal?>>> FetchHistoricalPricesAsync(
            HashSet<string> symbols, long timestamp);

        /// <summary>Return total balance in all wallets for a token, by provider.</summary>
        Task<Dictionary<string, decimal?>> GetTokenTotalBalancesAsync(string tokenSymbol);

        /// <summary>Load balances from every enabled provider.</summary>
        Task<Dictionary<string, TodayStat>> LoadBalancesAsync();

        Task<Dictionary<string, IReadOnlyList<PositionInfo>>> LoadPositionsAsync();
    }

    public interface IPortfolioService
    {
        Task SynchronizeVolume();
        Task SynchronizePrices();
        Task SynchronizeAccounts();

        bool Init();
        bool IsActive();

        /// <summary>Current Fear &amp; Greed index. Null when unavailable.</summary>
        Task<double?> FetchFearGreedIndexAsync();

        /// <summary>Current Altcoin Season index. Null when unavailable.</summary>
        Task<double?> FetchAltSeasonIndexAsync();

        Task<PortfolioHistoryPoint?> CaptureSnapshot(string snapshotType = "OnDemand",
                                                      double? fearGreedIndex = null, double? altSeasonIndex = null);
        Task<PortfolioChartData?> GetChartData(DateTime? fromDate = null, DateTime? toDate = null, string interval = "1d");
        List<PortfolioHistoryPoint> GetHistoryRange(DateTime fromDate, DateTime toDate, string? snapshotType = null);
        PortfolioStatistics GetStatistics(DateTime fromDate, DateTime toDate);
        void UpdateZScores(int rollingDays = 90);
        Task<int> CleanupOldSnapshots();
        Task<List<PortfolioView>> CalculatePriceDifferences(List<PortfolioView> portfolios, int intervalDays, string source = null);
    }

    public interface IPortfolioStrategyService
    {
        /// <summary>Registered strategy names.</summary>
        IReadOnlyList<string> Strategies { get; }

        /// <summary>Bar timeframe the last completed run used.</summary>
        string Timeframe { get; }

        bool IsRunning { get; }

        /// <summary>The latest result per strategy name.</summary>
        IReadOnlyList<PortfolioStrategyResult> GetAll();

        /// <summary>The universe the next run will scan.</summary>
        IReadOnlyList<PortfolioInstrument> ResolveInstruments();

        Task<PortfolioStrategyRunSummary> RunAsync(CancellationToken ct = default);
    }

    /// <summary>
    /// Queue of recommended orders awaiting approval.
    /// </summary>
    public interface IRecommendedOrdersService
    {
        /// <summary>Queue an order for approval. Returns the stored order's <see cref="RecommendedOrder.Id"/>.</summary>
        Guid Add(RecommendedOrder order);

        /// <summary>Queue several orders at once. Returns how many were stored.</summary>
        int AddRange(IEnumerable<RecommendedOrder> orders);

        /// <summary>Everything currently queued.</summary>
        IReadOnlyList<RecommendedOrder> GetAll();

        /// <summary>Only the queued orders whose <see cref="RecommendedOrder.Symbol"/> matches.</summary>
        IReadOnlyList<RecommendedOrder> GetBySymbol(string symbol);

        /// <summary>Remove a single order by its <see cref="RecommendedOrder.Id"/>. True if it was queued.</summary>
        bool Remove(Guid id);

        /// <summary>Empty the queue. Returns how many orders were discarded.</summary>
        int Clear();
    }

    /// <summary>
    /// Shared store of per-tag Claude session IDs
    /// </summary>
    public interface ISessionStore
    {
        string? Get(string tag);

        void Set(string tag, string sessionId);

        void Evict(string tag);

        /// <summary>One tag's diagnostics.</summary>
        SessionInfo GetInfo(string tag);

        /// <summary>Updates one tag's diagnostics after a turn; newSession counts a (re)start.</summary>
        void RecordRun(string tag, string sessionId, DateTime runUtc, string brokerDay, int contextTokens, string digest, bool newSession);

        /// <summary>Forget a tag's session AND diagnostics. True if something was stored.</summary>
        bool Remove(string tag);

        /// <summary>All known tags with their diagnostics.</summary>
        IReadOnlyDictionary<string, SessionInfo> Snapshot();
    }

    public interface ISignalHandler
    {
        SignalInfo ListenSignal(long flags, long objectId);
        void PostSignal(SignalInfo signal, IMessagingServer server);
        void ProcessMessage(WsMessage wsMessage, IMessagingServer server);
    }

    public interface ISignalReplyTarget
    {
        bool ReplyText(string text);
    }

    /// <summary>
    /// Per-day, per-symbol, per-strategy run counters.
    /// </summary>
    public interface ISymbolRunStatsService
    {
        /// <summary>Record one pipeline run for the symbol.</summary>
        void Record(string symbol, string strategy, int numTurns);

        /// <summary>Record from a Claude response.</summary>
        void Record(string symbol, string strategy, ClaudeResponse response);

        /// <summary>Today's per-symbol run stats.</summary>
        IReadOnlyDictionary<string, SymbolRunStats> GetTodayBySymbol();
    }

    /// <summary>
    /// Implementations are IDisposable, so whoever creates a connector is responsible for disposing
    /// it when done.
    /// </summary>
    public interface ITerminalConnector : IDisposable
    {
        bool Connect(Terminal toTerminal);
        public List<PositionInfo> GetActivePositions();
        void MarketOrder(SignalInfo signal, IExpert? adv);
        public Dictionary<int, IExpert> GetRunningAdvisers();
        public bool IsStopped();
    }

    public interface IWebLog
    {
        void Log(string message);
        void Log(string key, string message);
        void Error(Exception e);
        void Error(string s);
        void Error(string s, Exception e);
        string GetAllText();
        string GetAllText(string key);
        void ClearLog();
        void ClearLog(string key);
        void RemoveLog(string key);
        IEnumerable<string> GetKeys();
        void Info(object message);
        void Debug(object message);
    }
}
#endregion

#region objects
namespace BusinessObjects.BusinessObjects
{
    public interface ITelegramService
    {
        /// <summary>Whether the service is configured.</summary>
        bool IsConfigured { get; }

        Task SendMessage(long chatId, string text, string parseMode = "Markdown");

        Task<bool> TrySendMessage(long chatId, string text, string parseMode = "Markdown");
    }

    public interface Idable
    {
        int Id { get; set; }
        bool Retired { get; set; }
    }

    /// <summary>
    /// StringEnumConverter makes JSON carry member names, so renaming a member breaks existing
    /// payloads while reordering does not. An unset field holds Netting.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AccountMarginMode 
    { 
        Netting, 
        Hedging, 
        Exchange 
    }

    /// <summary>
    /// Without a converter, JSON carries the number, which follows declaration order (Checking 0
    /// through Crypto 3). Appending is harmless, but inserting or reordering changes the meaning of
    /// stored or sent values.
    /// </summary>
    public enum AccountType
    {
        Checking,
        Trading,
        CryptoStable,
        Crypto
    }

    public enum AggregationPeriod
    {
        Hour,
        Day,
        Week,
        Month
    }

    /// <summary>
    /// JSON carries the names, while casts to and from int use the explicit numbers. Both must stay
    /// stable.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DealEntry
    {
        IN     = 0,
        OUT    = 1,
        INOUT  = 2,
        OUT_BY = 3,
    }

    /// <summary>
    /// The numbers are explicit, so a new reason needs the next unused value, 11.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DealReason
    {
        CLIENT           = 0,
        MOBILE           = 1,
        WEB              = 2,
        EXPERT           = 3,
        SL               = 4,
        TP               = 5,
        SO               = 6, // Stop Out
        ROLLOVER         = 7,
        VMARGIN          = 8, // Variational Margin
        SPLIT            = 9,
        CORPORATE_ACTION = 10,
    }

    /// <summary>
    /// Names travel in JSON. Position (0) is the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PositionKind
    {
        Position,
        PendingOrder
    }

    public enum ENUM_ORDERROLE
    {
        RegularTrail,
        ShouldBeClosed,
        History,
        PendingLimit,
        PendingStop,
        LongInvestment,
        ShortInvestment,
        RealPendingLimit,
        RealPendingStop,
        PendingSmartOrder,
        RegularSmartOrder,
        PendingPriceAlert,
    }

    /// <summary>
    /// OrderScope is set to 3, so no member has 2. GlobalScope (0) is the default of an unset
    /// field.
    /// </summary>
    public enum EnumExpertValueScope
    {
        GlobalScope,
        ExpertScope,
        OrderScope = 3
    }
    /// <summary>
    /// ValueUndefined is 0, so a field that was never assigned reads as undefined rather than as a
    /// real type.
    /// </summary>
    public enum EnumExpertValueType
    {
        ValueUndefined,
        ValueInteger,
        ValueShort,
        ValueDouble,
        ValueString,
        ValueBool
    }
    /// <summary>
    /// Only some members have explicit values, and each one without a value is one more than the
    /// member before it. Inserting a member in the middle therefore renumbers every later code up
    /// to SIGNAL_LAST. Any code or stored data that relies on the numbers would then disagree.
    /// </summary>
    public enum EnumSignals
    {
        SIGNAL_FIRST = 1000,
        SIGNAL_CHECK_HEALTH = 1001,
        /// <summary>
        /// The implicit run continues from 1001, so this is 1002 and SIGNAL_WARN_NEWS is 1006. No
        /// member has 1007 or 1008.
        /// </summary>
        SIGNAL_DEALS_HISTORY,
        SIGNAL_CHECK_BALANCE,
        SIGNAL_UPDATE_RATES,
        SIGNAL_ACTIVE_ORDERS,
        SIGNAL_WARN_NEWS,
        SIGNAL_INIT_EXPERT = 1009,
        SIGNAL_DEINIT_EXPERT,
        SIGNAL_SAVE_EXPERT,
        /// <summary>
        /// No member has 1012. The run that follows is 1014 to 1019, ending at SIGNAL_TODAYS_STAT.
        /// </summary>
        SIGNAL_POST_LOG = 1013,
        SIGNAL_UPDATE_EXPERT,
        SIGNAL_MARKET_MANUAL_ORDER,
        SIGNAL_MARKET_EXPERT_ORDER,
        SIGNAL_MARKET_FROMPENDING_ORDER,
        SIGNAL_CLOSE_POSITION,
        SIGNAL_TODAYS_STAT,
        /// <summary>
        /// No member has 1020 or 1021. The run that follows is 1023 to 1039.
        /// </summary>
        SIGNAL_CHECK_TRADEALLOWED = 1022,
        SIGNAL_LEVELS4SYMBOL,
        SIGNAL_STARTSERVER,
        SIGNAL_STOPSERVER,
        SIGNAL_GETMAINLOGPATH,
        SIGNAL_SAVELEVELS4SYMBOL,
        SIGNAL_ADD_ORDERS,
        SIGNAL_DELETE_ORDERS,
        SIGNAL_UPDATE_ORDERS,
        SIGNAL_LOAD_OBJECT,
        SIGNAL_SAVE_OBJECT,
        SIGNAL_GET_SIGNAL_FROMCACHE,
        SIGNAL_ALERT,
        SIGNAL_SENDAIALERT,
        SIGNAL_ALERTLEVEL,
        SIGNAL_CHECK_AISIGNAL,
        SIGNAL_EXTRACT_ORDERS,
        /// <summary>
        /// This is 1039. A new signal added just after it takes 1040 and leaves every existing
        /// number unchanged. Codes are meant to stay inside the 1000–2000 range set by SIGNAL_FIRST
        /// and SIGNAL_LAST.
        /// </summary>
        SIGNAL_BACKTEST_DECISION,
        SIGNAL_LAST = 2000,
    }

    /// <summary>
    /// Stored as short. No member is 0, so a default-initialized value matches neither Debit nor
    /// Credit.
    /// </summary>
    public enum LedgerDirection : short
    {
        Debit = 1,
        Credit = 2,
    }

    /// <summary>
    /// Stored as short with explicit values. Opening (0) is what an unset field holds, so a new
    /// entry type needs an unused number and must not reuse 0.
    /// </summary>
    public enum LedgerEntryType : short
    {
        Opening = 0,    // Initial balance (no counter-entry)
        Sync = 1,       // Exchange-synced movements (auto-imported)
        Deposit = 2,    // Manual deposit
        Withdrawal = 3, // Manual withdrawal
        Correction = 4, // Manual correction, balance fix
        Adjustment = 5, // Reconciliation adjustment
        Expense = 6,    // Business expense
        Income = 7,     // Revenue
        Transfer = 8,   // Internal movement between accounts
    }

    /// <summary>
    /// Serialized by number in declaration order (DBRecord 0, ColdWallet 2), so new kinds belong at
    /// the end.
    /// </summary>
    public enum PortfolioType
    {
        DBRecord,
        KucoinRecord,
        ColdWallet
    }

    /// <summary>
    /// Names travel in JSON, so renaming a kind breaks saved or sent settings. Text (0) is the
    /// default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SettingKind
    {
        Text,           // free string
        Integer,        // whole number
        Decimal,        // floating point
        Boolean,
        Secret,         // string whose value must never be returned to a client
        Path,           // filesystem path string
        TimeZone,       // IANA time zone name, e.g. Europe/Zurich
        CryptoSources,  // list of crypto source codes
        MetaSymbolList, // list of symbol codes, e.g. "AAPL,MSFT"
        WalletAddress,  // wallet address text
    }

    /// <summary>
    /// Names travel in JSON. Database (0) is the default of an unset field.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SettingSource
    {
        Database,
        AppSettings
    }

    /// <summary>
    /// No member has the value 4. Auto (0) is the value of any field never set.
    /// </summary>
    public enum SignalFlags
    {
        Auto = 0,
        Server = 1,
        Expert = 2,
        Cluster = 3,
        AllTerminals = 5
    }

    /// <summary>
    /// Serialized by number in declaration order, from Currencies 0 to CryptoPortfolio 7. New types
    /// belong at the end.
    /// </summary>
    public enum SymbolType
    {
        Currencies, Metals, Indexes, Commodities, Cryptos, Stocks, ETF, CryptoPortfolio
    }

    /// <summary>
    /// NoBlockchain is 0, so it is the value of any field never set. The rest are numbered by
    /// position, so new networks belong at the end.
    /// </summary>
    public enum BlockchainNetworkType
    {
        NoBlockchain,
        EthereumBlockchain,
        SolanaBlockchain,
        TronBlockchain,
        BaseBlockchain,
        DogeBlockchain,
        BitcoinBlockchain,
        BinanceBlockchain,
        OptimismBlockchain,
        LitecoinBlockchain,
        XrpBlockchain,
        HyperliquidBlockchain,
        DecredBlockchain,
        MoneroBlockchain,
        ZcashBlockchain
    }

    /// <summary>
    /// Unknown (0) is the value of any result whose status was never set.
    /// </summary>
    public enum TestStatus
    {
        Unknown,
        Accepted,
        Rejected,
        Suspended,
        Other
    }

    public enum TimePeriod
    { 
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// This enum has no StringEnumConverter, so Newtonsoft.Json writes it as a number. The explicit
    /// values keep each number's meaning fixed. A new type takes 17.
    /// </summary>
    public enum WsMessageType
    {
        WriteLog = 0,
        ClearLog = 1,
        GetAllText = 2,
        InsertPosition = 3,
        UpdatePosition = 4,
        RemovePosition = 5,
        GetAllPositions = 6,
        GetAllPerformance = 7,
        ChartValue = 8,
        ChartDone = 9,
        GetAllCapital = 10,
        GetLevels = 11,
        GetCryptoPositions = 12,
        UpdateCryptoPosition = 13,
        UpdateBalance = 14,
        BacktestProgress = 15,
        SpendingAlert = 16
    }
}
#endregion
