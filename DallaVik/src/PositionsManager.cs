using BusinessLogic.BusinessObjects;
using BusinessLogic.Repo;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using DallaVik.Controllers;

namespace DallaVik;

/// <summary>
/// The default positions manager: terminals are looked up and balances kept through DataService.
/// </summary>
public class PositionsManager : PositionsManagerBase
{
    private readonly DataService data;

    public PositionsManager(IMessagingService messaging, RatesService rates, DataService data)
        : base(messaging, rates)
    {
        this.data = data;
    }

    /// <summary>Profit is converted from the terminal currency to USD.</summary>
    protected override void PrepareIncoming(PositionInfo incoming, Terminal terminal) => PrepareIncomingSltp(incoming, terminal);

    protected override Terminal LoadTerminal(long accountNumber) => data.GetTerminal(accountNumber);

    public override List<DealInfo> GetTodayDeals()
    {
        lock (StatSync) return TodayStat.Deals.ToList();
    }

    public override Task<TodayStat> GetTodayStat() => Task.FromResult(TodayStat);

    /// <summary>An AI signal is traded only where the plan allows AI.</summary>
    public override bool CheckTradeAllowed(SignalInfo signal) => !RequestOrigin.IsAiSignal(signal) || RequestOrigin.AiAllowed();

    public override Task UpdateBalance(int accountNumber, decimal balance, decimal equity)
    {
        data.UpdateBalance(accountNumber, balance, equity);
        return Task.CompletedTask;
    }
}
