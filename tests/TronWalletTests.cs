/*
 * Checks the offline functions of TronWallet against a reference computed here with NBitcoin and
 * BouncyCastle. Reference derives the mnemonic, private key and address for an entropy and account
 * index. Address turns a public key into a Tron address. Each test compares the library's output
 * with these and checks the error code returned for each kind of bad input.
 */
using NBitcoin;
using NBitcoin.DataEncoders;
using Org.BouncyCastle.Crypto.Digests;
using TronDotNet.Node;
using Xunit;

namespace Tests;

// The offline wallet jobs, checked against an independent derivation: NBitcoin's BIP-39 and BIP-32
// on m/44'/195'/0'/0/index, the key hashed with Keccak-256 into a Base58Check Tron address.
public class TronWalletTests
{
    internal static readonly byte[] Entropy = Convert.FromHexString("9e885d952ad362caeb4efe34a8e91bd2");

    internal static (string Mnemonic, string PrivateKey, string Address) Reference(byte[] entropy, int index)
    {
        var mnemonic = new Mnemonic(Wordlist.English, entropy);
        // The path fixes purpose 44', coin 195' and account 0', with the index as the last,
        // unhardened step.
        var key = mnemonic.DeriveExtKey().Derive(new KeyPath($"m/44'/195'/0'/0/{index}")).PrivateKey;
        return (mnemonic.ToString(), Convert.ToHexString(key.ToBytes()), Address(key.PubKey));
    }

    internal static string Address(PubKey key)
    {
        var digest = new KeccakDigest(256);
        // Hashes the 64 bytes after the leading format byte of the 65-byte uncompressed key, that
        // is, the X and Y coordinates.
        digest.BlockUpdate(key.Decompress().ToBytes(), 1, 64);
        var hash = new byte[32];
        digest.DoFinal(hash, 0);
        // Keeps the last 20 bytes of the 32-byte hash and puts one prefix byte before them, giving
        // a 21-byte payload for Base58Check.
        return Encoders.Base58Check.EncodeData(new byte[] { 0x41 }.Concat(hash.Skip(12)).ToArray());
    }

    [Fact]
    public async Task Wallet_from_text_has_a_key_pair_and_its_address_and_short_text_is_refused()
    {
        // This text is 40 + 21 = 61 characters long and is accepted; a wallet made from text has
        // no mnemonic.
        var made = await new TronWallet().GenerateWalletOffline(new string('k', 40) + "some more random text");

        Assert.True(made.Sucsses);
        var key = new Key(Convert.FromHexString(made.Data.PrivateKey));
        // The public key is the 65-byte uncompressed form in hex, compared without regard to case.
        Assert.Equal(Convert.ToHexString(key.PubKey.Decompress().ToBytes()), made.Data.PublicKey, ignoreCase: true);
        Assert.Equal(Address(key.PubKey), made.Data.TronAddress);
        Assert.Null(made.Data.Mnemonic);

        // 59 characters of text, and null, are both refused with error 2.
        Assert.Equal(2, (await new TronWallet().GenerateWalletOffline(new string('k', 59))).ErrorData.ErrorCode);
        Assert.Equal(2, (await new TronWallet().GenerateWalletOffline((string)null)).ErrorData.ErrorCode);
    }

    [Fact]
    public async Task Wallet_from_entropy_matches_BIP39_and_BIP44_for_its_account_index()
    {
        var made = await new TronWallet().GenerateWalletOffline(Entropy, 1);
        var expected = Reference(Entropy, 1);

        Assert.Equal(expected.Mnemonic, made.Data.Mnemonic);
        Assert.Equal(expected.PrivateKey, made.Data.PrivateKey, ignoreCase: true);
        Assert.Equal(expected.Address, made.Data.TronAddress);

        // Entropy of 15 bytes is refused with error 7, while the 16-byte Entropy above is
        // accepted.
        Assert.Equal(7, (await new TronWallet().GenerateWalletOffline(new byte[15])).ErrorData.ErrorCode);
    }

    [Fact]
    public async Task Backup_restores_the_wallet_from_its_words_and_refuses_a_wrong_count_or_word()
    {
        var expected = Reference(Entropy, 0);
        var words = expected.Mnemonic.Split(' ');

        // Case and repeated spaces do not matter.
        var restored = await new TronWallet().BackupWallet("  " + string.Join("  ", words).ToUpper() + " ");
        Assert.Equal(expected.Mnemonic, restored.Data.Mnemonic);
        Assert.Equal(expected.PrivateKey, restored.Data.PrivateKey, ignoreCase: true);
        Assert.Equal(expected.Address, restored.Data.TronAddress);

        // One word short gives error 8; the right count with an unknown word gives error 9.
        Assert.Equal(8, (await new TronWallet().BackupWallet(string.Join(" ", words.Skip(1)))).ErrorData.ErrorCode);
        Assert.Equal(9, (await new TronWallet().BackupWallet(string.Join(" ", words.Skip(1).Append("tronix")))).ErrorData.ErrorCode);
    }

    [Fact]
    public async Task Address_comes_from_either_key_and_the_format_checks_hold()
    {
        var made = (await new TronWallet().GenerateWalletOffline(Entropy)).Data;
        var expected = Reference(Entropy, 0).Address;

        // A lowercase private key still gives the same address.
        Assert.Equal(expected, (await new TronWallet().GetTronAddressByPrivateKey(made.PrivateKey.ToLower())).Data);
        Assert.Equal(expected, (await new TronWallet().GetTronAddressByPublicKey(made.PublicKey)).Data);
        // Dropping the first hex character of the private key gives error 3; a public key whose
        // first byte is replaced by 03 gives error 4.
        Assert.Equal(3, (await new TronWallet().GetTronAddressByPrivateKey(made.PrivateKey[1..])).ErrorData.ErrorCode);
        Assert.Equal(4, (await new TronWallet().GetTronAddressByPublicKey("03" + made.PublicKey[2..])).ErrorData.ErrorCode);

        Assert.True(TronWallet.Base58FormatValidate(expected));
        // Changing the last character breaks the Base58Check checksum. Twenty-one zero bytes pass
        // the checksum but are still refused, and 0 is not in the Base58 alphabet.
        Assert.False(TronWallet.Base58FormatValidate(expected[..^1] + (expected[^1] == 'a' ? 'b' : 'a')));
        Assert.False(TronWallet.Base58FormatValidate(Encoders.Base58Check.EncodeData(new byte[21])));
        Assert.False(TronWallet.Base58FormatValidate("T0" + expected[2..]));
        Assert.False(TronWallet.Base58FormatValidate(null));
        Assert.True(TronWallet.PrivateKeyValidate(made.PrivateKey));
        // g is not a hex digit; the first 66 hex characters of a public key, 33 bytes, are
        // refused.
        Assert.False(TronWallet.PrivateKeyValidate(made.PrivateKey[..^1] + "g"));
        Assert.True(TronWallet.PublicKeyValidate(made.PublicKey));
        Assert.False(TronWallet.PublicKeyValidate(made.PublicKey[..66]));
    }
}
