using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BusinessLogic.Services.Backtest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Exposes the strategy tester decision cache, the imported backtest runs and the
    /// Monte Carlo and walk-forward services.
    /// </summary>
    [Route("api/backtest")]
    [RequiresPlan(BusinessLogic.Features.PlanType.Pro)]    // backtest history + bulk export are Pro depth
    public class BacktestController : BaseController
    {
        private static IBacktestDecisionCache Cache =>
            Program.Container.Resolve<IBacktestDecisionCache>();

        private static IBacktestImportService Runs =>
            Program.Container.Resolve<IBacktestImportService>();

        private static IBacktestMonteCarloService MonteCarlo =>
            Program.Container.Resolve<IBacktestMonteCarloService>();

        private static IWalkForwardService WalkForward =>
            Program.Container.Resolve<IWalkForwardService>();

        // GET api/backtest/engines -- the known strategy engines with their version, description,
        // timeframe and parameters.
        [HttpGet("engines")]
        public async Task<IActionResult> Engines(CancellationToken ct)
        {
            var engines = await Cache.ListEnginesAsync(ct);
            return Ok(engines.Select(e => new
            {
                e.Strategy, e.EngineVersion, e.Description, e.Timeframe, e.Params,
            }));
        }

        // POST api/backtest/prewarm -- trigger the decision-cache pre-warm and return the
        // per-symbol results.
        [HttpPost("prewarm")]
        public async Task<ActionResult<System.Collections.Generic.List<BacktestPrewarmSymbolResult>>> Prewarm([FromBody] BacktestPrewarmRequest request, CancellationToken ct)
        {
            var results = await Cache.PrewarmAsync(request, ct);
            return Ok(results);
        }

        // GET api/backtest/decisions?symbol=BTCUSDT&strategy=Fib882&from=2024-01-01&to=2024-06-01
        [HttpGet("decisions")]
        public async Task<ActionResult<System.Collections.Generic.List<BacktestDecisionRow>>> Decisions(
            [FromQuery] string symbol,
            [FromQuery] string strategy,
            [FromQuery] DateTime from,
            [FromQuery] DateTime to,
            [FromQuery] string engineVersion,
            CancellationToken ct)
        {
            var rows = await Cache.GetDecisionsAsync(symbol, strategy,
                DateTime.SpecifyKind(from, DateTimeKind.Utc),
                DateTime.SpecifyKind(to, DateTimeKind.Utc),
                engineVersion, ct);

            return Ok(rows);
        }

        // =================================================================
        // Backtest RUN import (distinct from the decision-cache endpoints above)
        // =================================================================

        // POST api/backtest/import -- import one backtest-run folder ({Folder: path}) into
        // the local runs DB.
        [HttpPost("import")]
        public ActionResult<BacktestImportResult> Import([FromBody] ImportRequest request)
        {
            return Ok(Runs.ImportFolder(request?.Folder));
        }

        // POST api/backtest/import/file -- import a single run .json uploaded as
        // multipart/form-data, field "file".
        [HttpPost("import/file")]
        [RequestSizeLimit(256 * 1024 * 1024)]
        public async Task<ActionResult<BacktestImportResult>> ImportFile(IFormFile file, CancellationToken ct)
        {
            if (file == null || file.Length == 0)
                return BadRequest(new Microsoft.AspNetCore.Mvc.ProblemDetails { Title = "Invalid request", Detail = "a non-empty 'file' is required" });

            using var reader = new StreamReader(file.OpenReadStream());
            var json = await reader.ReadToEndAsync(ct);
            return Ok(Runs.ImportJson(json, file.FileName));
        }

        // GET api/backtest/runs -- the comparison/review list of runs, with filters.
        [HttpGet("runs")]
        public ActionResult<BacktestRunPage> RunsPage([FromQuery] BacktestRunQuery query)
        {
            return Ok(Runs.GetRuns(query));
        }

        // GET api/backtest/runs/{id} -- one run's full detail.
        [HttpGet("runs/{id:int}")]
        public ActionResult<BacktestRunDetail> Run(int id)
        {
            var detail = Runs.GetRun(id);
            return detail == null ? NotFound() : Ok(detail);
        }

        // GET api/backtest/runs/{id}/set -- the run's tester .set file as a download.
        [HttpGet("runs/{id:int}/set")]
        public IActionResult DownloadRunSet(int id)
        {
            if (Runs.GetRun(id) == null)
                return NotFound();

            var content = Runs.GetRunSetContent(id, out var fileName);
            return File(Encoding.UTF8.GetBytes(content), "text/plain; charset=utf-8", fileName);
        }

        // POST api/backtest/runs/{id}/save-set -- writes the run's parameter .set into the
        // strategy tester folder.
        [HttpPost("runs/{id:int}/save-set")]
        public ActionResult<BacktestSaveSetResult> SaveRunSet(int id, [FromBody] BacktestSaveSetRequest request)
        {
            if (Runs.GetRun(id) == null)
                return NotFound();

            return Ok(Runs.SaveRunSetToTester(id, request?.FileName));
        }

        // DELETE api/backtest/runs/{id} -- removes the run and its data.
        [HttpDelete("runs/{id:int}")]
        public IActionResult DeleteRun(int id)
        {
            return Runs.DeleteRun(id) ? NoContent() : NotFound();
        }

        // POST api/backtest/runs/{id}/montecarlo  body {permutations}  -- Monte Carlo analysis
        // of the run's trades.
        [HttpPost("runs/{id:int}/montecarlo")]
        public async Task<IActionResult> RunMonteCarlo(int id, [FromBody] BacktestMonteCarloRequest request, CancellationToken ct)
        {
            if (Runs.GetRun(id) == null)
                return NotFound();

            var result = await MonteCarlo.RunAsync(id, request, ct);
            return Ok(result);
        }

        // POST api/backtest/walkforward -- start a walk-forward job; returns its id and the job ids.
        [HttpPost("walkforward")]
        public IActionResult StartWalkForward([FromBody] WalkForwardRequest request)
        {
            var ids = WalkForward.Start(request);
            return Ok(new { wfId = ids[0], jobIds = ids });
        }

        // GET api/backtest/walkforward/{wfId}  -- the walk-forward job's state.
        [HttpGet("walkforward/{wfId}")]
        public IActionResult GetWalkForward(string wfId)
        {
            var dto = WalkForward.Get(wfId);
            return dto == null ? NotFound() : Ok(dto);
        }

        // import body — the run folder to import.
        public class ImportRequest
        {
            public string? Folder { get; set; }
        }
    }
}
