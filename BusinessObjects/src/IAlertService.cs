/*
 * Contract for managing alerts: subscribe, unsubscribe, update, add, list and clear them. It also
 * resubscribes them against a live long-keyed positions map and sends Telegram messages.
 */
using BusinessObjects.BusinessObjects;
using System.Collections.Concurrent;

namespace BusinessObjects;

public interface IAlertService : IDisposable
{
	Task<string> SubscribeAlert(AbstractAlert abstractAlert, bool reinit);
	Task<string> Unsubscribe(AbstractAlert abstractAlert, bool full);
	Task<string> UpdateAlert(AbstractAlert abstractAlert);
	Task<int> AddAlert(AbstractAlert abstractAlert);
	Task SendTelegramMessageAsync(string text);
	List<AbstractAlert> SubscribeDataAlerts(bool showRetired);
	List<AbstractAlert> GetWorkingAlerts();
	void ClearAlerts();
	/// <summary>
	/// Takes the shared positions dictionary rather than a copied list.
	/// </summary>
	Task ReSubscribeAll(ConcurrentDictionary<long, PositionInfo> positions);
}
