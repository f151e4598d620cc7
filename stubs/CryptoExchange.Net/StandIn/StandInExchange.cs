// Stand-in for the exchanges themselves, shared by every exchange client stub; not part of the
// real CryptoExchange.Net. Reads the stand-in state file and runs each request against it.
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Newtonsoft.Json;

namespace CryptoExchange.Net.StandIn;

public static class StandInExchange
{
    /// <summary>Environment variable that points at another state file.</summary>
    public const string PathVariable = "EXCHANGE_STANDIN_STATE";

    private static readonly object Gate = new();
    private static readonly JsonSerializerSettings JsonSettings = new() { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
    private static StandInStateFile? _state;
    private static (string Path, DateTime Written, long Length) _loaded;

    /// <summary>EXCHANGE_STANDIN_STATE, else exchange-state.json beside the program.</summary>
    public static string StatePath =>
        Environment.GetEnvironmentVariable(PathVariable) is { Length: > 0 } path
            ? path
            : Path.Combine(AppContext.BaseDirectory, "exchange-state.json");

    /// <summary>
    /// Runs the answer against the exchange's section under one lock, so orders placed or
    /// cancelled change the state every later answer sees. The file is read again when it or the
    /// setting changes, which drops such changes.
    /// </summary>
    public static Task<WebCallResult<T>> Answer<T>(string exchange, Func<ExchangeState, T> answer) =>
        Task.FromResult(Run(exchange, answer));

    /// <summary>Pushes a tick built from the symbol's current price every TickMilliseconds until
    /// the subscription is closed; an unknown symbol is refused.</summary>
    public static WebSocketResult<UpdateSubscription> Subscribe<T>(string exchange, string symbol, Func<PriceState, T> tick, Action<DataEvent<T>> handler)
    {
        var check = Run(exchange, state => state.Price(symbol));
        if (!check.Success)
            return new WebSocketResult<UpdateSubscription>(check.Error!);

        int period;
        lock (Gate)
            period = Math.Max(10, _state!.TickMilliseconds);
        return new WebSocketResult<UpdateSubscription>(new UpdateSubscription(new TickFeed<T>(exchange, symbol, period, tick, handler)));
    }

    private static WebCallResult<T> Run<T>(string exchange, Func<ExchangeState, T> answer)
    {
        lock (Gate)
        {
            try
            {
                var state = Load();
                if (!state.Exchanges.TryGetValue(exchange, out var section))
                    throw new StandInException($"{exchange} is not in the stand-in state {_loaded.Path}");
                return new WebCallResult<T>(answer(section));
            }
            catch (Exception e) when (e is StandInException or JsonException or IOException)
            {
                return new WebCallResult<T>(new ServerError(e.Message));
            }
        }
    }

    private static StandInStateFile Load()
    {
        var path = StatePath;
        var file = new FileInfo(path);
        if (!file.Exists)
            throw new StandInException($"Stand-in exchange state {path} not found");

        var stamp = (path, file.LastWriteTimeUtc, file.Length);
        if (_state is null || stamp != _loaded)
        {
            _state = JsonConvert.DeserializeObject<StandInStateFile>(File.ReadAllText(path), JsonSettings)
                     ?? throw new StandInException($"Stand-in exchange state {path} is empty");
            _loaded = stamp;
        }
        return _state;
    }

    private sealed class TickFeed<T> : IDisposable
    {
        private readonly string _exchange;
        private readonly string _symbol;
        private readonly int _period;
        private readonly Func<PriceState, T> _tick;
        private readonly Action<DataEvent<T>> _handler;
        private readonly Timer _timer;
        private volatile bool _closed;

        public TickFeed(string exchange, string symbol, int period, Func<PriceState, T> tick, Action<DataEvent<T>> handler)
        {
            _exchange = exchange;
            _symbol = symbol;
            _period = period;
            _tick = tick;
            _handler = handler;
            _timer = new Timer(_ => Push(), null, period, Timeout.Infinite);
        }

        private void Push()
        {
            if (_closed)
                return;
            var data = Run(_exchange, state => _tick(state.Price(_symbol)));
            try
            {
                if (data.Success)
                    _handler(new DataEvent<T>(data.Data, _symbol));
            }
            catch
            {
                // A failing handler does not end the feed.
            }
            try
            {
                if (!_closed)
                    _timer.Change(_period, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            _closed = true;
            _timer.Dispose();
        }
    }
}
