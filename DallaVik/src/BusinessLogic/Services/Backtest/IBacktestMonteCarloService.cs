namespace BusinessLogic.Services.Backtest;

/// <summary>Monte Carlo analysis of a run's trades. Behind the Pro plan gate: declared, not implemented.</summary>
public interface IBacktestMonteCarloService
{
    Task<object> RunAsync(int runId, BacktestMonteCarloRequest request, CancellationToken ct);
}
