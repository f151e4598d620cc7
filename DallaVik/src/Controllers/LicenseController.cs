using Autofac;
using BusinessLogic.Features;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers;

/// <summary>
/// Licensing: "who may use this instance". The action endpoints (activate,
/// import, deactivate) are restricted to the <c>admin</c> policy.
/// </summary>
[Authorize(AuthenticationSchemes = "Bearer")]
[ApiController]
[Route("api/[controller]")]
public class LicenseController : BaseController
{
    private readonly ILicenseService _license;

    /// <summary>
    /// The service parameter is optional. When it is not supplied, the service is resolved from
    /// Program.Container if it is registered there.
    /// </summary>
    public LicenseController(ILicenseService? license = null)
    {
        _license = license ?? (Program.Container?.IsRegistered<ILicenseService>() == true
            ? Program.Container.Resolve<ILicenseService>()
            : null!);
    }

    /// <summary>GET /api/license/status — the cached (and, when stale,
    /// freshly validated) license state.</summary>
    [HttpGet("status")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<LicenseStateDto>> GetStatus()
    {
        try
        {
            // Bounded: UI polling can never stall on a slow licensing server.
            var refresh = _license.RefreshIfStaleAsync();
            // Whichever task finishes first wins. Past 10 seconds the cached state is returned,
            // and the refresh is left running unawaited.
            var state = await Task.WhenAny(refresh, Task.Delay(TimeSpan.FromSeconds(10))) == refresh
                ? await refresh
                : _license.GetState();
            return Ok(LicenseStateDto.From(state));
        }
        catch (Exception ex)
        {
            log.Error(ex, "[License] status failed");
            // A failed refresh still answers 200 with the cached state, so status polling never
            // gets an error code.
            return Ok(LicenseStateDto.From(_license.GetState()));
        }
    }

    /// <summary>POST /api/license/activate — redeem a license key for this
    /// machine. 200 → active (or trial); 400 → key refused (body carries
    /// the state DTO with kind/message).</summary>
    [HttpPost("activate")]
    [Authorize(Policy = "admin"), ]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<LicenseStateDto>> Activate([FromBody] ActivateRequest request)
    {
        // A missing body and a blank key both stop here. This guarantees request.LicenseKey is
        // non-blank below.
        if (string.IsNullOrWhiteSpace(request?.LicenseKey))
            return BadRequest(new { error = "A license key is required" });

        var state = await _license.ActivateAsync(request.LicenseKey);
        // Trial counts as success here as well as Active. Import tests IsActive instead.
        if (state.Kind is not (LicenseStatusKind.Active or LicenseStatusKind.Trial))
        {
            log.Warning("[License] activation did not yield a license: {Kind} — {Message}",
                state.Kind, state.Message);
            // The 400 body carries the full masked state, so the caller can show its kind and
            // message.
            return BadRequest(new { error = state.Message, state = LicenseStateDto.From(state) });
        }

        return Ok(LicenseStateDto.From(state));
    }

    /// <summary>POST /api/license/import — install a signed license token
    /// directly.</summary>
    [HttpPost("import")]
    [Authorize(Policy = "admin"), ]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public ActionResult<LicenseStateDto> Import([FromBody] ImportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request?.Token))
            return BadRequest(new { error = "A license token is required" });

        var state = _license.ImportToken(request.Token);
        if (!state.IsActive)
        {
            log.Warning("[License] token import did not yield a license: {Kind} — {Message}",
                state.Kind, state.Message);
            return BadRequest(new { error = state.Message, state = LicenseStateDto.From(state) });
        }

        return Ok(LicenseStateDto.From(state));
    }

    /// <summary>POST /api/license/deactivate — release this machine's seat.
    /// 502s if the licensing server did not confirm the release: the license
    /// is kept rather than dropped.</summary>
    [HttpPost("deactivate")]
    [Authorize(Policy = "admin"), ]
    [ProducesResponseType(200)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<LicenseStateDto>> Deactivate()
    {
        var released = await _license.DeactivateAsync();
        // When the server did not confirm the release, nothing else is read. The 502 tells the
        // caller the license was kept.
        if (!released)
        {
            return Problem(
                "licensing.example did not release this machine's seat, so the license was kept. " +
                "Check the connection and try again.",
                instance: "Error",
                statusCode: 502);
        }

        // The state is re-read after the release, because the call returns only a flag.
        var dto = LicenseStateDto.From(_license.GetState());
        // This is always true here, since the false case returned above. Every other response
        // leaves it null.
        dto.SeatReleased = released;
        return Ok(dto);
    }
}

/// <summary>Body of POST /api/license/activate.</summary>
public class ActivateRequest
{
    public string? LicenseKey { get; set; }
}

/// <summary>Body of POST /api/license/import.</summary>
public class ImportRequest
{
    /// <summary>Signed license token exactly as issued.</summary>
    public string? Token { get; set; }
}

/// <summary>License state. The license key is masked.</summary>
public class LicenseStateDto
{
    /// <summary>Name of the license status kind.</summary>
    public string? Kind { get; set; }

    /// <summary>Plan name.</summary>
    public string? Plan { get; set; }

    /// <summary>License key with all but the first and last groups masked.</summary>
    public string? LicenseKey { get; set; }

    /// <summary>Expiry instant, if any.</summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>Days left in the trial; null when not on trial.</summary>
    public int? TrialDaysLeft { get; set; }

    public bool IsTrial { get; set; }

    /// <summary>When this machine was activated.</summary>
    public DateTime? ActivatedAt { get; set; }

    public bool IsOffline { get; set; }

    public bool IsActive { get; set; }

    public string? Message { get; set; }

    /// <summary>Only set on a deactivate response: whether the licensing
    /// server confirmed the seat release.</summary>
    public bool? SeatReleased { get; set; }

    /// <summary>
    /// The key is passed through Mask before it reaches any reply.
    /// </summary>
    public static LicenseStateDto From(LicenseState s) => new()
    {
        Kind = s.Kind.ToString(),
        Plan = s.PlanName,
        LicenseKey = Mask(s.LicenseKey),
        ExpiresAt = s.ExpiresAt,
        TrialDaysLeft = s.TrialDaysLeft,
        IsTrial = s.IsTrial,
        ActivatedAt = s.ActivatedAt,
        IsOffline = s.IsOffline,
        IsActive = s.IsActive,
        Message = s.Message
    };

    /// <summary>
    /// Keys with three or more dash groups keep their first and last group, so "AB12-CD34-EF56"
    /// becomes "AB12-****-EF56". Other keys keep only their last four characters, so "ABCDEFGH"
    /// becomes "****EFGH". Keys of four characters or fewer become "****", and a null or empty key
    /// gives null.
    /// </summary>
    private static string? Mask(string? key) =>
        string.IsNullOrEmpty(key)
            ? null
            : key.Split('-') is { Length: >= 3 } parts
                ? string.Join("-", parts.Select((p, i) =>
                    i == 0 || i == parts.Length - 1 ? p : new string('*', p.Length)))
                : key.Length <= 4 ? "****" : new string('*', key.Length - 4) + key[^4..];
}
