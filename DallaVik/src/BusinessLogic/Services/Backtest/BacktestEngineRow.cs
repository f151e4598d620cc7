namespace BusinessLogic.Services.Backtest;

/// <summary>Behind the Pro plan gate: no implementation yet, members only as the controller uses them.</summary>
public class BacktestEngineRow
{
    public string Strategy { get; set; }
    public string EngineVersion { get; set; }
    public string Description { get; set; }
    public string Timeframe { get; set; }
    public string Params { get; set; }
}
