namespace BusinessLogic.Services.Backtest;

/// <summary>The strategy tester's decision cache. Behind the Pro plan gate: declared, not implemented.</summary>
public interface IBacktestDecisionCache
{
    Task<List<BacktestEngineRow>> ListEnginesAsync(CancellationToken ct);

    Task<List<BacktestPrewarmSymbolResult>> PrewarmAsync(BacktestPrewarmRequest request, CancellationToken ct);

    Task<List<BacktestDecisionRow>> GetDecisionsAsync(string symbol, string strategy, DateTime from, DateTime to,
        string engineVersion, CancellationToken ct);
}
