namespace BusinessLogic.Features;

public interface ILicenseService
{
    /// <summary>The cached state.</summary>
    LicenseState GetState();

    /// <summary>Reloads the state when it is older than the refresh interval.</summary>
    Task<LicenseState> RefreshIfStaleAsync();

    /// <summary>Redeems a licence key for this machine at the licensing server.</summary>
    Task<LicenseState> ActivateAsync(string licenseKey);

    /// <summary>Installs a signed licence token.</summary>
    LicenseState ImportToken(string token);

    /// <summary>Releases this machine's seat; true only when the licensing server confirms it.</summary>
    Task<bool> DeactivateAsync();
}
