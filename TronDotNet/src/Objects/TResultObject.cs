/*
 * Wraps a result so callers check Sucsses instead of catching exceptions. On failure Data keeps
 * its default; on success ErrorData is the default struct, with code 0 and a null message.
 */
namespace TronDotNet.Objects;

public class TResultObject<T>
{
    public bool Sucsses { get; set; }
    public T Data { get; set; }
    public ErrorObject ErrorData { get; set; }

    public static TResultObject<T> GetSucsses(T Data) => new TResultObject<T> { Sucsses = true, Data = Data };
    public static TResultObject<T> GetFail(ErrorObject Error) => new TResultObject<T> { Sucsses = false, ErrorData = Error };
}
