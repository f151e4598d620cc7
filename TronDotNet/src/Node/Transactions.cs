/*
 * Offers wallet transaction operations: fee queries, sending TRX or tokens, and reading an
 * address's recent history. Input checks return error results from ErrorObject.GetError instead of
 * contacting the network. Sending and token fee estimates are delegated to TRXTRC20. History is
 * read directly through ApiConnection.Get and mapped into TransactionInfo arrays. The history
 * methods depend on ApiConnection's key and network being set beforehand, and parsing failures
 * there are caught and reported as error 100.
 */
using System;
using TronDotNet.Objects;
using System.Threading.Tasks;
using TronDotNet.Internal;
using System.Linq;
using Newtonsoft.Json.Linq;
using TronDotNet.Core;
using TronDotNet.Core.Encoding;

namespace TronDotNet.Node
{
    public sealed  class Transactions
    {
        /// <summary>
        /// The fee depends only on the type: 0 TRX for TRX transfers and 5 TRX for any other type;
        /// Amount does not affect the result.
        /// </summary>
        public TResultObject<CoinBalance> GetServiceFee(TransactionType transactionType,Double Amount)
        {
            switch (transactionType)
            {
                case TransactionType.TRX:
                    return TResultObject<CoinBalance>.GetSucsses(new CoinBalance("TRX", 0));
                default:
                    return TResultObject<CoinBalance>.GetSucsses(new CoinBalance("TRX", 5));
            }
        }
        public async Task<TResultObject<CoinBalance>> GetNetworkFee(TransactionType transactionType, Double Amount,String FromAddress,String ToAddress)
        {
            // TRX returns zero without checking addresses or amount. Other types must pass both
            // address checks (error 5) and have a positive Amount (error 6) before TRXTRC20
            // estimates the fee.
            switch (transactionType)
            {
                case TransactionType.TRX:
                    return TResultObject<CoinBalance>.GetSucsses(new CoinBalance("TRX", 0));
                default:
                    if (!TronWallet.Base58FormatValidate(FromAddress) || !TronWallet.Base58FormatValidate(ToAddress))
                        return TResultObject<CoinBalance>.GetFail(ErrorObject.GetError(5));
                    if(Amount<=0)
                        return TResultObject<CoinBalance>.GetFail(ErrorObject.GetError(6));
                    return await new TRXTRC20().TRC20NetworkFee(transactionType,Amount,FromAddress,ToAddress);
            }
        }

        public async Task<TResultObject<String>> CreateAndBroadcast(Transaction Data)
        {
            // Checks run in the order destination address (5), amount (6), private key (3), and
            // the first failure is returned; FromAddress is not validated here.
            if (!TronWallet.Base58FormatValidate(Data?.ToAddress))
                return TResultObject<String>.GetFail(ErrorObject.GetError(5));
            if (Data.Amount <= 0)
                return TResultObject<String>.GetFail(ErrorObject.GetError(6));
            if (!TronWallet.PrivateKeyValidate(Data.PrivateKey))
                return TResultObject<String>.GetFail(ErrorObject.GetError(3));
            // TRX transfers pass true as the second argument to TRXTRC20.CreateAndBroadcast; every
            // other type uses that method's default.
            if (Data.Transactiontype == TransactionType.TRX)
                return await new TRXTRC20().CreateAndBroadcast(Data, true);
            else
                return await new TRXTRC20().CreateAndBroadcast(Data);
        }
        /// <summary>
        /// Fails with error 5 for a malformed address before any request; otherwise returns entries
        /// in the order the response lists them.
        /// </summary>
        public async Task<TResultObject<TransactionInfo[]>> GetLastTRC20Transactions(String Address)
        {
            if (!TronWallet.Base58FormatValidate(Address))
                return TResultObject<TransactionInfo[]>.GetFail(ErrorObject.GetError(5));

            try
            {
                TResultObject<String> req = await ApiConnection.Get("v1/accounts/" + Address + "/transactions/trc20");
                if (!req.Sucsses)
                    return TResultObject<TransactionInfo[]>.GetFail(req.ErrorData);
                // A reply without a true success field is reported as an unknown address.
                Boolean success = JObject.Parse(req.Data)?.Value<Boolean>("success") ?? false;
                if (!success)
                    return TResultObject<TransactionInfo[]>.GetFail(new ErrorObject(101, "address not found"));


                // Each entry's value is converted with the decimals from its own token_info, and
                // symbol becomes Coin. block_timestamp is milliseconds since 1970, so 86400000
                // yields 1970-01-02 00:00 before conversion to local time. A missing field throws
                // and is caught below.
                return TResultObject<TransactionInfo[]>.GetSucsses(JObject.Parse(req.Data).Value<JArray>("data")
                    .Select(d => new TransactionInfo() { ID = d.Value<String>("transaction_id"), FromAddress = d.Value<String>("from"), ToAddress = d.Value<String>("to"), Value = TokenCodec.ToAmount(d.Value<Int64>("value"), d["token_info"].Value<Int32>("decimals")), Coin = d["token_info"].Value<String>("symbol"), TransactionTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1).AddMilliseconds(d.Value<Int64>("block_timestamp"))) }).ToArray());
            
            }
            catch (Exception ex)
            {
                // Parse errors and missing fields end here as code 100.
                return TResultObject<TransactionInfo[]>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }

        }
        public async Task<TResultObject<TransactionInfo[]>> GetLastTRXTransactions(String Address)
        {
            if (!TronWallet.Base58FormatValidate(Address))
                return TResultObject<TransactionInfo[]>.GetFail(ErrorObject.GetError(5));

            try
            {
                // The general transaction list mixes contract types, so the result is filtered
                // below.
                TResultObject<String> req = await ApiConnection.Get("v1/accounts/" + Address + "/transactions");
                if (!req.Sucsses)
                    return TResultObject<TransactionInfo[]>.GetFail(req.ErrorData);
                Boolean success = JObject.Parse(req.Data)?.Value<Boolean>("success") ?? false;
                if (!success)
                    return TResultObject<TransactionInfo[]>.GetFail(new ErrorObject(101, "address not found"));



                // Only the first contract of each transaction is examined. Transfers are kept only
                // when amount exceeds 1000, so 1000 is dropped and 1001 kept; smart-contract calls
                // are always kept, and any other or missing type is dropped. Calls and transfers
                // to the fixed hex address get ToAddress "Fee"; for calls, Value comes from
                // energy_fee instead of amount, or 0 when it is absent. Addresses go through
                // TokenCodec.HexToAddress. The decimals come via ByteExtensions.Invert from the
                // first element of the first entry for the current NetworkId.
                return TResultObject<TransactionInfo[]>.GetSucsses(JObject.Parse(req.Data).Value<JArray>("data").Where(c => (c["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?.Value<String>("type") ?? String.Empty).ToLower() switch { "transfercontract" => (c["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?["parameter"]?["value"].Value<Int64?>("amount") ?? 0) > 1000, "triggersmartcontract" => true, _ => false }).Select(d => new TransactionInfo() { ID = d.Value<String>("txID"), FromAddress = TokenCodec.HexToAddress(d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?["parameter"]?["value"].Value<String>("owner_address")), ToAddress = ((d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?["parameter"]?["value"].Value<String>("to_address") ?? String.Empty) == "410123456789abcdef0123456789abcdef01234567" || (d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?.Value<String>("type")?.ToLower() == "triggersmartcontract")) ? "Fee" : TokenCodec.HexToAddress(d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?["parameter"]?["value"].Value<String>("to_address")), Value = TokenCodec.ToAmount((d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?.Value<String>("type")?.ToLower() == "triggersmartcontract") ? d.Value<Int64?>("energy_fee") ?? 0 : d["raw_data"]?.Value<JArray>("contract")?.FirstOrDefault()?["parameter"]?["value"].Value<Int64?>("amount") ?? 0, ByteExtensions.Invert(ContractAddressBook.Tokens[ApiConnection.NetworkId].First().First())), Coin = "TRX", TransactionTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1).AddMilliseconds(d["raw_data"].Value<Int64>("timestamp"))) }).ToArray());
            }
            catch (Exception ex)
            {
                return TResultObject<TransactionInfo[]>.GetFail(new ErrorObject(100, $"{ex.Message}\n{ex.InnerException?.Message}"));
            }
        }
    }
}
