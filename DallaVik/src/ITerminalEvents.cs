using BusinessObjects.BusinessObjects;

namespace DallaVik;

/// <summary>
/// A positions manager as the dashboard and the crypto services reach it.
/// </summary>
public interface ITerminalEvents
{
    List<PositionInfo> GetAllPositions();

    /// <summary>Takes over the Role a client set on a known position.</summary>
    void UpdatePositionFromClient(PositionInfo pos);

    Task<TodayStat> GetTodayStat();

    Task UpdateBalance(int accountNumber, decimal balance, decimal equity);
}
