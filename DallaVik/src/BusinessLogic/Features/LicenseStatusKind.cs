namespace BusinessLogic.Features;

public enum LicenseStatusKind
{
    /// <summary>No licence is stored.</summary>
    Unlicensed,
    Active,
    Trial,
    /// <summary>The licensing server refused the key, or a token could not be verified.</summary>
    Invalid
}
