using Autofac;
using BusinessLogic.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers
{
  /// <summary>
  /// Update check endpoints: cached status, manual check and check settings.
  /// </summary>
  [ApiController]
  [Route("api/[controller]")]
  public class UpdateController : BaseController
  {
    private static UpdateCheckService Service =>
      Program.Container.Resolve<UpdateCheckService>();

    // GET /api/update/status — current update-check state.
    [HttpGet("status")]
    public async Task<ActionResult<UpdateCheckStatus>> Status(CancellationToken ct)
    {
      UpdateCheckStatus status = await Service.Get(ct);
      return Ok(status);
    }

    // POST /api/update/check — perform an explicit manual check and return
    // the resulting status.
    [HttpPost("check")]
    public async Task<ActionResult<UpdateCheckStatus>> Check(CancellationToken ct)
    {
      UpdateCheckStatus status = await Service.Check(ct);
      return Ok(status);
    }

    // PUT /api/update/settings — persist the on/off toggle and the check
    // interval (1-720 h). Admin-only. Returns the updated status.
    [HttpPut("settings")]
    [Authorize(Policy = "admin")]
    public ActionResult<UpdateCheckStatus> Settings([FromBody] UpdateSettingsRequest request)
    {
      // A missing or unparseable body binds to null and gets a 400 with the expected shape.
      if (request == null) return BadRequest("Body must be {enabled, intervalHours}.");
      // A null IntervalHours does not match the pattern and passes, so only the on/off toggle may
      // be sent; the range check applies only when an interval is given.
      if (request.IntervalHours is < 1 or > 720)
        return BadRequest("intervalHours must be between 1 and 720.");
      // Both nullable values are forwarded as-is, so the service decides what an omitted field
      // means.
      return Ok(Service.SaveSettings(request.Enabled, request.IntervalHours));
    }

    /// <summary>PUT /api/update/settings body.</summary>
    public class UpdateSettingsRequest
    {
      /// <summary>On/off switch for automatic checks.</summary>
      public bool? Enabled { get; set; }
      /// <summary>Check interval in hours; must be 1..720 when given.</summary>
      public int? IntervalHours { get; set; }
    }
  }
}
