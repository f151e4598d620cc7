namespace DallaVik.CryptoExchanges;

/// <summary>A call to a remote crypto API failed.</summary>
public class RemoteCryptoApiException : Exception
{
    public RemoteCryptoApiException(string message, Exception inner = null) : base(message, inner) { }
}
