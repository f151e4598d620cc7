namespace BusinessLogic.Services.Backtest;

/// <summary>Imported backtest runs. Behind the Pro plan gate: declared, not implemented.</summary>
public interface IBacktestImportService
{
    BacktestImportResult ImportFolder(string folder);

    BacktestImportResult ImportJson(string json, string fileName);

    BacktestRunPage GetRuns(BacktestRunQuery query);

    /// <summary>Null when there is no such run.</summary>
    BacktestRunDetail GetRun(int id);

    string GetRunSetContent(int id, out string fileName);

    BacktestSaveSetResult SaveRunSetToTester(int id, string fileName);

    /// <summary>False when there is no such run.</summary>
    bool DeleteRun(int id);
}
