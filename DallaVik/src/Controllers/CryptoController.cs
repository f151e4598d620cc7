using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;
using BusinessLogic;
using BusinessLogic.Services;
using BusinessLogic.Services.Settings;
using BusinessObjects.BusinessObjects;
using Microsoft.AspNetCore.Http;
using BusinessObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;


namespace DallaVik.Controllers
{
    /// <summary>
    /// Guards the crypto endpoints. A signed-in caller passes. Otherwise the
    /// <c>X-Crypto-API-Key</c> header must match one of the configured keys, compared in constant
    /// time; the published default key never counts. With no key configured at all, only a direct
    /// loopback caller is let in. Rejections log only the caller IP and key FINGERPRINTS, never a key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class CryptoAccessAttribute : Attribute, IAllowAnonymous, IAuthorizationFilter
    {
        // The previously-hardcoded, published secret. It is never accepted as a key.
        public const string PublishedDefaultKey = "Crypto-key-1234567890";

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (IsAuthorized(context.HttpContext))
            {
                return;
            }

            context.Result = new UnauthorizedObjectResult(new
            {
                error = "Invalid or missing API key",
                header = "X-Crypto-API-Key",
                status = 401
            });
        }

        public static bool IsAuthorized(HttpContext http)
        {
            // An authenticated user is allowed regardless of the key header.
            bool signedIn = http.User?.Identity?.IsAuthenticated == true;
            // A signed-in caller passes before any configuration is read.
            if (signedIn) return true;

            // The null check allows for a context that has no service provider, where only the
            // XTradeConfig key can be a candidate.
            var config = http.RequestServices?.GetService<IConfiguration>();

            // Candidate accepted secrets: the frontend config's cryptoApiKey, then the configured
            // CryptoAPIKey. Blank values and the published default are dropped.
            var candidates = new[]
                {
                    config?["FrontendConfig:cryptoApiKey"],
                    XTradeConfig.Self()?.CryptoAPIKey
                }
                .Select(k => k?.Trim())
                .Where(k => !string.IsNullOrEmpty(k) && !IsPublishedDefaultKey(k))
                .Distinct(StringComparer.Ordinal)
                .ToArray();

            // After filtering, "nothing configured" also covers config that holds only blanks or
            // the published default, so setting the default key falls back to loopback-only.
            if (candidates.Length == 0)
            {
                // With no key configured at all, the caller gets in only if it never left the machine.
                return RequestOrigin.IsLoopback(http);
            }

            // The presented key is trimmed just like the candidates, so stray whitespace in the
            // header does not cause a rejection.
            string presented = http.Request.Headers["X-Crypto-API-Key"].FirstOrDefault()?.Trim();
            bool ok = false;
            // Every candidate is tried with no early exit, so the time taken does not reveal which
            // key matched or where in the list it stood.
            foreach (var candidate in candidates)
            {
                ok |= RequestOrigin.KeyMatches(presented, candidate);
            }

            // Only rejections are logged; an accepted request leaves no entry here.
            if (!ok)
            {
                // Log the caller and key FINGERPRINTS (never the keys themselves) so a rejection
                // can be diagnosed, not just observed.
                Log.Warning("[CryptoAccess] Rejected {Path} from {Ip}: presented key {Presented}, accepted {Accepted}",
                    http.Request.Path,
                    http.Connection.RemoteIpAddress,
                    KeyFingerprint(presented),
                    string.Join(",", candidates.Select(KeyFingerprint)));
            }

            return ok;
        }


        /// <summary>Short fingerprint of a key — safe for logs (never logs the raw key).</summary>
        public static string KeyFingerprint(string key) =>
            DallavikPyAuth.KeyFingerprint(key);

        /// <summary>True when <paramref name="key"/> equals the insecure, published fallback. Such a
        /// key is never accepted.</summary>
        public static bool IsPublishedDefaultKey(string key) =>
            string.Equals(key, PublishedDefaultKey, StringComparison.Ordinal);
    }

    /// <summary>
    /// Settings page. Reading the schema and the current values is open; saving requires the
    /// "admin" policy.
    /// </summary>
    [Route("api/settings")]
    public class SettingsController : BaseController
    {
        /// <summary>
        /// Resolved from the container on each access, not held in the controller.
        /// </summary>
        private static SettingsService Service => Program.Container.Resolve<SettingsService>();

        [HttpGet("schema")]
        public ActionResult<IReadOnlyList<SettingDefinition>> Schema() => Ok(Service.GetSchema());

        [HttpGet]
        public ActionResult<SettingsSnapshot> Get() => Ok(Service.GetSnapshot());

        [HttpPut]
        [Authorize(Policy = "admin")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public IActionResult Save([FromBody] SettingsSaveRequest request)
        {
            // A missing body and a body with no Changes list are both rejected before the service
            // is called.
            if (request?.Changes == null)
                return BadRequest(new ValidationProblemDetails { Title = "Body must be {Changes: [{Key, Value}]}." });

            var result = Service.Save(request);
            // Any error rejects the whole request. The message says nothing was saved, and that
            // depends on Service.Save being all-or-nothing.
            if (result.Errors.Count > 0)
                return BadRequest(new ValidationProblemDetails(result.Errors.ToDictionary(e => e.Key, e => new[] { e.Value }))
                {
                    Title = "Some settings are invalid; nothing was saved.",
                    Status = 400
                });

            return Ok(result);
        }

        /// <summary>
        /// The host's time zones for the settings page's picker, ordered by base offset and then
        /// by display name. Offset sits alongside each row so the page can show one without a
        /// second lookup per option.
        /// </summary>
        [HttpGet("timezones")]
        public IActionResult TimeZones() =>
            Ok(TimeZoneInfo.GetSystemTimeZones()
                .OrderBy(tz => tz.BaseUtcOffset)
                .ThenBy(tz => tz.DisplayName, StringComparer.OrdinalIgnoreCase)
                .Select(tz => new
                {
                    id = tz.Id,
                    displayName = tz.DisplayName,
                    offsetMinutes = (int)tz.BaseUtcOffset.TotalMinutes
                })
                .ToList());

        /// <summary>
        /// The exchange registry's provider names (IMarketDataProvider.Name) for the crypto
        /// data-source picker, as a plain sorted string list.
        /// </summary>
        [HttpGet("cryptosources")]
        public IActionResult CryptoSources() =>
            Ok(Program.Container.Resolve<ICryptoExchangeRegistry>()
                .Providers
                .Select(p => p.Name)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList());
    }
}
