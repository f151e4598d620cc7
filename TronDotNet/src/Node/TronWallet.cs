/*
 * Offers wallet operations that report every outcome through a TResultObject instead of throwing:
 * key and address generation, mnemonic recovery, address derivation, balance queries and account
 * creation. Inputs are checked first with the static format validators, and a failed check returns
 * a fixed error from ErrorsList. Key work in WalletCrypto runs on a Task.Factory.StartNew task.
 * Balance lookups go through ApiConnection, whose NetworkId also selects the ContractAddressBook
 * token table. GetBalance falls back to GetTRC20Balance for accounts whose data array is empty.
 * Caught exceptions become error code 100, carrying the exception message and the inner message.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using TronDotNet.Core.Encoding;
using TronDotNet.Objects;
using TronDotNet.Internal;

namespace TronDotNet.Node;

public sealed class TronWallet
{
    public static bool Base58FormatValidate(string Address) => Base58.FormatCheck(Address);

    /// <summary>
    /// Accepts exactly 64 hex digits in either case, which is 32 bytes. A null key gives false
    /// because null?.Length == 64 is false.
    /// </summary>
    public static bool PrivateKeyValidate(string PrivateKey) => PrivateKey?.Length == 64 && !PrivateKey.Any(c => !"1234567890ABCDEFabcdef".Contains(c));

    /// <summary>
    /// Accepts 130 hex digits beginning with 04, which is 65 bytes: the uncompressed curve-point
    /// form of a 0x04 prefix plus two 32-byte coordinates. A null key gives false.
    /// </summary>
    public static bool PublicKeyValidate(string PublicKey) => PublicKey?.Length == 130 && PublicKey.StartsWith("04") && !PublicKey.Any(c => !"1234567890ABCDEFabcdef".Contains(c));

    public async Task<TResultObject<KeysData>> GenerateWalletOffline(string RandomText)
    {
        // Null, or text shorter than 60 characters, fails with error 2. Exactly 60 characters is
        // accepted.
        if (RandomText is null || RandomText.Length < 60)
            return TResultObject<KeysData>.GetFail(ErrorObject.GetError(2));

        try
        {
            // This overload of Generate_Wallet_Keys returns private key, public key and address,
            // with no mnemonic, so KeysData.Mnemonic stays null.
            var Keys = await Task.Factory.StartNew(() => WalletCrypto.Generate_Wallet_Keys(RandomText));
            return TResultObject<KeysData>.GetSucsses(new KeysData()
            {
                PrivateKey = Keys.Item1,
                PublicKey = Keys.Item2,
                TronAddress = Keys.Item3
            });
        }
        catch (Exception ex)
        {
            // The message and inner message are joined by a newline. With no inner exception,
            // Concat treats the null as empty and leaves a trailing newline.
            return TResultObject<KeysData>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<KeysData>> GenerateWalletOffline(byte[] Entropy, byte Index = 0)
    {
        // Entropy must be exactly 16 bytes (128 bits). Null entropy also fails here.
        if (Entropy?.Length != 16)
            return TResultObject<KeysData>.GetFail(ErrorObject.GetError(7));

        try
        {
            // The tuple order here is mnemonic, private key, public key, address, which is one
            // item more than the text overload returns.
            var Keys = await Task.Factory.StartNew(() => WalletCrypto.Generate_Wallet_Keys(Entropy, Index));
            return TResultObject<KeysData>.GetSucsses(new KeysData()
            {
                Mnemonic = Keys.Item1,
                PrivateKey = Keys.Item2,
                PublicKey = Keys.Item3,
                TronAddress = Keys.Item4
            });
        }
        catch (Exception ex)
        {
            return TResultObject<KeysData>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<KeysData>> BackupWallet(string Mnemonic, byte Index = 0)
    {
        try
        {
            // Words are trimmed, lowercased and split on spaces, with empty entries dropped. Extra
            // spaces and capitals are therefore tolerated, but tabs or newlines are not treated as
            // separators.
            var words = Mnemonic?.Trim().ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words?.Length != 12)
                return TResultObject<KeysData>.GetFail(ErrorObject.GetError(8));

            // A null entropy is reported as error 9. Otherwise the keys come from the same
            // Generate_Wallet_Keys call that the entropy overload uses, with the given Index.
            var Entropy = WalletCrypto.Backup_Entropy(words);
            if (Entropy == null)
                return TResultObject<KeysData>.GetFail(ErrorObject.GetError(9));

            var Keys = await Task.Factory.StartNew(() => WalletCrypto.Generate_Wallet_Keys(Entropy, Index));
            return TResultObject<KeysData>.GetSucsses(new KeysData()
            {
                Mnemonic = Keys.Item1,
                PrivateKey = Keys.Item2,
                PublicKey = Keys.Item3,
                TronAddress = Keys.Item4
            });
        }
        catch (Exception ex)
        {
            return TResultObject<KeysData>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<string>> GetTronAddressByPrivateKey(string Key)
    {
        if (!PrivateKeyValidate(Key))
            return TResultObject<string>.GetFail(ErrorObject.GetError(3));

        try
        {
            // The true flag marks the key as private; GetTronAddressByPublicKey passes false for
            // the same call.
            string Addr = await Task.Factory.StartNew<string>(() => WalletCrypto.Get_Tron_Address(Key, true));
            return TResultObject<string>.GetSucsses(Addr);
        }
        catch (Exception ex)
        {
            return TResultObject<string>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<string>> GetTronAddressByPublicKey(string Key)
    {
        if (!PublicKeyValidate(Key))
            return TResultObject<string>.GetFail(ErrorObject.GetError(4));

        try
        {
            string Addr = await Task.Factory.StartNew<string>(() => WalletCrypto.Get_Tron_Address(Key, false));
            return TResultObject<string>.GetSucsses(Addr);
        }
        catch (Exception ex)
        {
            return TResultObject<string>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<CoinBalance[]>> GetBalance(string Address)
    {

        if (!Base58FormatValidate(Address))
            return TResultObject<CoinBalance[]>.GetFail(ErrorObject.GetError(5));

        try
        {
            // Fetches the account record. A transport failure passes ApiConnection's ErrorData
            // through unchanged.
            var fr = await ApiConnection.Get($"v1/accounts/{Address}");
            if (!fr.Sucsses)
                return TResultObject<CoinBalance[]>.GetFail(fr.ErrorData);

            JObject JData = JObject.Parse(fr.Data);
            // A response with success set to false maps to error 101 with its own message, not the
            // list text for 101.
            if (!JData.Value<bool>("success"))
                return TResultObject<CoinBalance[]>.GetFail(new ErrorObject(101, "address not found"));
            // An empty data array is treated as an account with no TRX record. It reports TRX as
            // 0, still queries the USDT contract, and fails the whole call if that lookup fails.
            if (!JData.Value<JArray>("data").Any())
            {
                var usdtBalance = await GetTRC20Balance(TransactionType.USDT, Address);
                return usdtBalance.Sucsses ? TResultObject<CoinBalance[]>.GetSucsses(new CoinBalance[] { new("TRX", 0f), usdtBalance.Data }) :
                                            TResultObject<CoinBalance[]>.GetFail(new ErrorObject(101, "balance not found"));
            }

            // TRX Get Balance
            var balances = new List<CoinBalance>();
            // Reads the first account entry. A missing balance field omits the TRX item instead of
            // reporting 0.
            var trxBalance = JData.Value<JArray>("data").First().Value<long?>("balance");
            if (trxBalance.HasValue)
                balances.Add(new CoinBalance(TransactionType.TRX.ToString(), TokenCodec.ToAmount(trxBalance.GetValueOrDefault(), ByteExtensions.Invert(ContractAddressBook.Tokens[ApiConnection.NetworkId].First().First()))));

            // TRC20 Get Balances; an account without tokens has no trc20 field.
            foreach (var trcVal in (JData.Value<JArray>("data").First().Value<JArray>("trc20") ?? new JArray()).Children<JObject>())
            {
                // Each trc20 item is an object whose first property name is the contract address
                // and whose value is the raw balance.
                string key = trcVal?.Properties()?.FirstOrDefault()?.Name;

                if (key is null)
                    continue;

                // The index FindAddressIndex returns is cast to TransactionType and reused as the
                // ContractAddressBook row. A -1 result marks an unlisted contract, and that item
                // is dropped.
                var trcIndex = ByteExtensions.FindAddressIndex(key);
                if (trcIndex != -1)
                    balances.Add(new CoinBalance(((TransactionType)trcIndex).ToString(), TokenCodec.ToAmount(trcVal.Value<long>(key), ByteExtensions.Invert(ContractAddressBook.Tokens[ApiConnection.NetworkId][trcIndex].First()))));
            }

            // The array holds TRX first, when present, followed by tokens in response order.
            return TResultObject<CoinBalance[]>.GetSucsses(balances.ToArray());
        }
        catch (Exception ex)
        {
            return TResultObject<CoinBalance[]>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<CoinBalance>> GetTRC20Balance(TransactionType transactionType, string Address)
    {
        if (!Base58FormatValidate(Address))
            return TResultObject<CoinBalance>.GetFail(ErrorObject.GetError(5));

        // TRX is answered with 0 and no network call; only contract tokens go on to the query
        // below.
        if (transactionType == TransactionType.TRX)
            return TResultObject<CoinBalance>.GetSucsses(new CoinBalance("TRX", 0));

        try
        {
            // Calls balanceOf(address) through a constant contract call. The contract address is
            // the token entry after its first two bytes, inverted and hex-encoded. The parameter
            // is the owner's hex address, formatted by TokenCodec.AddressWord and lowercased.
            TResultObject<string> Creq = await ApiConnection.Post("wallet/triggerconstantcontract", new
            {
                owner_address = TokenCodec.AddressToHex(Address),
                contract_address = HexConverter.ToHexString(ByteExtensions.InvertBytes(ContractAddressBook.Tokens[ApiConnection.NetworkId][(int)transactionType].Skip(2))),
                function_selector = "balanceOf(address)",
                parameter = TokenCodec.AddressWord(TokenCodec.AddressToHex(Address), transactionType).ToLower()
            });

            if (!Creq.Sucsses)
                return TResultObject<CoinBalance>.GetFail(Creq.ErrorData);

            JObject JData = JObject.Parse(Creq.Data);
            // When result.result is false, the node's own message is returned under code 101.
            if (!JData["result"].Value<bool>("result"))
                return TResultObject<CoinBalance>.GetFail(new ErrorObject(101, JData["result"].Value<string>("message")));

            string Key = transactionType.ToString();
            // The first constant_result is a hex string; HexToLong turns it into an integer, and
            // ToAmount converts that using the inverted first byte of the token entry. With no
            // constant_result, the balance is reported as 0 instead of an error.
            double Val = JData.Value<JArray>("constant_result")?.FirstOrDefault() is JToken jt ? TokenCodec.ToAmount(TokenCodec.HexToLong(jt.Value<string>()),
                                                                                                          ByteExtensions.Invert(ContractAddressBook.Tokens[ApiConnection.NetworkId][(int)transactionType].First())) : 0;
            return TResultObject<CoinBalance>.GetSucsses(new CoinBalance(Key, Val));
        }
        catch (Exception ex)
        {
            return TResultObject<CoinBalance>.GetFail(new ErrorObject(100, string.Concat(ex.Message, "\n", ex.InnerException?.Message)));
        }
    }

    public async Task<TResultObject<string>> CreateAccount(string OwnerPrivateKey, string NewAddress)
    {
        // Both inputs are validated before a WalletFunc is created, and the account creation
        // itself is delegated to it.
        if (!PrivateKeyValidate(OwnerPrivateKey))
            return TResultObject<string>.GetFail(ErrorObject.GetError(3));

        if (!Base58FormatValidate(NewAddress))
            return TResultObject<string>.GetFail(ErrorObject.GetError(5));

        return await new WalletFunc().CreateAccount(OwnerPrivateKey, NewAddress);
    }
}
