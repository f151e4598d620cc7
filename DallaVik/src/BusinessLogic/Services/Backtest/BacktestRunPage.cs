namespace BusinessLogic.Services.Backtest;

/// <summary>Behind the Pro plan gate: no implementation yet, members only as the controller uses them.</summary>
public class BacktestRunPage
{
}
