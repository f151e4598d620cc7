/*
 * Holds generated or recovered keys; Mnemonic stays null when the keys come from random text.
 */
namespace TronDotNet.Objects;

public class KeysData
{
    public string Mnemonic { get; set; }
    public string PrivateKey { get; set; }
    public string PublicKey { get; set; }
    public string TronAddress { get; set; }
}
