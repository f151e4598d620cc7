namespace BusinessLogic.Services.Spending;

/// <summary>Recurring transactions. Behind the SpendingPro plan gate: declared, not implemented.</summary>
public interface IRecurringService
{
    List<RecurringDto> List(int personId);

    RecurringDto Save(int personId, RecurringDto recurring);

    void Delete(int personId, int id);

    List<UpcomingDto> Upcoming(int personId, int days);
}
