namespace DallaVik.CryptoExchanges;

/// <summary>A client of a remote crypto API; nothing calls a member of it yet.</summary>
public interface IRemoteCryptoApiClient
{
}
