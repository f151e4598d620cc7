// TronDotNet example: makes a wallet from fresh entropy, restores it from its mnemonic, and prints
// its address and its balance. TRONGRID_URL names the TronGrid host; unset, this example uses the
// local stand-in (stubs/StandIns) rather than the real network.
using System.Security.Cryptography;
using TronDotNet;
using TronDotNet.Node;

if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("TRONGRID_URL")))
    Environment.SetEnvironmentVariable("TRONGRID_URL", "http://127.0.0.1:5090/trongrid/");
// The library refuses every network call without a key; the stand-in takes any.
ApiConnection.ApiKey = Environment.GetEnvironmentVariable("TRON_PRO_API_KEY") ?? "stand-in";

var wallet = new TronWallet();
var made = await wallet.GenerateWalletOffline(RandomNumberGenerator.GetBytes(16));
if (!made.Sucsses)
{
    Console.WriteLine($"error {made.ErrorData.ErrorCode}: {made.ErrorData.ErrorMsg}");
    return 1;
}
Console.WriteLine($"mnemonic: {made.Data.Mnemonic}");

var restored = await wallet.BackupWallet(made.Data.Mnemonic);
if (!restored.Sucsses)
{
    Console.WriteLine($"error {restored.ErrorData.ErrorCode}: {restored.ErrorData.ErrorMsg}");
    return 1;
}
Console.WriteLine($"address:  {restored.Data.TronAddress} (restored from the mnemonic; {(restored.Data.TronAddress == made.Data.TronAddress ? "same" : "NOT the same")} as generated)");

var balance = await wallet.GetBalance(restored.Data.TronAddress);
if (!balance.Sucsses)
{
    Console.WriteLine($"error {balance.ErrorData.ErrorCode}: {balance.ErrorData.ErrorMsg}");
    return 1;
}
foreach (var coin in balance.Data)
    Console.WriteLine($"{coin.CoinName,-5} {coin.Balance}");
return 0;
