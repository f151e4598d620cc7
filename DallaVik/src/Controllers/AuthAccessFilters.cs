using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using Autofac;
using BusinessLogic.Features;
using BusinessObjects.BusinessObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Shared gating predicates used by the access filters below.
    /// </summary>
    public static class RequestOrigin
    {
        /// <summary>
        /// True only for a direct loopback caller — no forwarding/proxy headers, so a request that
        /// arrived via a front-end reverse proxy (which connects from 127.0.0.1 and adds at
        /// least one of these headers) is NOT treated as local.
        /// </summary>
        public static bool IsLoopback(HttpContext context)
        {
            if (context.Request.Headers.ContainsKey("X-Forwarded-For") ||
                context.Request.Headers.ContainsKey("X-Real-IP") ||
                context.Request.Headers.ContainsKey("Forwarded"))
            {
                return false;
            }

            // With no peer address known (as for some in-process test hosts), the call is not
            // local.
            var addr = context.Connection.RemoteIpAddress;
            if (addr == null)
            {
                return false;
            }
            // Unmap ::ffff:127.0.0.1 (the dual-stack loopback form) before the loopback test.
            if (addr.IsIPv4MappedToIPv6)
            {
                addr = addr.MapToIPv4();
            }

            return IPAddress.IsLoopback(addr);
        }

        /// <summary>
        /// True if the direct peer falls inside any of the given trusted-network ranges
        /// (comma/semicolon-separated IPs or CIDRs, configured as <c>LocalApiTrustedNetworks</c>).
        /// The same XFF / Real-IP / Forwarded guard as <see cref="IsLoopback"/> applies: a proxied
        /// request never qualifies.
        ///
        /// Off when the list is unset or empty. Values are not validated for plausibility: a
        /// 0.0.0.0/0 range makes it an open door, so set it to the smallest range that covers your
        /// own devices.
        ///
        /// Not used by <see cref="CryptoAccessAttribute"/>.
        /// </summary>
        public static bool IsInTrustedNetwork(HttpContext context, string cidrList)
        {
            // An unset or blank list turns trusted-network access off entirely instead of matching
            // nothing by parsing.
            if (string.IsNullOrWhiteSpace(cidrList))
            {
                return false;
            }

            // This has to come before the address test: behind a proxy the peer is the proxy, so a
            // proxy inside the range would otherwise let every client through.
            if (context.Request.Headers.ContainsKey("X-Forwarded-For") ||
                context.Request.Headers.ContainsKey("X-Real-IP") ||
                context.Request.Headers.ContainsKey("Forwarded"))
            {
                return false;
            }

            var addr = context.Connection.RemoteIpAddress;
            if (addr == null)
            {
                return false;
            }
            // ::ffff:192.168.1.7 → 192.168.1.7, so an IPv4 CIDR range still matches a dual-stack
            // peer (the same normalisation IsLoopback does for 127.0.0.1 vs ::ffff:127.0.0.1).
            if (addr.IsIPv4MappedToIPv6)
            {
                addr = addr.MapToIPv4();
            }

            var entries = cidrList.Split(new[] { ',', ';' },
                StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in entries)
            {
                // A bare IP is an exact host, a prefix-length form a CIDR block; an entry that
                // fails to parse simply never matches.
                if (IPNetwork.TryParse(entry, out var network) && network.Contains(addr))
                {
                    return true;
                }
                if (IPAddress.TryParse(entry, out var single) && single.Equals(addr))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>The one string that means Administrator on a user row.</summary>
        public static bool IsAdminPrivilege(string privilege) =>
            string.Equals(privilege?.Trim(), "ADMIN", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for a signed-in caller whose token carries the administrator claim.
        /// </summary>
        public static bool IsAdmin(ClaimsPrincipal user)
            => user?.Identity?.IsAuthenticated == true && user.HasClaim("can_delete", "true");


        /// <summary>
        /// Constant-time comparison of a presented key against the configured one.
        /// Returns false when either side is empty, so an unset key can never authenticate.
        /// </summary>
        public static bool KeyMatches(string presented, string expected)
        {
            // Both sides must be non-empty, so a missing header plus a missing config value can
            // never compare equal.
            if (string.IsNullOrEmpty(presented) || string.IsNullOrEmpty(expected))
            {
                return false;
            }
            byte[] a = System.Text.Encoding.UTF8.GetBytes(presented);
            byte[] b = System.Text.Encoding.UTF8.GetBytes(expected);
            // FixedTimeEquals returns false at once when the lengths differ, so only the key's
            // length can leak through timing, not its content.
            return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(a, b);
        }


        // The two built-in AI signal definitions, matched by id rather than by name.
        public static bool IsAiSignal(SignalInfo signal) =>
            signal != null && (signal.Id == 1035 || signal.Id == 1037);

        /// <summary>AI available on Pro and above.</summary>
        public static bool AiAllowed() => RequiresPlanAttribute.CurrentPlan() >= PlanType.Pro;
    }

    /// <summary>
    /// Lets a request through when the caller is signed in, calls directly from this machine,
    /// presents the configured local API key, or connects from a configured trusted network.
    /// Everything else gets a 401.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class LocalOrAuthenticatedAttribute : Attribute, IAllowAnonymous, IAuthorizationFilter
    {
        public const string ApiKeyHeader = "X-DallaVik-Key";

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var http = context.HttpContext;
            // The cheap checks come first; configuration is read only for remote, anonymous
            // callers.
            if (http.User?.Identity?.IsAuthenticated == true || RequestOrigin.IsLoopback(http))
            {
                return;
            }

            var config = http.RequestServices.GetService<IConfiguration>();

            // Only the first value of a repeated header is checked.
            if (RequestOrigin.KeyMatches(http.Request.Headers[ApiKeyHeader].FirstOrDefault(), config?["LocalApiKey"]))
            {
                return;
            }

            // The trusted network is tried last and also refuses proxied requests, so the shared
            // key remains the only route for a client behind a proxy.
            if (RequestOrigin.IsInTrustedNetwork(http, config?["LocalApiTrustedNetworks"]))
            {
                return;
            }

            // Setting Result short-circuits the pipeline; the action never runs.
            context.Result = new UnauthorizedObjectResult(new
            {
                error = "Sign in, call from this machine, or send the configured X-DallaVik-Key header",
                status = 401
            });
        }
    }

    /// <summary>
    /// Guards actions that need a paid plan. The gate is the server's current licence status.
    /// A failing licence probe counts as the Free plan, so paid features stay closed during an
    /// outage rather than opening for everyone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public sealed class RequiresPlanAttribute : ActionFilterAttribute
    {
        public PlanType MinimumPlan { get; }

        public RequiresPlanAttribute(PlanType minimumPlan)
        {
            MinimumPlan = minimumPlan;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // The plan is read again on every request, so a change of licence takes effect without
            // a restart.
            var current = CurrentPlan();

            // Plans are compared as enum values, so this relies on PlanType being declared in
            // ascending order of tier.
            if (current >= MinimumPlan)
            {
                return;
            }

            context.Result = new ObjectResult(new ProblemDetails
            {
                Status = 403,
                Title = "Plan required",
                Detail = $"This feature requires the {MinimumPlan} plan or higher (current plan: {current}).",
                Instance = context.HttpContext.Request.Path
            })
            {
                StatusCode = 403
            };
        }

        public static PlanType CurrentPlan()
        {
            try
            {
                var state = Program.Container.Resolve<ILicenseService>().GetState();
                // A licence that has lapsed reports its plan but counts as Free.
                return state.IsActive ? state.Plan : PlanType.Free;
            }
            catch (Exception ex)
            {
                // Fail closed. If the licence service is down we would rather lock paid features
                // than light them up.
                Serilog.Log.ForContext<RequiresPlanAttribute>()
                    .Warning("[RequiresPlan] License probe failed, treating as Free: {Message}", ex.Message);
                return PlanType.Free;
            }
        }
    }
}
