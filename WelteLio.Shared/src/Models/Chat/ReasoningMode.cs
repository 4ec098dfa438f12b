namespace WelteLio.Shared.Models.Chat;

/// <summary>How hard the model reasons this turn. <see cref="Default"/> sets no flags.</summary>
public enum ReasoningMode
{
    /// <summary>No flags — the server's profile stands as-is.</summary>
    Default,

    /// <summary>Minimal reasoning or none.</summary>
    Fast,

    /// <summary>Reasons with moderate effort — the middle of the road.</summary>
    Balanced,

    /// <summary>An explicit high effort.</summary>
    High,

    /// <summary>The greatest reasoning effort.</summary>
    Maximum
}
