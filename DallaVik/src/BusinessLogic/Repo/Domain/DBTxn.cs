using BusinessLogic.Services.Spending;
using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Repo.Domain;

/// <summary>One transaction of a person's spending ledger.</summary>
public class DBTxn
{
    public virtual int Id { get; set; }

    public virtual int PersonId { get; set; }

    public virtual int AccountId { get; set; }

    public virtual int? CategoryId { get; set; }

    /// <summary>The day, without a time.</summary>
    public virtual DateTime Date { get; set; }

    /// <summary>Above zero; Direction says which way it moves.</summary>
    public virtual decimal Amount { get; set; }

    /// <summary>Debit takes the amount out of the account (spending), Credit puts it in (income).</summary>
    public virtual LedgerDirection Direction { get; set; }

    public virtual string Payee { get; set; }

    public virtual TxnStatus Status { get; set; }
}
