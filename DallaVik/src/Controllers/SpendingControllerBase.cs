using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Autofac;
using BusinessLogic;
using BusinessLogic.Repo.Domain;
using BusinessLogic.Services.Spending;
using Microsoft.AspNetCore.Mvc;
using NHibernate.Linq;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Shared plumbing for the spending controllers: resolves the signed-in user's person id and
    /// caches it for the rest of the request.
    /// </summary>
    public abstract class SpendingControllerBase : BaseController
    {
        protected static ITransactionService Transactions =>
            Program.Container.Resolve<ITransactionService>();

        private int? _personId;

        /// <summary>
        /// The authenticated user's person id. Throws <see cref="System.UnauthorizedAccessException"/> when
        /// there is no signed-in user to resolve.
        /// </summary>
        protected int PersonId => _personId ?? (_personId = ResolvePersonId()).Value;

        private int ResolvePersonId()
        {
            // The identity claim carries the user's email; NameIdentifier first, then `sub`.
            string email = User.FindFirst(ClaimTypes.NameIdentifier)?.Value
                           ?? User.FindFirst("sub")?.Value
                           ?? User.FindFirst(JwtRegisteredClaimNames.Sub)?.Value;
            if (string.IsNullOrEmpty(email))
                throw new System.UnauthorizedAccessException("No user identity found");

            // Retired people are excluded, so a retired account's token is rejected as an unknown
            // user.
            var id = ConnectionHelper.WithSession(session => session.Query<DBPerson>()
                .Where(p => p.Mail == email && !p.Retired)
                .Select(p => (int?)p.Id)
                .FirstOrDefault());
            // An unknown email is rejected as unauthorized, not as not-found.
            if (id == null)
                throw new System.UnauthorizedAccessException("Unknown user");

            return id.Value;
        }
    }
}
