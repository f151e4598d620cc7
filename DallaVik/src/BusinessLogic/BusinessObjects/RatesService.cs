using Autofac;
using BusinessObjects;
using DallaVik;
using Serilog;

namespace BusinessLogic.BusinessObjects;

/// <summary>
/// Converts amounts to US dollars: dollars and dollar stable coins count one to one, any other
/// currency at its price in USDT from the crypto source.
/// </summary>
public class RatesService
{
    private static readonly ILogger log = Log.ForContext<RatesService>();
    private static readonly HashSet<string> Dollars = new(StringComparer.OrdinalIgnoreCase) { "USD", "USDT", "USDC" };

    /// <summary>An amount whose rate is unknown is returned unconverted, with a warning.</summary>
    public decimal ConvertToUSD(decimal value, string currency)
    {
        if (string.IsNullOrEmpty(currency) || Dollars.Contains(currency))
            return value;
        var price = Program.Container.Resolve<ICryptoService>().GetTickerPriceAsync(currency, "USDT").GetAwaiter().GetResult();
        if (price is { } rate)
            return value * rate;
        log.Warning("No USD rate for {Currency}; the amount is left unconverted", currency);
        return value;
    }
}
