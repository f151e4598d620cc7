using BusinessObjects.BusinessObjects;

namespace BusinessLogic.Services.Spending;

public class SpendingAccountDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public AccountType? Type { get; set; }
    /// <summary>Credits less debits of the account's Posted transactions.</summary>
    public decimal Balance { get; set; }
}
