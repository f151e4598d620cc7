/*
 * Issues signed bearer tokens to anonymous callers. The token endpoint checks credentials through
 * the main service. If the submitted password is the default one and the caller is not on
 * loopback, it refuses unless the AllowDefaultCredentials setting is "true". The bootstrap
 * endpoint works only on SQLite and issues a token without credentials in two cases: to loopback
 * callers in desktop mode, or while no person exists. Both endpoints end in BuildToken, which
 * turns a user name and privilege into an HMAC-SHA256 JWT from the injected settings. Logging is
 * optional, and every log call tolerates a missing logger.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Autofac;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using BusinessLogic;
using BusinessLogic.Services;
using Microsoft.Extensions.Configuration;

namespace DallaVik.Controllers
{
    [ApiController]
    [Route("/api")]
    [AllowAnonymous]
    public class AuthController : ControllerBase
    {
        /// <summary>
        /// Compared with what the caller typed, and only after LoginPerson has accepted the
        /// credentials, so the gate applies to accounts whose real password is this value.
        /// </summary>
        private const string DefaultSeedPassword = "test";

        /// <summary>
        /// Supplies the signing key, issuer and audience for every token BuildToken creates.
        /// </summary>
        private readonly JwtSettings _jwtSettings;
        protected IMainService MainService;

        private readonly IWebLog _log;

        public AuthController(JwtSettings jwtSettings, IMainService mainService = null, IWebLog log = null)
        {
            _jwtSettings = jwtSettings;
            // Falls back to the global container only when IMainService is registered, so
            // MainService may stay null; both endpoints cast it to IDataService and need a
            // non-null implementation.
            this.MainService = mainService ?? (Program.Container?.IsRegistered<IMainService>() == true ? Program.Container.Resolve<IMainService>() : null);
            _log = log;
        }

        private IWebLog GetLog()
        {
            if (_log != null) return _log;
            // Returns null instead of throwing when there is no main service, no container or no
            // IWebLog registration, which is why callers write log?.
            if (MainService?.Container?.IsRegistered<IWebLog>() != true) return null;
            return MainService.Container.Resolve<IWebLog>();
        }

        [HttpPost("token")]
        public IActionResult GenerateToken(LoginInfo loginInfo)
        {
            var log = GetLog();
            // A null result covers both an unknown user and a wrong password, and both get the
            // same 401 message.
            Person? login = ((IDataService)MainService).LoginPerson(loginInfo.UserName, loginInfo.Password);
            
            var userIp = HttpContext.Connection.RemoteIpAddress?.ToString();
            var userAgent = HttpContext.Request.Headers["User-Agent"].ToString();

            if (login == null)
            {
                log?.Error($"Login failed for user: {loginInfo.UserName}. User IP: {userIp}. User Agent: {userAgent}. Error: Wrong credentials");
                return Unauthorized("Username or password is wrong!");
            }

            // Default-credential gate: an account still carrying the default password
            // may only log in from the machine itself, unless explicitly allowed.
            if (loginInfo.Password == DefaultSeedPassword && !IsLoopbackRequest(HttpContext))
            {
                // Read from the request's services on each call; a missing key, or any value other
                // than "true" in any casing (such as "TRUE"), keeps the refusal.
                var allowDefault = (HttpContext.RequestServices.GetService(typeof(IConfiguration)) as IConfiguration)?["AllowDefaultCredentials"];
                if (!string.Equals(allowDefault, "true", StringComparison.OrdinalIgnoreCase))
                {
                    log?.Error($"Login refused for user: {loginInfo.UserName}. Default password used from {userIp}.");
                    return Unauthorized("The default password can only be used from this machine. Sign in locally and change it.");
                }
            }

            // The privilege comes from the stored person and defaults to GUEST, while the token
            // name is the user name as the caller typed it.
            var token = BuildToken(loginInfo.UserName, login.Privilege ?? "GUEST");
            log?.Info($"Login Success for user: {token.userName}. User IP: {userIp}. User Agent: {userAgent}");

            return Ok(token);
        }

        [HttpGet("token/bootstrap")]
        public IActionResult BootstrapLogin()
        {
            var log = GetLog();
            // Checked before desktop mode, so a non-SQLite deployment never reaches either
            // bootstrap path.
            if (!ConnectionHelper.isSqlite) return Unauthorized("Bootstrap only available on SQLite.");

            // Desktop mode: auto-login is only issued to loopback callers and mints a
            // session for the vault owner.
            if (IsDesktopMode)
            {
                if (!IsLoopbackRequest(HttpContext))
                {
                    log?.Error($"Desktop bootstrap refused for non-loopback caller {HttpContext.Connection.RemoteIpAddress}.");
                    return Unauthorized("Bootstrap only available from this machine.");
                }

                var owner = ((IDataService)MainService).FindVaultOwner();
                // With no vault owner a guest ADMIN session is issued, and an owner without a
                // privilege also gets ADMIN, unlike GenerateToken, which falls back to GUEST.
                var desktopToken = owner == null
                    ? BuildToken("guest", "ADMIN")
                    : BuildToken(owner.Mail, owner.Privilege ?? "ADMIN");
                log?.Info("Desktop vault auto-login issued for " + desktopToken.userName + ".");
                return Ok(desktopToken);
            }

            // Once any user exists, bootstrap is refused; the token endpoint is the only login path.
            if (((IDataService)MainService).HasAnyPerson())
            {
                return Unauthorized("Bootstrap not available — users exist.");
            }

            // Reached only on SQLite, outside desktop mode and with an empty person table; this
            // path has no loopback check.
            var tokenInfo = BuildToken("guest", "ADMIN");
            log?.Info($"Bootstrap auto-login issued (empty person table). IP: {HttpContext.Connection.RemoteIpAddress}");
            return Ok(tokenInfo);
        }

        /// <summary>True when the DALLAVIK_DATA_DIR environment variable is set (desktop mode).</summary>
        private static bool IsDesktopMode =>
            !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DALLAVIK_DATA_DIR"));

        /// <summary>Loopback check, see <see cref="RequestOrigin"/>.</summary>
        internal static bool IsLoopbackRequest(HttpContext context)
        {
            return RequestOrigin.IsLoopback(context);
        }

        private UserToken BuildToken(string userName, string privilege)
        {
            // Every token carries can_view, and a null privilege is written as role GUEST.
            var claims = new List<Claim>
            {
                new Claim("can_view", "true"),
                new Claim("sub", userName),
                new Claim("role", privilege ?? "GUEST"),
            };
            // RequestOrigin.IsAdminPrivilege decides which privileges are admin; only those tokens
            // get can_delete.
            if (RequestOrigin.IsAdminPrivilege(privilege))
                claims.Add(new Claim("can_delete", "true"));

            var creds = new SigningCredentials(new SymmetricSecurityKey(_jwtSettings.Key),
                SecurityAlgorithms.HmacSha256);

            // 18h covers a full trading day plus margin.
            var expiry = TimeSpan.FromHours(18);
            var jwtToken = new JwtSecurityToken(
                _jwtSettings.Issuer,
                _jwtSettings.Audience,
                claims,
                expires: DateTime.Now.AddHours(18),
                signingCredentials: creds);

            // expires_in matches the 18-hour JWT lifetime in seconds: 18 × 3600 = 64800.
            return new UserToken
            {
                access_token = new JwtSecurityTokenHandler().WriteToken(jwtToken),
                token_type = "Bearer",
                expires_in = (int)expiry.TotalSeconds,
                userName = userName,
                privilege = privilege
            };
        }
        private bool IsMobileDevice(string userAgent)
        {
            var mobileKeywords = new[] { "Android", "iPhone", "iPod", "iPad", "Windows Phone", "Mobile", "Opera Mini", "IEMobile" };
            // Case-insensitive substring match, so a user agent containing "android" or "MOBILE"
            // counts as mobile.
            return mobileKeywords.Any(keyword => userAgent.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }


        // GET api/levels/<symbol>
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        [Route("[action]/{symbol}")]
        public IActionResult levels([FromRoute] string symbol)
        {
            return StatusCode(501, new { message = "Levels endpoint not yet implemented", symbol = symbol });
        }
    }
}
