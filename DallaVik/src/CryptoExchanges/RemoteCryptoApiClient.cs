/*
 * Implements IRemoteCryptoApiClient, which declares no members, so it holds nothing.
 */
namespace DallaVik.CryptoExchanges;

public class RemoteCryptoApiClient : IRemoteCryptoApiClient
{
}
