/*
 * Exposes the Spending Pro budgets, recurring items, merchant rules, statement import, trends and
 * CSV export under api/spending, and the class-level RequiresPlan attribute gates them all. Almost
 * every action is a one-line pass-through: it resolves a service from Program.Container and calls
 * it with the inherited PersonId, so each call is scoped to the current person. ExportCsv is the
 * exception. It checks the metered "exports" limit first, then builds the CSV. It counts one
 * export use only after the CSV is built, and returns the file with a UTF-8 byte-order mark.
 */
using Autofac;
using BusinessLogic.Features;
using BusinessLogic.Services.Spending;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace DallaVik.Controllers;

/// <summary>
/// Spending Pro module: budgets, recurring, merchant rules and statement
/// import. Requires the SpendingPro plan.
/// </summary>
[ApiController]
[Route("api/spending")]
[RequiresPlan(PlanType.SpendingPro)]
public class SpendingProController : SpendingControllerBase
{
  /// <summary>
  /// Each property calls Resolve on every access, so the instance lifetime follows the container
  /// registration.
  /// </summary>
  private static IBudgetService Budgets => Program.Container.Resolve<IBudgetService>();
  private static IRecurringService Recurring => Program.Container.Resolve<IRecurringService>();
  private static IRuleService Rules => Program.Container.Resolve<IRuleService>();
  private static IImportService Import => Program.Container.Resolve<IImportService>();
  private static IExportService Export => Program.Container.Resolve<IExportService>();

  // ---- budgets -----------------------------------------------------------
  [HttpGet("budgets")]
  public ActionResult<List<BudgetStatusDto>> GetBudgets([FromQuery] string month) =>
    Ok(Budgets.MonthStatus(PersonId, month));

  /// <summary>
  /// Responds with a list of budget statuses instead of the single changed limit.
  /// </summary>
  [HttpPost("budgets")]
  public ActionResult<List<BudgetStatusDto>> SetBudget([FromBody] BudgetInput input) =>
    Ok(Budgets.SetLimit(PersonId, input));

  /// <summary>
  /// The month string is passed unparsed to the service, which decides what "last month" is
  /// relative to it.
  /// </summary>
  [HttpPost("budgets/copy-last")]
  public ActionResult<List<BudgetStatusDto>> CopyLastMonth([FromQuery] string month) =>
    Ok(Budgets.CopyLastMonth(PersonId, month));

  // ---- recurring ---------------------------------------------------------
  [HttpGet("recurring")]
  public ActionResult<List<RecurringDto>> GetRecurring() => Ok(Recurring.List(PersonId));

  [HttpPost("recurring")]
  public ActionResult<RecurringDto> SaveRecurring([FromBody] RecurringDto recurring) =>
    Ok(Recurring.Save(PersonId, recurring));

  /// <summary>
  /// The int route constraint means a non-numeric id matches no route, giving 404; success returns
  /// 204 with no body.
  /// </summary>
  [HttpDelete("recurring/{id:int}")]
  public IActionResult DeleteRecurring(int id)
  {
    Recurring.Delete(PersonId, id);
    return NoContent();
  }

  /// <summary>
  /// When the query string omits days, 7 is used.
  /// </summary>
  [HttpGet("recurring/upcoming")]
  public ActionResult<List<UpcomingDto>> Upcoming([FromQuery] int days = 7) =>
    Ok(Recurring.Upcoming(PersonId, days));

  // ---- merchant rules ----------------------------------------------------
  [HttpGet("rules")]
  public ActionResult<List<RuleDto>> GetRules() => Ok(Rules.List(PersonId));

  [HttpPost("rules")]
  public ActionResult<RuleDto> SaveRule([FromBody] RuleDto rule) => Ok(Rules.Save(PersonId, rule));

  [HttpDelete("rules/{id:int}")]
  public IActionResult DeleteRule(int id)
  {
    Rules.Delete(PersonId, id);
    return NoContent();
  }

  /// <summary>
  /// The body is a list of rule ids, handed unchanged to Rules.Reorder, and the response is the
  /// resulting rule list.
  /// </summary>
  [HttpPost("rules/reorder")]
  public ActionResult<List<RuleDto>> ReorderRules([FromBody] List<int> ids) =>
    Ok(Rules.Reorder(PersonId, ids));

  /// <summary>
  /// Builds a rule from an existing transaction of the current person, identified by txnId.
  /// </summary>
  [HttpPost("rules/from-transaction/{txnId:int}")]
  public ActionResult<RuleDto> RuleFromTransaction(int txnId) =>
    Ok(Rules.CreateFromTransaction(PersonId, txnId));

  // ---- statement import --------------------------------------------------
  [HttpGet("import/profile")]
  public ActionResult<ImportProfileDto> ImportProfile([FromQuery] int accountId) =>
    Ok(Import.GetProfile(PersonId, accountId));

  /// <summary>
  /// Allows request bodies up to 20,000,000 bytes (about 20 MB) for preview, which overrides the
  /// server default for this action only.
  /// </summary>
  [HttpPost("import/preview")]
  [RequestSizeLimit(20_000_000)]
  public ActionResult<ImportPreviewDto> ImportPreview([FromBody] ImportPreviewRequest request) =>
    Ok(Import.Preview(PersonId, request));

  /// <summary>
  /// Commit allows larger bodies than preview, up to 50,000,000 bytes.
  /// </summary>
  [HttpPost("import/commit")]
  [RequestSizeLimit(50_000_000)]
  public ActionResult<ImportBatchDto> ImportCommit([FromBody] ImportCommitRequest request) =>
    Ok(Import.Commit(PersonId, request));

  [HttpGet("import/batches")]
  public ActionResult<List<ImportBatchDto>> ImportBatches() => Ok(Import.Batches(PersonId));

  /// <summary>
  /// Reverses the import batch with this id and returns that batch's updated record.
  /// </summary>
  [HttpPost("import/batches/{id:int}/undo")]
  public ActionResult<ImportBatchDto> UndoImport(int id) => Ok(Import.Undo(PersonId, id));

  // ---- trends ------------------------------------------------------------
  [HttpGet("reports/trends")]
  public ActionResult<TrendsDto> Trends([FromQuery] string from, [FromQuery] string to) =>
    Ok(Transactions.Trends(PersonId, from, to));

  /// <summary>Runs the filtered transaction query server-side and returns it as
  /// a CSV download (metered by the "exports" feature).</summary>
  [HttpGet("export")]
  public async Task<IActionResult> ExportCsv([FromQuery] TxnFilter filter)
  {
    // Resolved here rather than as a class property, because only this action uses it.
    var features = Program.Container.Resolve<IFeatureService>();
    // The limit is checked before any work. A refused request returns 403 with ProblemDetails that
    // quote the plan's limit, and it does not add to the usage count.
    if (!await features.IsWithinLimitAsync("exports"))
      return StatusCode(StatusCodes.Status403Forbidden, new ProblemDetails
      {
        Status = StatusCodes.Status403Forbidden,
        Title = "Export limit reached",
        Detail = $"This plan allows {features.GetLimit("exports")} exports per month.",
        Instance = Request.Path
      });

    // A missing query yields a default filter, and Skip is forced to 0 so the export starts at the
    // first matching row whatever paging the client sent.
    filter ??= new TxnFilter();
    filter.Skip = 0;
    var csv = Export.TransactionsCsv(PersonId, filter);
    // Usage is incremented only after TransactionsCsv returns, so an exception while building the
    // CSV does not count against the monthly limit.
    await features.IncrementUsageAsync("exports", 1);

    // GetPreamble on a UTF8Encoding built with true gives the three UTF-8 byte-order-mark bytes,
    // which are prepended so readers that look for a BOM detect the encoding.
    var bytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true)
      .GetPreamble().Concat(Encoding.UTF8.GetBytes(csv)).ToArray();
    // The file name carries the server's local date as yyyy-MM-dd.
    return File(bytes, "text/csv", $"transactions-{DateTime.Today:yyyy-MM-dd}.csv");
  }
}
