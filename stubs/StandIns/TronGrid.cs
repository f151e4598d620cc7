// Stand-in for TronGrid, the Tron network's HTTP API. Not the real service: under /trongrid/ it
// answers the calls the TronDotNet library makes from an in-memory state of accounts, token
// balances and transactions loaded from data/trongrid.json. Transactions it builds are held until
// broadcast; a broadcast whose signature recovers to the sender's address moves the balances and
// joins the history. An unknown address answers as TronGrid does for one: an empty data list.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using NBitcoin;
using NBitcoin.DataEncoders;
using Org.BouncyCastle.Crypto.Digests;

namespace StandIns;

public static class TronGrid
{
    public static void Map(WebApplication app, string dataDir)
    {
        var state = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "trongrid.json")))!.AsObject();
        var accounts = state["accounts"]!.AsObject();
        var tokens = state["tokens"]!.AsObject();
        var history = state["transactions"]!.AsArray();
        var pending = new Dictionary<string, JsonObject>();
        var gate = new object();
        long Parameter(string key) => (long)state["chainParameter"]!.AsArray().First(p => (string)p!["key"]! == key)!["value"]!;
        // A token transfer costs more energy when the recipient holds none of the token yet.
        long Energy(string contract, string to) => accounts[to]?["trc20"]?[contract] is null ? 29650 : 14650;
        long Trc20(string address, string contract) => (long?)accounts[address]?["trc20"]?[contract] ?? 0;
        JsonObject Account(string address) => accounts[address]?.AsObject() ?? (JsonObject)(accounts[address] = new JsonObject { ["balance"] = 0L, ["create_time"] = Now(), ["trc20"] = new JsonObject() });
        JsonObject Page(IEnumerable<JsonNode> data) { var list = new JsonArray(data.ToArray()); return new JsonObject { ["data"] = list, ["success"] = true, ["meta"] = new JsonObject { ["at"] = Now(), ["page_size"] = list.Count } }; }
        IEnumerable<JsonObject> Involving(string address) => history.Select(t => t!.AsObject()).Where(t => (string)t["from"]! == address || (string)t["to"]! == address).OrderByDescending(t => (long)t["timestamp"]!);
        // Held transactions stay in pending until they are broadcast, whatever their expiration
        // field says. The real network refuses a transaction broadcast after its expiration.
        JsonObject Hold(JsonObject t) { t["timestamp"] = Now(); t["txID"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Raw(t).ToJsonString()))).ToLower(); pending[(string)t["txID"]!] = t; return Transaction(t); }

        var api = app.MapGroup("/trongrid");

        api.MapGet("/v1/accounts/{address}", (string address) =>
        {
            lock (gate)
            {
                if (accounts[address] is not JsonObject account)
                    return Page(Array.Empty<JsonNode>());
                var entry = new JsonObject { ["address"] = Hex(address), ["create_time"] = account["create_time"]?.DeepClone() };
                // Like TronGrid, an account without tokens has no trc20 field, and one without TRX no balance field.
                if (account["trc20"]!.AsObject().Count != 0)
                    entry["trc20"] = new JsonArray(account["trc20"]!.AsObject().Select(t => (JsonNode)new JsonObject { [t.Key] = t.Value!.ToString() }).ToArray());
                if ((long)account["balance"]! != 0)
                    entry["balance"] = account["balance"]!.DeepClone();
                return Page(new[] { entry });
            }
        });

        api.MapGet("/v1/accounts/{address}/transactions", (string address) =>
        {
            // Like TronGrid, only where the contract names the account as owner_address or to_address:
            // a token recipient sees the transfer in its TRC20 history alone.
            lock (gate)
                return Page(Involving(address).Where(t => (string)t["from"]! == address || (string)t["type"]! == "TransferContract").Select(t => (JsonNode)new JsonObject
                {
                    ["txID"] = t["txID"]!.DeepClone(),
                    ["block_timestamp"] = t["timestamp"]!.DeepClone(),
                    ["energy_fee"] = t["energy_fee"]?.DeepClone() ?? 0,
                    ["ret"] = new JsonArray(new JsonObject { ["contractRet"] = "SUCCESS" }),
                    ["raw_data"] = Raw(t)
                }));
        });

        api.MapGet("/v1/accounts/{address}/transactions/trc20", (string address) =>
        {
            lock (gate)
                return Page(Involving(address).Where(t => t["contract"] is not null).Select(t =>
                {
                    var token = tokens[(string)t["contract"]!]!;
                    return (JsonNode)new JsonObject
                    {
                        ["transaction_id"] = t["txID"]!.DeepClone(),
                        ["token_info"] = new JsonObject { ["symbol"] = token["symbol"]!.DeepClone(), ["address"] = t["contract"]!.DeepClone(), ["decimals"] = token["decimals"]!.DeepClone(), ["name"] = token["name"]!.DeepClone() },
                        ["block_timestamp"] = t["timestamp"]!.DeepClone(),
                        ["from"] = t["from"]!.DeepClone(),
                        ["to"] = t["to"]!.DeepClone(),
                        ["type"] = "Transfer",
                        ["value"] = t["amount"]!.ToString()
                    };
                }));
        });

        api.MapGet("/wallet/getchainparameters", () => { lock (gate) return new JsonObject { ["chainParameter"] = state["chainParameter"]!.DeepClone() }; });

        api.MapPost("/wallet/triggerconstantcontract", (JsonObject body) =>
        {
            lock (gate)
            {
                string contract = Base58((string)body["contract_address"]!), parameter = (string)body["parameter"]!;
                if (tokens[contract] is null)
                    return Refused("CONTRACT_VALIDATE_ERROR", "No contract or not a valid smart contract");
                string argument = Base58("41" + parameter.Substring(24, 40));
                // The energy figures here are fixed. A transfer estimate answers 1 even when the
                // sender holds too little of the token, whereas a real node runs the contract, and
                // a standard TRC20 transfer reverts in that case.
                return (string)body["function_selector"]! switch
                {
                    "balanceOf(address)" => Answer(935, Trc20(argument, contract)),
                    "transfer(address,uint256)" => Answer(Energy(contract, argument), 1),
                    _ => Refused("CONTRACT_VALIDATE_ERROR", "function is not known to this stand-in")
                };
            }
        });

        api.MapPost("/wallet/createtransaction", (JsonObject body) =>
        {
            lock (gate)
            {
                string from = Base58((string)body["owner_address"]!), to = Base58((string)body["to_address"]!);
                long amount = (long)body["amount"]!;
                if (accounts[from] is null)
                    return Error("Validate TransferContract error, no OwnerAccount.");
                if (amount <= 0)
                    return Error("Amount must be greater than 0.");
                if (from == to)
                    return Error("Cannot transfer TRX to yourself.");
                if ((long)accounts[from]!["balance"]! < amount)
                    return Error("Validate TransferContract error, balance is not sufficient.");
                return Hold(new JsonObject { ["type"] = "TransferContract", ["from"] = from, ["to"] = to, ["amount"] = amount });
            }
        });

        api.MapPost("/wallet/triggersmartcontract", (JsonObject body) =>
        {
            lock (gate)
            {
                string from = Base58((string)body["owner_address"]!), contract = Base58((string)body["contract_address"]!), parameter = (string)body["parameter"]!;
                if (accounts[from] is null)
                    return Refused("CONTRACT_VALIDATE_ERROR", "Validate TriggerSmartContract error, no OwnerAccount.");
                if (tokens[contract] is null || (string)body["function_selector"]! != "transfer(address,uint256)")
                    return Refused("CONTRACT_VALIDATE_ERROR", "No contract or not a valid smart contract");
                var transaction = Hold(new JsonObject { ["type"] = "TriggerSmartContract", ["from"] = from, ["to"] = Base58("41" + parameter.Substring(24, 40)), ["amount"] = Convert.ToInt64(parameter.Substring(64), 16), ["contract"] = contract });
                return new JsonObject { ["result"] = new JsonObject { ["result"] = true }, ["transaction"] = transaction };
            }
        });

        api.MapPost("/wallet/createaccount", (JsonObject body) =>
        {
            lock (gate)
            {
                string from = Base58((string)body["owner_address"]!), to = Base58((string)body["account_address"]!);
                if (accounts[from] is null)
                    return Error($"Validate CreateAccountActuator error, account [{from}] not exists");
                if (accounts[to] is not null)
                    return Error("Validate CreateAccountActuator error, Account has existed");
                return Hold(new JsonObject { ["type"] = "AccountCreateContract", ["from"] = from, ["to"] = to, ["amount"] = 0L });
            }
        });

        api.MapPost("/wallet/broadcasttransaction", (JsonObject body) =>
        {
            lock (gate)
            {
                string txId = (string)body["txID"]!;
                if (!pending.Remove(txId, out var t))
                    return Broadcast(txId, "TRANSACTION_EXPIRATION_ERROR", "transaction expired or not built here");
                string from = (string)t["from"]!, to = (string)t["to"]!, type = (string)t["type"]!;
                // Only the first signature is checked against the sender. The real network also
                // weighs multi-signature permissions.
                if (body["signature"]?[0] is not JsonNode signature || Signer(txId, (string)signature!) != from)
                    return Broadcast(txId, "SIGERROR", "Validate signature error: signature does not match the owner address");

                var owner = accounts[from]!.AsObject();
                long amount = (long)t["amount"]!, balance = (long)owner["balance"]!;
                // A TRX transfer costs nothing here, even to an address that does not exist yet.
                // On the real network, sending TRX to a new address activates it for a fee, and
                // transactions also consume bandwidth, which is not charged here. A token transfer
                // pays all of its energy in TRX, where the real network first uses energy the
                // account has staked for.
                long fee = type switch
                {
                    "TriggerSmartContract" => Energy((string)t["contract"]!, to) * Parameter("getEnergyFee"),
                    "AccountCreateContract" => Parameter("getCreateNewAccountFeeInSystemContract"),
                    _ => 0
                };
                if (balance < fee + (type == "TransferContract" ? amount : 0))
                    return Broadcast(txId, "CONTRACT_VALIDATE_ERROR", "balance is not sufficient");
                if (type == "TriggerSmartContract" && Trc20(from, (string)t["contract"]!) < amount)
                    return Broadcast(txId, "CONTRACT_EXE_ERROR", "REVERT opcode executed");
                if (type == "AccountCreateContract" && accounts[to] is not null)
                    return Broadcast(txId, "CONTRACT_VALIDATE_ERROR", "Account has existed");

                var recipient = Account(to);
                owner["balance"] = balance - fee;
                if (type == "TransferContract")
                {
                    owner["balance"] = balance - amount;
                    recipient["balance"] = (long)recipient["balance"]! + amount;
                }
                else if (type == "TriggerSmartContract")
                {
                    string contract = (string)t["contract"]!;
                    owner["trc20"]![contract] = Trc20(from, contract) - amount;
                    recipient["trc20"]![contract] = Trc20(to, contract) + amount;
                    t["energy_fee"] = fee;
                }
                history.Add(t);
                return new JsonObject { ["result"] = true, ["txid"] = txId };
            }
        });
    }

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private static string Hex(string address) => Convert.ToHexString(Encoders.Base58Check.DecodeData(address)).ToLower();

    private static string Base58(string hex) => Encoders.Base58Check.EncodeData(Convert.FromHexString(hex));

    private static string HexText(string text) => Convert.ToHexString(Encoding.UTF8.GetBytes(text)).ToLower();

    // Node errors on building a transaction come as a top-level "Error" text.
    private static JsonObject Error(string message) => new JsonObject { ["Error"] = message };

    private static JsonObject Refused(string code, string message) => new JsonObject { ["result"] = new JsonObject { ["code"] = code, ["message"] = HexText(message) } };

    private static JsonObject Broadcast(string txId, string code, string message) => new JsonObject { ["code"] = code, ["txid"] = txId, ["message"] = HexText(message) };

    private static JsonObject Answer(long energy, long word) => new JsonObject { ["result"] = new JsonObject { ["result"] = true }, ["energy_used"] = energy, ["constant_result"] = new JsonArray(word.ToString("x64")) };

    // The transaction as TronGrid hands it out; raw_data_hex here is the UTF-8 of raw_data's JSON,
    // not a protobuf encoding, and txID is its SHA-256 as on the real network.
    private static JsonObject Transaction(JsonObject t)
    {
        var raw = Raw(t);
        return new JsonObject { ["visible"] = false, ["txID"] = t["txID"]!.DeepClone(), ["raw_data"] = raw, ["raw_data_hex"] = HexText(raw.ToJsonString()) };
    }

    private static JsonObject Raw(JsonObject t)
    {
        string type = (string)t["type"]!, to = Hex((string)t["to"]!);
        long amount = (long)t["amount"]!;
        var value = new JsonObject { ["owner_address"] = Hex((string)t["from"]!) };
        if (type == "TransferContract")
        {
            value["to_address"] = to;
            value["amount"] = amount;
        }
        else if (type == "AccountCreateContract")
            value["account_address"] = to;
        else
        {
            value["contract_address"] = Hex((string)t["contract"]!);
            value["data"] = "a9059cbb" + to.Substring(2).PadLeft(64, '0') + amount.ToString("x64");
        }
        long timestamp = (long?)t["timestamp"] ?? Now();
        return new JsonObject
        {
            ["contract"] = new JsonArray(new JsonObject { ["parameter"] = new JsonObject { ["value"] = value, ["type_url"] = "type.googleapis.com/protocol." + type }, ["type"] = type }),
            ["expiration"] = timestamp + 60000,
            ["timestamp"] = timestamp
        };
    }

    // The address whose key made the signature: r, s and a recovery id (0/1, or 27/28) over the txID.
    private static string Signer(string txId, string signature)
    {
        PubKey key;
        try
        {
            var sig = Convert.FromHexString(signature);
            key = PubKey.RecoverCompact(new uint256(Convert.FromHexString(txId)), new CompactSignature(sig[64] >= 27 ? sig[64] - 27 : sig[64], sig[..64]));
        }
        catch (Exception)
        {
            return null;
        }
        var digest = new KeccakDigest(256);
        digest.BlockUpdate(key.Decompress().ToBytes(), 1, 64);
        var hash = new byte[32];
        digest.DoFinal(hash, 0);
        return Encoders.Base58Check.EncodeData(new byte[] { 0x41 }.Concat(hash.Skip(12)).ToArray());
    }
}
