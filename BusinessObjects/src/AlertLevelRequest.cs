/*
 * Carries a symbol, a price and a direction for one alert level.
 */
namespace BusinessObjects;

public class AlertLevelRequest
{
    public string Symbol { get; set; }
    public double Price { get; set; }
    public string Direction { get; set; } // "LONG" or "SHORT"
}
