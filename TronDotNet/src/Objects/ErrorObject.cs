/*
 * Pairs error codes with their text. GetError looks a code up in the fixed ErrorsList table and
 * copies its message into a new ErrorObject. Wallet methods use table codes for input checks and
 * build ErrorObject directly for codes 100 and 101 when they need a custom message.
 */
using System.Linq;

namespace TronDotNet.Objects;

public struct ErrorObject
{
    public int ErrorCode { get; set; }
    public string ErrorMsg { get; set; }
    public ErrorObject(int ErrorCode, string ErrorMsg)
    {
        this.ErrorCode = ErrorCode;
        this.ErrorMsg = ErrorMsg;
    }

    /// <summary>
    /// An unlisted code gets the default struct from FirstOrDefault, so the result keeps the
    /// requested code but has a null message.
    /// </summary>
    public static ErrorObject GetError(int ErrorCode) => new ErrorObject(ErrorCode, ErrorsList.List.FirstOrDefault(e => e.ErrorCode == ErrorCode).ErrorMsg);
}

public static class ErrorsList
{
    /// <summary>
    /// Codes should stay unique, since GetError takes the first match. Code 0 carries no message.
    /// </summary>
    public static readonly ErrorObject[] List = new[]
    {
        new ErrorObject(0, null),
        new ErrorObject(1, "Tron grid ApiKey is empty, you should signup to https://www.trongrid.io/ and add api key to the variable: ApiConnection.ApiKey"),
        new ErrorObject(2, "for secure wallet, Random text must be more than 60 character"),
        new ErrorObject(3, "private key format is invalid"),
        new ErrorObject(4, "public key format is invalid"),
        new ErrorObject(5, "address is invalid on Tron network"),
        new ErrorObject(6, "amount is invalid"),
        new ErrorObject(7, "Entropy must be 16 byte length"),
        new ErrorObject(8, "Mnemonic must be 12 words length"),
        new ErrorObject(9, "Mnemonic have word that not in english wordlist, please check and try again"),
        new ErrorObject(10, "address is invalid for this txid, please try again"),
        new ErrorObject(100, "Dll exception"),
        new ErrorObject(101, "Tron api response exception"),
    };
}
