/// <summary>
/// The token table under the name ByteExtensions reads: the same rows as ContractAddressBook.d_.
/// </summary>
internal static class NetworkTables
{
    internal static byte[][][] Tables => TronDotNet.ContractAddressBook.d_;
}
