namespace BusinessObjects.BusinessObjects;

/// <summary>
/// An open position or pending order as the positions managers keep and broadcast it. Type is 0
/// for long and 1 for short; Value is the signed quantity.
/// </summary>
public class PositionInfo
{
	public long Ticket { get; set; }

	public long Magic { get; set; }

	public long Account { get; set; }

	public string Symbol { get; set; }

	public string AccountName { get; set; }

	public string Role { get; set; }

	public string Comment { get; set; }

	public string AccountCurrency { get; set; }

	/// <summary>
	/// The currency the position is valued in.
	/// </summary>
	public string cur { get; set; }

	public long Type { get; set; }

	public double Lots { get; set; }

	public double Openprice { get; set; }

	public double CurrentPrice { get; set; }

	public double Profit { get; set; }

	public double Value { get; set; }

	public bool IsCrossMargin { get; set; }

	public int Leverage { get; set; }

	public AccountMarginMode MarginMode { get; set; }

	/// <summary>
	/// The position's value in its own currency <see cref="cur"/>: size times current price.
	/// </summary>
	public double calculateValue() => Lots * CurrentPrice;
}
