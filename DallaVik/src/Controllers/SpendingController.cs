/*
 * Maps routes under api/spending onto the category and transaction services, passing each call the
 * caller's PersonId from SpendingControllerBase, which turns the identity claim's email into a
 * non-retired person id once per request. A caller who cannot be resolved makes PersonId throw
 * UnauthorizedAccessException before any service runs.
 */
using System.Collections.Generic;
using Autofac;
using BusinessLogic.Services.Spending;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Web surface of the spending module: accounts, categories, the transaction ledger, and
    /// the month overview, all scoped to the signed-in user.
    /// </summary>
    [ApiController]
    [Route("api/spending")]
    public class SpendingController : SpendingControllerBase
    {
        /// <summary>
        /// Resolved from the Autofac container on every access, like the inherited Transactions
        /// property.
        /// </summary>
        private static ICategoryService Categories => Program.Container.Resolve<ICategoryService>();

        [HttpGet("accounts")]
        public ActionResult<List<SpendingAccountDto>> Accounts() => Ok(Transactions.ListAccounts(PersonId));

        /// <summary>
        /// includeArchived falls back to false when the query string omits it.
        /// </summary>
        [HttpGet("categories")]
        public ActionResult<List<CategoryDto>> GetCategories([FromQuery] bool includeArchived)
            => Ok(Categories.List(PersonId, includeArchived));

        [HttpPost("categories")]
        public ActionResult<CategoryDto> SaveCategory([FromBody] CategoryDto category) => Ok(Categories.Save(PersonId, category));

        /// <summary>
        /// archived defaults to true, so the same route unarchives when called with archived=false.
        /// </summary>
        [HttpPost("categories/{id:int}/archive")]
        public ActionResult<CategoryDto> ArchiveCategory(int id, [FromQuery] bool archived = true) => Ok(Categories.Archive(PersonId, id, archived));

        /// <summary>
        /// The body is a bare JSON array of category ids, handed unchanged to the category service.
        /// </summary>
        [HttpPost("categories/reorder")]
        public ActionResult<List<CategoryDto>> ReorderCategories([FromBody] List<int> ids) => Ok(Categories.Reorder(PersonId, ids));

        /// <summary>
        /// TxnFilter is bound from query-string fields named after its properties.
        /// </summary>
        [HttpGet("transactions")]
        public ActionResult<TxnPage> GetTransactions([FromQuery] TxnFilter filter) => Ok(Transactions.List(PersonId, filter));

        [HttpPost("transactions")]
        public ActionResult<TxnSaveResult> CreateTransaction([FromBody] TxnInput input) => Ok(Transactions.Create(PersonId, input));

        [HttpPut("transactions/{id:int}")]
        public ActionResult<TxnSaveResult> UpdateTransaction(int id, [FromBody] TxnInput input) => Ok(Transactions.Update(PersonId, id, input));

        [HttpPost("transactions/{id:int}/void")]
        public ActionResult<TxnDto> VoidTransaction(int id) => Ok(Transactions.Void(PersonId, id));

        /// <summary>
        /// Unlike void and skip, which return the transaction itself, confirm returns a
        /// TxnSaveResult.
        /// </summary>
        [HttpPost("transactions/{id:int}/confirm")]
        public ActionResult<TxnSaveResult> ConfirmTransaction(int id) => Ok(Transactions.Confirm(PersonId, id));

        [HttpPost("transactions/{id:int}/skip")]
        public ActionResult<TxnDto> SkipTransaction(int id) => Ok(Transactions.Skip(PersonId, id));

        /// <summary>
        /// month arrives as raw text and is passed through unparsed.
        /// </summary>
        [HttpGet("overview")]
        public ActionResult<MonthOverviewDto> Overview([FromQuery] string month) => Ok(Transactions.MonthOverview(PersonId, month));

        [HttpGet("suggest")]
        public ActionResult<SuggestionDto> Suggest([FromQuery] string payee) => Ok(Transactions.Suggest(PersonId, payee));
    }
}
