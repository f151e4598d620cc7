using Newtonsoft.Json.Linq;
using TronDotNet.Core.BouncyCastleBridge;
using TronDotNet.Core.Encoding;
using TronDotNet.Objects;

namespace TronDotNet.Internal
{
    /// <summary>
    /// Account work that needs the network, and the signing and broadcast every transaction shares.
    /// </summary>
    internal sealed class WalletFunc
    {
        internal async Task<TResultObject<string>> CreateAccount(string OwnerPrivateKey, string NewAddress)
        {
            try
            {
                var req = await ApiConnection.Post("wallet/createaccount", new
                {
                    owner_address = TokenCodec.AddressToHex(WalletCrypto.Get_Tron_Address(OwnerPrivateKey, true)),
                    account_address = TokenCodec.AddressToHex(NewAddress)
                });
                if (!req.Sucsses)
                    return TResultObject<string>.GetFail(req.ErrorData);

                return await SignAndBroadcast(JObject.Parse(req.Data), OwnerPrivateKey);
            }
            catch (Exception ex)
            {
                return TResultObject<string>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }

        /// <summary>
        /// Signs the transaction the node built and broadcasts it; the data on success is its txid.
        /// </summary>
        internal static async Task<TResultObject<string>> SignAndBroadcast(JObject Transaction, string PrivateKey)
        {
            Transaction["signature"] = new JArray(Sign(Transaction.Value<string>("txID"), PrivateKey));
            var req = await ApiConnection.Post("wallet/broadcasttransaction", Transaction.ToString(Newtonsoft.Json.Formatting.None));
            if (!req.Sucsses)
                return TResultObject<string>.GetFail(req.ErrorData);

            // A refused broadcast answers a code and a hex-encoded message instead of result true.
            JObject JData = JObject.Parse(req.Data);
            if (!JData.Value<bool>("result"))
                return TResultObject<string>.GetFail(new ErrorObject(101, $"{JData.Value<string>("code")}: {JData.Value<string>("message")?.HexToBytes().FromUtf8Bytes()}"));
            return TResultObject<string>.GetSucsses(JData.Value<string>("txid") ?? Transaction.Value<string>("txID"));
        }

        /// <summary>
        /// The 65-byte signature of a txid: r, s and the recovery id (27 or 28) that gives back the
        /// signer's public key.
        /// </summary>
        private static string Sign(string TxId, string PrivateKey)
        {
            var key = WalletCrypto.PrivateKeyOf(PrivateKey.HexToBytes());
            var hash = TxId.HexToBytes();
            // SignToByteArrays inverts the bytes it is given, so it is handed the inverted hash.
            var rs = new EcdsaSigner().Initialize(key).SignToByteArrays(hash.InvertBytes());
            var publicPoint = new PublicKey(key).Q;
            byte recId = (byte)Enumerable.Range(0, 4).First(i => PublicPoint.RecoverFromSignature(hash, new BigNumber(rs[0]), new BigNumber(rs[1]), (byte)i)?.Point.Equals(publicPoint) == true);
            return WalletCrypto.Pad32(rs[0]).Concat(WalletCrypto.Pad32(rs[1])).Append((byte)(27 + recId)).ToArray().ToHexString();
        }
    }
}
