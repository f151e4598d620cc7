/*
 * Turns an exception thrown by a controller action into a ProblemDetails response. OnException
 * skips exceptions another filter has already handled, picks a status and title through Classify,
 * and logs at error level for 5xx statuses and at warning level otherwise. It then sets the result
 * and marks the exception handled.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using BusinessLogic.Services.Backtest;
using DallaVik.CryptoExchanges;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;

namespace DallaVik.Controllers;

public sealed class ApiExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.ExceptionHandled)
        {
            return;
        }

        // The log context is the controller's type when the action belongs to a controller, and
        // this filter's type otherwise, so entries show where the failure came from.
        Serilog.ILogger logger = Log.ForContext(
            context.ActionDescriptor is ControllerActionDescriptor cad
                ? cad.ControllerTypeInfo.AsType()
                : typeof(ApiExceptionFilter));

        var (status, title) = Classify(context.Exception);

        // Only 5xx statuses log the full exception with its stack trace; 4xx and 499 outcomes log
        // just the action name and message.
        if (status >= 500)
        {
            logger.Error(context.Exception, "Unhandled exception in {Action}", context.ActionDescriptor.DisplayName);
        }
        else
        {
            logger.Warning("{Action}: {Message}", context.ActionDescriptor.DisplayName, context.Exception.Message);
        }

        var problem = new ProblemDetails
        {
            Status = status,
            Title = title,
            Detail = context.Exception.Message,
            Instance = context.HttpContext.Request.Path
        };

        // Setting StatusCode on the ObjectResult keeps the HTTP status in line with
        // problem.Status.
        context.Result = new ObjectResult(problem) { StatusCode = status };
        // Marking the exception handled stops it from propagating further, so the ProblemDetails
        // result becomes the response.
        context.ExceptionHandled = true;
    }

    /// <summary>
    /// First match wins, so subclasses map by the earliest listed base type; for example
    /// ArgumentNullException becomes 400 and TaskCanceledException becomes 499, unless it wraps
    /// the TimeoutException of an HttpClient timeout, which becomes 504.
    /// </summary>
    private static (int Status, string Title) Classify(Exception e)
    {
        // Anything no arm matches, for example an InvalidOperationException, falls to the last arm
        // and gets 500, which OnException then logs as an error with its stack trace.
        return e switch
        {
            OperationCanceledException { InnerException: not TimeoutException } => (StatusCodes.Status499ClientClosedRequest, "Request cancelled"),
            ExternalServiceException => (StatusCodes.Status503ServiceUnavailable, "External service unavailable"),
            BacktestEngineException => (StatusCodes.Status503ServiceUnavailable, "Backtest engine unavailable"),
            ArgumentException => (StatusCodes.Status400BadRequest, "Invalid request"),
            UnauthorizedAccessException => (StatusCodes.Status403Forbidden, "Forbidden"),
            NotSupportedException or NotImplementedException => (StatusCodes.Status501NotImplemented, "Not supported"),
            TimeoutException or OperationCanceledException => (StatusCodes.Status504GatewayTimeout, "Timeout"),
            RemoteCryptoApiException => (StatusCodes.Status502BadGateway, "Remote crypto API failed"),
            _ => (StatusCodes.Status500InternalServerError, "Error")
        };
    }
}
