/*
 * Supplies crypto account positions and balances by pulling them from the crypto service instead
 * of tracking incremental position events. The constructor resolves the messaging, rates, alert
 * and crypto services from Program.Container and calls Init on the crypto service, so the
 * container must be ready first. GetAllPositions rebuilds the full position set from futures and
 * then spot data, swaps it in under the Sync lock, and refreshes alert subscriptions. Per-ticket
 * insert, delete and remove do nothing, adviser and risk queries throw, and today's deals are
 * always empty.
 */
using Autofac;
using BusinessLogic.BusinessObjects;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DallaVik;

public class CryptoPosManager : PositionsManagerBase
{
    private readonly ICryptoService cryptoService = null;
    public IAlertService alertService = null;
    private readonly SemaphoreSlim _statLoad = new(1, 1); // serializes concurrent balance loads

    public CryptoPosManager() : 
        base(
            Program.Container.Resolve<IServiceProvider>().GetRequiredService<IMessagingService>(),
            Program.Container.Resolve<RatesService>())
    {
        alertService = Program.Container.Resolve<IAlertService>();
        cryptoService = Program.Container.Resolve<ICryptoService>();
        cryptoService.Init();
    }//CryptoPosManager

    protected override void PrepareIncoming(PositionInfo incoming, Terminal terminal)
    {
        incoming.AccountName = terminal.Broker;
        // Profit is converted from the terminal's currency, while value is computed from the
        // position and converted from the position's own currency.
        incoming.Profit = ToUsd(incoming.Profit, terminal.Currency);
        incoming.Value = ToUsd(incoming.calculateValue(), incoming.cur);
    }

    public override List<PositionInfo> GetAllPositions()
    {
        ConcurrentDictionary<long, PositionInfo> newPositions = new ConcurrentDictionary<long, PositionInfo>();
        // Both loads fill a fresh dictionary outside the lock, so readers never see a half-filled
        // set.
        cryptoService.LoadFuturesData(newPositions).GetAwaiter().GetResult();
        cryptoService.LoadSpotData(newPositions).GetAwaiter().GetResult();
        // Only the reference swap is done under the lock; readers get either the old set or the
        // new one, complete.
        using (Sync.EnterScope()) Positions = newPositions;
        var result = base.GetAllPositions();
        // Includes retired alerts, and the returned list is discarded.
        alertService?.SubscribeDataAlerts(true);
        return result;
    }//GetAllPositions

    public override List<PositionInfo> GetPositions4Adviser(long adviserId, string symbol, long account)
    {
        throw new NotSupportedException("Crypto positions are not bound to advisers");
    }//GetPositions4Adviser

    public override List<DealInfo> GetTodayDeals()
    {
        return new List<DealInfo>();
    }//GetTodayDeals

    /// <summary>
    /// Loads the balances of the crypto accounts into TodayStat.
    /// </summary>
    public override async Task<TodayStat> GetTodayStat()
    {
        // Allows only one balance load at a time; a caller that waits then runs its own load, and
        // every caller gets the same shared TodayStat instance.
        await _statLoad.WaitAsync();
        try { await cryptoService.LoadBalances(TodayStat); }
        finally { _statLoad.Release(); }
        return TodayStat;
    }//GetTodayStat

    public override bool CheckTradeAllowed(SignalInfo signal)
    {
        throw new NotSupportedException("Risk checks are not implemented for crypto accounts");
    }//CheckTradeAllowed

    public override Task UpdateBalance(int accountNumber, decimal balance, decimal equity)
    {
        // DataService is resolved on each call, and if it resolves to null the update is skipped.
        BusinessLogic.Repo.DataService data = BusinessLogic.BusinessObjects.MainService.thisGlobal.Container.Resolve<BusinessLogic.Repo.DataService>();
        data?.UpdateBalance(accountNumber, balance, equity);
        return Task.CompletedTask;
    }//UpdateBalance

    /// <summary>
    /// Positions are replaced wholesale by GetAllPositions, so per-ticket changes are ignored.
    /// </summary>
    public override void DeletePosition(long ticket)
    {
    }//DeletePosition

    public override void InsertPosition(PositionInfo pos)
    {
    }//InsertPosition

    public override void RemovePosition(long ticket)
    {
    }//RemovePosition


}//class CryptoPosManager
