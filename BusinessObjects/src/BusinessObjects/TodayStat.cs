namespace BusinessObjects.BusinessObjects;

/// <summary>
/// Balances of the day in USD, split into stable coins, bitcoin and altcoins, with one deal row
/// per asset.
/// </summary>
public class TodayStat
{
	public List<DealInfo> Deals { get; set; } = new List<DealInfo>();

	public decimal TodayGainReal { get; set; }

	public decimal TodayBalanceReal { get; set; }

	public decimal BalanceStable { get; set; }

	public decimal BalanceStablePercent { get; set; }

	public decimal BalanceBitcoin { get; set; }

	public decimal BalanceBitcoinPercent { get; set; }

	public decimal BalanceAltcoins { get; set; }

	public decimal BalanceAltcoinsPercent { get; set; }
}
