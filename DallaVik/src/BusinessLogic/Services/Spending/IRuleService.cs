namespace BusinessLogic.Services.Spending;

/// <summary>Merchant rules. Behind the SpendingPro plan gate: declared, not implemented.</summary>
public interface IRuleService
{
    List<RuleDto> List(int personId);

    RuleDto Save(int personId, RuleDto rule);

    void Delete(int personId, int id);

    List<RuleDto> Reorder(int personId, List<int> ids);

    RuleDto CreateFromTransaction(int personId, int txnId);
}
