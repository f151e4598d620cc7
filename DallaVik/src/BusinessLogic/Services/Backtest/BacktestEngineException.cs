namespace BusinessLogic.Services.Backtest;

/// <summary>The backtest engine could not be reached or failed.</summary>
public class BacktestEngineException : Exception
{
    public BacktestEngineException(string message, Exception inner = null) : base(message, inner) { }
}
