namespace BusinessObjects;
public enum EnumEventTypes
{
	DefaultEventType = 0,
	NewsEventType = 1,
	HabitEventX = 2,
	HabitEventY = 3,
	HabitEventK = 4
}
public enum AlertType
{
	Default,
	KSpot,
	KFutures,
	KDbSpot,
	KDbFutures,
	Mt5Price,
	News,
	PriceMarkFutures,
	FundingRate,
	PriceLast,
	VolumeLast
}

public enum EnumRisk
{
	MinRisk = 0,

	Risk1,

	Risk2,

	Risk3,

	Risk4,

	/// <summary>
	/// Risk1 to Risk4 are 1 to 4. RiskOff is 100, not 5.
	/// </summary>
	RiskOff = 100
}

/// <summary>
/// The side of an order or position: Buy (0) is long, Sell (1) short.
/// </summary>
public enum OrderTypeEnum
{
	Buy,
	Sell
}
