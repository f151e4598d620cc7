namespace DallaVik.CryptoExchanges;

/// <summary>
/// Monotonic ticket counter.
/// </summary>
internal sealed class TicketSequence(long start)
{
    private long _last = start;

    /// <summary>
    /// Atomic, so concurrent callers each get a distinct value; the first call returns start plus
    /// one.
    /// </summary>
    public long Next() => Interlocked.Increment(ref _last);
}
