using System;

namespace BusinessObjects;

/// <summary>
/// Thrown by <see cref="IRazorBackend"/> implementations when the backend
/// genuinely cannot be reached or returned an unusable response.
///
/// <para>This exception is the <b>only</b> signal callers should treat as
/// "the backend is gone".  Returning <c>null</c>, <c>false</c>, an empty
/// collection, or any other sentinel from a backend method **must** mean
/// the request was successfully delivered and the remote end reported
/// "no result / nothing to do" — never "I had no connection".</para>
///
/// <para>Implementations should wrap the underlying transport problem
/// (<see cref="System.Net.Http.HttpRequestException"/>, timeouts,
/// 5xx-with-retry-exhausted, …) so non-transport exceptions still
/// propagate normally.</para>
///
/// <para>Without this convention, callers cannot tell the difference
/// between "remote could not fulfil the request" and "I never reached
/// the remote", and the latter manifests as plausible-but-wrong
/// behaviour — phantom data, stuck loops, misleading UI.</para>
/// </summary>
public class BackendUnavailableException : Exception
{
    /// <summary>
    /// Only a message constructor exists, so InnerException stays null and transport details
    /// survive only if written into the message. Catch this type itself to tell "unreachable" from
    /// "no result".
    /// </summary>
    public BackendUnavailableException(string message) : base(message) { }
}
