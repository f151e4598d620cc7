namespace DallaVik.CryptoExchanges;

/// <summary>An outside service the request needs is unavailable.</summary>
public class ExternalServiceException : Exception
{
    public ExternalServiceException(string message, Exception inner = null) : base(message, inner) { }
}
