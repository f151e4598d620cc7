namespace BusinessLogic.Services.Backtest;

/// <summary>Walk-forward jobs. Behind the Pro plan gate: declared, not implemented.</summary>
public interface IWalkForwardService
{
    /// <summary>The walk-forward id first, then its job ids.</summary>
    List<string> Start(WalkForwardRequest request);

    /// <summary>The job's state; null when there is no such job.</summary>
    object Get(string wfId);
}
