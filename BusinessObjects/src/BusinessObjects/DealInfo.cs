/*
 * Carries one deal: ticket, symbol, lots, type and profit, with its account's number and name.
 */
namespace BusinessObjects.BusinessObjects;

public class DealInfo
{
	public long Ticket { get; set; }

	public string Symbol { get; set; }

	public double Lots { get; set; }

	public long Type { get; set; }

	public double Profit { get; set; }

	public long Account { get; set; }

	public string AccountName { get; set; }
}
