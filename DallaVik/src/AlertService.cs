/*
 * Keeps a live set of price, volume, mark-price and funding-rate alerts, each backed by a KuCoin
 * websocket subscription and keyed by the alert's Key. A configuration flag is read once, and
 * while it is off most public methods return a fixed message, zero or an empty list.
 * SubscribeAlert creates the socket client on first use, chooses the futures symbol stream or the
 * spot ticker stream by alert type, and records the alert only when subscribing succeeds.
 * Unsubscribe and UpdateAlert close live subscriptions and write the alert's retired state through
 * the data service. SubscribeDataAlerts subscribes stored alerts and merges them with live ones;
 * ReSubscribeAll clears everything, resubscribes, then reloads positions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BusinessLogic;
using BusinessLogic.BusinessObjects;
using BusinessLogic.Repo;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Kucoin.Net;
using Kucoin.Net.Clients;
using Kucoin.Net.Objects.Options;
using Microsoft.Extensions.Options;

namespace DallaVik;
public class AlertService : IAlertService, IDisposable
{
    /// <summary>
    /// Alert subscriptions open KuCoin websockets. Only self-hosted , online crypto instances should enable them.
    /// </summary>
    private static readonly bool AlertsEnabled = ConnectionHelper.ReadConfig("EnableAlerts", false);
    private const string DisabledMessage = "Alerts are disabled";
    private KucoinSocketClient _socketClient;
    private TelegramNotifier _notifier;
    private IWebLog _log = null;
    /// <summary>
    /// Holds only alerts whose subscription succeeded, because entries are written after a
    /// successful subscribe.
    /// </summary>
    ConcurrentDictionary<string, AbstractAlert> _alerts = new ConcurrentDictionary<string, AbstractAlert>();
    private DataService _dataService;
    private DataService _data
    {
        get
        {
            // Resolved from the global container on first use rather than in the constructor, so
            // the service can be created before DataService is registered.
            if (_dataService == null) _dataService = MainService.thisGlobal.Container.Resolve<DataService>();
            return _dataService;
        }
    }
    /// <summary>
    /// If the global instance or its container is still null, this stays null and resolution is
    /// retried on the next access, which is why every log call uses the null-conditional operator.
    /// </summary>
    private IWebLog log { get { return _log ??= MainService.thisGlobal?.Container?.Resolve<IWebLog>(); } }

    public AlertService()
    {
        _alerts = new ConcurrentDictionary<string, AbstractAlert>();
        _socketClient = null;
    }//AlertService

    /// <summary>
    /// Creates a socket client only when local crypto is enabled, using the KuCoin key, secret and
    /// passphrase from configuration; otherwise the client stays null and this returns false.
    /// </summary>
    private bool InitKuCoin()
    {
        if (!AlertsEnabled) return false;
        var cfg = XTradeConfig.Self();
        if (cfg.EnabledLocalCrypto)
        {
            var options = new KucoinSocketOptions()
            {
                ApiCredentials = new KucoinCredentials(cfg.KuCoinAPIKey, cfg.KuCoinAPISecret, cfg.KuCoinPassPhrase)
            };
            var optionsWrapper = Options.Create(options);
            // null logger: full URL/subscribe logging made each log line very large
            _socketClient = new KucoinSocketClient(optionsWrapper, null);
        }

        if (_socketClient == null) return false;
        return true;
    }//InitKuCoin

    public async Task<string> SubscribeAlert(AbstractAlert abstractAlert, bool reinit)
    {
        if (!AlertsEnabled) return DisabledMessage;
        // The client is created lazily on the first call, and creation is retried on each call
        // while it is still null.
        if (_socketClient == null && !InitKuCoin()) return "failed kucoinClient failed initialization";
        string result = "Ok";
        AbstractAlert tmpAlert;
        // When an entry exists and reinit is false, the method returns early only if that entry is
        // still subscribed, so a stored but dropped alert falls through and is subscribed again.
        // When reinit is true, the old subscription is closed and the record is written as not
        // retired before a new subscription is opened.
        if (_alerts.TryGetValue(abstractAlert.Key, out tmpAlert))
        {
            if (!reinit)
            {
                if (tmpAlert.IsSubscribed)
                {
                    result = $"Already subscribed to {abstractAlert.Key} and type {abstractAlert.Typ}";
                    return result;
                }
            }
            else
            {
                tmpAlert.Unsubscribe();
                _data.UpdateAlert(abstractAlert, false);
            }
        }//update

        WebSocketResult<UpdateSubscription> subscriptionResult = null;
        // Only KuCoinAlert instances are subscribed; any other alert returns "Ok" without being
        // added to the map.
        if (abstractAlert is KuCoinAlert alert)
        {

            // Futures mark price and funding rate share the futures symbol-update stream and one
            // handler, while last price and last volume use the spot ticker stream.
            if (abstractAlert.Typ == AlertType.PriceMarkFutures || abstractAlert.Typ == AlertType.FundingRate)
            {
                // The mark price
                subscriptionResult = await _socketClient.FuturesApi.SubscribeToSymbolUpdatesAsync(
                    abstractAlert.Symbol, alert.OnDataCheckFuturesMarkPrice);
            }//if

            if (abstractAlert.Typ == AlertType.PriceLast || abstractAlert.Typ == AlertType.VolumeLast)
            {
                subscriptionResult =
               await _socketClient.SpotApi.SubscribeToTickerUpdatesAsync(abstractAlert.Symbol, alert.OnDataCheckSpot);
            }//if

            // If the type matches neither branch, subscriptionResult is still null and the message
            // reports "no subscription".
            if (subscriptionResult == null || !subscriptionResult.Success)
            {
                result = "Failed to Subscribe to Ticker Updates: " + (subscriptionResult?.Error?.ToString() ?? "no subscription") +
                             " for " + alert.ToString();
                log?.Info(result);
                return result;
            }

            // The handle is kept on the alert so that a later Unsubscribe can close it; assigning
            // by key replaces any earlier instance stored under the same key.
            alert.Subscription = subscriptionResult.Data;
            result ="Subscribed to " + alert.ToString();
            _alerts[abstractAlert.Key] = alert;
            return result; //Ok
        }//if KuCoin


        return result;
    }//SubscribeAlert

    public async Task SendTelegramMessageAsync(string text)
    {
        log?.Info(text);
        // The notifier is created on the first message, and each text is logged before it is sent.
        if (_notifier == null) _notifier = new TelegramNotifier();
        // During shutdown the pipeline cancels the token while an alert tick may still be mid-flight, and StopAsync
        // must not throw (that hangs the queue). Alert side effects are best-effort.
        if (_notifier != null) try { await _notifier.SendMessageAsync(text); } catch (Exception ex) { log?.Error("Telegram send failed: " + ex.Message); }
    }//SendTelegramMessageAsync

    /// <summary>
    /// When full is false, only the live subscription is removed. When full is true, the stored
    /// record is also marked retired and the data service result is included in the message. A key
    /// that is not in the map is skipped without error.
    /// </summary>
    public async Task<string> Unsubscribe(AbstractAlert abstractAlert, bool full)
    {
        if (!AlertsEnabled) return DisabledMessage;
        if (_socketClient == null && !InitKuCoin()) return "failed kucoinClient failed initialization";

        //Unsubscribe
        AbstractAlert tmpAlert;
        if (_alerts.TryRemove(abstractAlert.Key, out tmpAlert))
        {
            tmpAlert.Unsubscribe();
        }
        string result = "Ok";
        if (full)
        {
            var retVal = _data.UpdateAlert(abstractAlert, true);
            result = $"Unsubscribed {abstractAlert.ToString()}. Dbresult={retVal}.";
            log?.Info(result);
        }
        else result = "Unsubscribed " + abstractAlert.ToString() + ".";
        return result;
    }

    /// <summary>
    /// "Success" reflects only the data write; the result of the resubscribe is discarded. A
    /// retired alert is unsubscribed instead.
    /// </summary>
    public async Task<string> UpdateAlert(AbstractAlert abstractAlert)
    {
        if (!AlertsEnabled) return DisabledMessage;
        var retVal = _data.UpdateAlert(abstractAlert, abstractAlert.Retired);
        if (retVal)
        {
            // full is false here because the retired flag was already written by the UpdateAlert
            // call above.
            if (abstractAlert.Retired) await Unsubscribe(abstractAlert, false);
            else await SubscribeAlert(abstractAlert, true);
            return "Success UpdateAlert";
        }
        else return "Fail UpdateAlert";
    }//UpdateAlert

    public async Task<int> AddAlert(AbstractAlert abstractAlert)
    {
        // While alerts are disabled this returns 0 without touching the data service.
        if (!AlertsEnabled) return 0;
        return _data.AddAlert(abstractAlert);
    }

    public List<AbstractAlert> GetWorkingAlerts()
    {
        // Returns a snapshot copy, so later changes to the map do not affect the list the caller
        // holds.
        return _alerts.Values.ToList();
    }

    /// <summary>
    /// Iterates over a copy because each Unsubscribe removes its key from the map during the loop.
    /// Each call blocks synchronously on the async Unsubscribe.
    /// </summary>
    public void ClearAlerts()
    {
        // a single KuCoin disconnect must not abort the whole batch
        foreach (var alert in _alerts.Values.ToList())
        {
            try { Unsubscribe(alert, false).GetAwaiter().GetResult(); }
            catch (Exception ex) { log?.Error("Unsubscribe " + alert.Key + " failed: " + ex.Message); }
        }
        _alerts.Clear();
    }//ClearAlerts

    public async Task ReSubscribeAll(ConcurrentDictionary<long, PositionInfo> positions)
    {
        if (!AlertsEnabled) return;
        var cryptoService = MainService.thisGlobal.Container.Resolve<ICryptoService>();
        // Order matters: live alerts are cleared and resubscribed from stored data before futures
        // and spot positions are loaded into the caller's dictionary.
        if (cryptoService != null && cryptoService.IsOnlineActive())
        {
            ClearAlerts();
            SubscribeDataAlerts(false);
            await cryptoService.LoadFuturesData(positions);
            await cryptoService.LoadSpotData(positions);
        }//if
    }//ReSubscribeAll

    public void Dispose()
    {
        // Subscriptions are closed first, while the socket client still exists, and the client is
        // disposed after.
        ClearAlerts();
        _socketClient?.Dispose();
    }//Dispose

    /// <summary>
    /// Every non-skipped stored alert goes into the result whether or not subscribing it succeeded;
    /// live map entries are merged in afterward. Any exception is logged and the partial list built
    /// so far is returned.
    /// </summary>
    public List<AbstractAlert> SubscribeDataAlerts(bool showRetired)
    {
        List<AbstractAlert> result = new List<AbstractAlert>();
        if (!AlertsEnabled) return result;
        try
        {
            var db = _data.GetDataAlerts(showRetired);
            foreach (var alert in db)
            {
                // When showRetired is true, retired records are not skipped, so they are
                // subscribed too.
                if (!showRetired && alert.Retired) continue;
                if (alert.Typ == AlertType.PriceMarkFutures|| alert.Typ == AlertType.FundingRate)
                {
                    var a = KuCoinAlert.FromDataAlert(alert, this);
                    // The subscribe result string is discarded, so a failure here shows only in
                    // the log written by SubscribeAlert.
                    SubscribeAlert(a, false).GetAwaiter().GetResult();
                    AddWithCheck(result, alert);
                }//if
                else if (alert.Typ == AlertType.PriceLast || alert.Typ == AlertType.VolumeLast)
                {
                    var a = KuCoinAlert.FromDataAlert(alert, this);
                    SubscribeAlert(a, false).GetAwaiter().GetResult();
                    AddWithCheck(result, alert);
                }//if
                else
                {
                    AddWithCheck(result, alert);
                    log?.Info(" Alert " + alert.ToString() + " not supported for subscription.");
                }//else

            }//foreach

            // Live entries can replace stored records with the same Id. For example, a stored
            // alert with Id 5 and Class "DataAlert" is added first, then a live entry with Id 5
            // and a different Class takes its place.
            foreach (var kv in _alerts)
            {
                if (!showRetired && kv.Value.Retired) continue;
                AddWithCheck(result, kv.Value);
            }//foreach
            return result;
        }
        catch (Exception exc)
        {
            log?.Error(exc.Message);
            return result;
        }
    }//SubscribeDataAlerts

    /// <summary>
    /// Deduplicates by Id: the first alert with an Id is kept, unless it has Class "DataAlert" and
    /// the new one does not, in which case the new one replaces it. Two "DataAlert" entries with
    /// the same Id keep the first.
    /// </summary>
    private void AddWithCheck(List<AbstractAlert> result, AbstractAlert alert)
    {
        var ifExists = result.Find(d => d.Id.Equals(alert.Id));
        if (ifExists == null) { result.Add(alert); return; }
        else if (ifExists.Class.Equals("DataAlert") && !alert.Class.Equals("DataAlert"))
        {
            result.Remove(ifExists);
            result.Add(alert);
            return;
        }//else if
    }//AddWithCheck


}//AlertService
