using Autofac;
using BusinessLogic.Features;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers;

/// <summary>
/// In-app support endpoints: the support account probe and bug-report filing.
/// All business logic lives in BugReportService.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class SupportController : BaseController
{
  private static BugReportService Service => Program.Container.Resolve<BugReportService>();

  /// <summary>Support account state as reported by BugReportService.</summary>
  [HttpGet("account")]
  public async Task<ActionResult<SupportAccountState>> Account()
  {
    var result = await Service.GetAccountAsync();
    return Ok(result);
  }

  /// <summary>Bug report form submission: subject + message. Returns the new
  /// bug's id and URL on success, otherwise the service's status code with
  /// its error message.</summary>
  [HttpPost("bug-report")]
  [ProducesResponseType(200)]
  public async Task<ActionResult> BugReport([FromBody] BugReportRequest request)
  {
    // A null body is passed through as null subject and message, leaving validation and the error
    // status to the service.
    BugReportResult result = await Service.SubmitAsync(request?.Subject, request?.Message);
    // On failure the service's own status code is returned, so this can be a non-200 despite the
    // declared 200 response type.
    return result.Success
      ? Ok(new { id = result.Id, url = result.Url })
      : StatusCode(result.Status, new { error = result.Error });
  }

  /// <summary>Bug report submission body.</summary>
  public class BugReportRequest
  {
    public string Subject { get; set; }
    public string Message { get; set; }
  }
}
