using Newtonsoft.Json.Linq;
using TronDotNet.Core.Encoding;
using TronDotNet.Node;
using TronDotNet.Objects;

namespace TronDotNet.Internal
{
    /// <summary>
    /// TRX transfers and TRC20 token transfers: built by the node, signed here, broadcast.
    /// </summary>
    internal sealed class TRXTRC20
    {
        /// <summary>
        /// The most TRX, in sun, a token transfer may burn for energy (100 TRX).
        /// </summary>
        private const long FeeLimit = 100_000_000;

        internal async Task<TResultObject<string>> CreateAndBroadcast(Transaction Data, bool IsTrx = false)
        {
            try
            {
                var row = ContractAddressBook.Tokens[ApiConnection.NetworkId][(int)Data.Transactiontype];
                // The amount goes over the wire in the token's smallest unit.
                long amount = Convert.ToInt64(Data.Amount * Math.Pow(10, row[0].Invert()));
                string owner = TokenCodec.AddressToHex(WalletCrypto.Get_Tron_Address(Data.PrivateKey, true));

                var req = IsTrx
                    ? await ApiConnection.Post("wallet/createtransaction", new { owner_address = owner, to_address = TokenCodec.AddressToHex(Data.ToAddress), amount })
                    : await ApiConnection.Post("wallet/triggersmartcontract", new
                    {
                        owner_address = owner,
                        contract_address = row.Skip(2).InvertBytes().ToHexString(),
                        function_selector = "transfer(address,uint256)",
                        parameter = TransferParameter(Data.Transactiontype, Data.ToAddress, amount),
                        fee_limit = FeeLimit,
                        call_value = 0
                    });
                if (!req.Sucsses)
                    return TResultObject<string>.GetFail(req.ErrorData);

                JObject transaction = JObject.Parse(req.Data);
                // A contract call comes back wrapped: result.result tells whether the node took it,
                // and the transaction to sign sits under "transaction".
                if (!IsTrx)
                {
                    if (!(transaction["result"]?.Value<bool>("result") ?? false))
                        return TResultObject<string>.GetFail(new ErrorObject(101, transaction["result"]?.Value<string>("message") ?? "contract call refused"));
                    transaction = (JObject)transaction["transaction"];
                }

                return await WalletFunc.SignAndBroadcast(transaction, Data.PrivateKey);
            }
            catch (Exception ex)
            {
                return TResultObject<string>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }

        /// <summary>
        /// The node's energy estimate for the transfer, priced at the chain's current energy fee,
        /// in TRX.
        /// </summary>
        internal async Task<TResultObject<CoinBalance>> TRC20NetworkFee(TransactionType transactionType, double Amount, string FromAddress, string ToAddress)
        {
            try
            {
                var row = ContractAddressBook.Tokens[ApiConnection.NetworkId][(int)transactionType];
                var estimate = await ApiConnection.Post("wallet/triggerconstantcontract", new
                {
                    owner_address = TokenCodec.AddressToHex(FromAddress),
                    contract_address = row.Skip(2).InvertBytes().ToHexString(),
                    function_selector = "transfer(address,uint256)",
                    parameter = TransferParameter(transactionType, ToAddress, Convert.ToInt64(Amount * Math.Pow(10, row[0].Invert())))
                });
                if (!estimate.Sucsses)
                    return TResultObject<CoinBalance>.GetFail(estimate.ErrorData);
                JObject JData = JObject.Parse(estimate.Data);
                if (!(JData["result"]?.Value<bool>("result") ?? false))
                    return TResultObject<CoinBalance>.GetFail(new ErrorObject(101, JData["result"]?.Value<string>("message")));

                var parameters = await ApiConnection.Get("wallet/getchainparameters");
                if (!parameters.Sucsses)
                    return TResultObject<CoinBalance>.GetFail(parameters.ErrorData);
                // The energy fee is the price of one unit of energy in sun.
                long energyFee = JObject.Parse(parameters.Data).Value<JArray>("chainParameter").First(p => p.Value<string>("key") == "getEnergyFee").Value<long>("value");

                return TResultObject<CoinBalance>.GetSucsses(new CoinBalance("TRX", TokenCodec.ToAmount(JData.Value<long>("energy_used") * energyFee, ContractAddressBook.Tokens[ApiConnection.NetworkId].First().First().Invert())));
            }
            catch (Exception ex)
            {
                return TResultObject<CoinBalance>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }

        /// <summary>
        /// transfer(address,uint256) arguments: the recipient's ABI word, then the amount as a
        /// 32-byte word.
        /// </summary>
        private static string TransferParameter(TransactionType transactionType, string ToAddress, long Amount) =>
            (TokenCodec.AddressWord(TokenCodec.AddressToHex(ToAddress), transactionType) + Amount.ToString("x64")).ToLower();
    }
}
