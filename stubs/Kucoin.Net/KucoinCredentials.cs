// Stand-in stub of Kucoin.Net's credentials, not the real library. The key names the caller's
// entries (their "owner") in the stand-in state.
namespace Kucoin.Net;

public class KucoinCredentials
{
    public KucoinCredentials(string key, string secret, string passPhrase)
    {
        Key = key;
        Secret = secret;
        PassPhrase = passPhrase;
    }

    public string Key { get; }

    public string Secret { get; }

    public string PassPhrase { get; }
}
