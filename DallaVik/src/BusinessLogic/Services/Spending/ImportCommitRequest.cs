namespace BusinessLogic.Services.Spending;

/// <summary>Behind the SpendingPro plan gate: no implementation yet, members only as the controller uses them.</summary>
public class ImportCommitRequest
{
}
