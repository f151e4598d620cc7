namespace BusinessLogic.Features;

/// <summary>Whether a support account is set, and what the support server says of it.</summary>
public class SupportAccountState
{
    public bool Configured { get; set; }

    public bool Connected { get; set; }

    /// <summary>The account's name at the support server.</summary>
    public string Account { get; set; }

    public string Error { get; set; }
}
