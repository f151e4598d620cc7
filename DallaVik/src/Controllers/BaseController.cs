/*
 * Shared base for the bearer-authenticated API controllers. Each instance gets a Serilog logger
 * tagged with its concrete type and resolves the main service lazily from the global container on
 * first use. It also offers helpers that map an exception to a 500 problem response and a null
 * result to a 417 one.
 */
using System;
using Autofac;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Serilog;
using ISession = NHibernate.ISession;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Base class for the authorized API controllers.
    /// Provides the logger and the main service.
    /// </summary> 
    [Authorize(AuthenticationSchemes = "Bearer")]
    public abstract class BaseController : ControllerBase
    {
        protected readonly Serilog.ILogger log;
        private IMainService _mainService;
        protected IMainService MainService
        {
            // The first read resolves and caches the service; a value assigned through the setter
            // is returned without touching the container.
            get => _mainService ?? (_mainService = Program.Container.Resolve<IMainService>());
            set => _mainService = value;
        }

        protected BaseController()
        {
            // GetType gives the derived controller, so entries from BacktestController carry that
            // type as source context.
            log = Log.ForContext(this.GetType());
        }

        protected ObjectResult Error(Exception e, string title = "Error")
        {
            log.Error(e, "{Title}", title);
            // The exception message becomes the client-visible detail, and the same title is both
            // logged and returned.
            return Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: title);
        }

        protected ObjectResult Failed(string detail, string title = "Error")
        {
            return Problem(detail, statusCode: StatusCodes.Status417ExpectationFailed, title: title);
        }

        protected IActionResult OkOrFailed(object result, string failureDetail)
        {
            // Only null counts as failure; an empty list or false still returns 200.
            if (result == null)
                return Failed(failureDetail);
            return Ok(result);
        }
    }
}
