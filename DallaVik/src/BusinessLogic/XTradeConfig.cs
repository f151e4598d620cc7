using System.Globalization;
using Autofac;
using BusinessLogic.Services.Settings;
using DallaVik;

namespace BusinessLogic;

/// <summary>
/// The crypto settings the services read. Each member reads the settings again on every access,
/// so a saved change is seen without a new instance.
/// </summary>
public class XTradeConfig
{
    private readonly SettingsService settings;

    public XTradeConfig(SettingsService settings)
    {
        this.settings = settings;
    }

    /// <summary>The registered instance; null before the container is built.</summary>
    public static XTradeConfig Self() => Program.Container?.Resolve<XTradeConfig>();

    public string PrimaryCryptoSource => settings.GetValue(nameof(PrimaryCryptoSource));

    public bool EnabledLocalCrypto => settings.GetValue(nameof(EnabledLocalCrypto)) == "true";

    public string KuCoinAPIKey => settings.GetValue(nameof(KuCoinAPIKey));

    public string KuCoinAPISecret => settings.GetValue(nameof(KuCoinAPISecret));

    public string KuCoinPassPhrase => settings.GetValue(nameof(KuCoinPassPhrase));

    public int KuCoinRiskAccountId => Number(nameof(KuCoinRiskAccountId));

    public int KuCoinStableAccountId => Number(nameof(KuCoinStableAccountId));

    public string HyperliquidWalletAddress => settings.GetValue(nameof(HyperliquidWalletAddress));

    public string CryptoAPIKey => settings.GetValue(nameof(CryptoAPIKey));

    private int Number(string key) =>
        int.TryParse(settings.GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
}
