/*
 * Transaction carries a transfer request: token type, recipient, amount and signing private key.
 * TransactionInfo describes one transfer's id, parties, coin, value and time.
 */
using System;

namespace TronDotNet.Objects;

public class Transaction
{
    public TronDotNet.Node.TransactionType Transactiontype { get; set; }
    public string ToAddress { get; set; }
    public double Amount { get; set; }
    public string PrivateKey { get; set; }

    public Transaction(TronDotNet.Node.TransactionType transactiontype, string toAddress, double amount, string privateKey)
    {
        Transactiontype = transactiontype;
        ToAddress = toAddress;
        Amount = amount;
        PrivateKey = privateKey;
    }

    /// <summary>
    /// Sets only the type, leaving the address and key null and the amount 0 until assigned.
    /// </summary>
    public Transaction(TronDotNet.Node.TransactionType transactiontype)
    {
        Transactiontype = transactiontype;
    }
}

public class TransactionInfo
{
    public string ID { get; set; }
    public string FromAddress { get; set; }
    public string ToAddress { get; set; }
    public string Coin { get; set; }
    public double Value { get; set; }
    public DateTime TransactionTime { get; set; }
}
