using BusinessObjects.BusinessObjects;

namespace DallaVik.Controllers;

/// <summary>
/// Routing-table projection of a terminal.
/// </summary>
public class TerminalRouteInfo
{
    public int TerminalId { get; set; }
    public long AccountNumber { get; set; }
    public string? Broker { get; set; }
    public string? FullPath { get; set; }
    public string? CodeBase { get; set; }
    public string? Server { get; set; }
    public string? ServerTz { get; set; }
    public int? TimeOffsetMinutes { get; set; }
    public bool Stopped { get; set; }
    /// <summary>
    /// Filled only when From is called with includePassword true, so each caller decides whether
    /// the credential goes out.
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Materializes a routing row. When <paramref name="includePassword"/>
    /// is false, Password is left null.
    /// </summary>
    public static TerminalRouteInfo From(Terminal terminal, bool includePassword) => new()
    {
        TerminalId = terminal.Id,
        AccountNumber = terminal.AccountNumber,
        Broker = terminal.Broker,
        FullPath = terminal.FullPath,
        CodeBase = terminal.CodeBase,
        Server = terminal.Server,
        ServerTz = terminal.ServerTz,
        TimeOffsetMinutes = terminal.TimeOffsetMinutes,
        Stopped = terminal.Stopped,
        Password = includePassword ? terminal.Password : null
    };
}

/// <summary>
/// Health projection of a terminal.
/// </summary>
public class MTHealthInfo
{
    /// <summary>
    /// Defaults to "unknown", so Status is never null before a check sets it.
    /// </summary>
    public string Status { get; set; } = "unknown";
    public string? Error { get; set; }
}
