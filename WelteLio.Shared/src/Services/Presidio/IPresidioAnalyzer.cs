using WelteLio.Shared.Services.Presidio.Models;

namespace WelteLio.Shared.Services.Presidio;

/// <summary>
/// Interface for Presidio Analyzer operations.
/// </summary>
public interface IPresidioAnalyzer
{
    /// <summary>
    /// Gets the client configuration options.
    /// </summary>
    PresidioAnalyzerOptions Options { get; }

    /// <summary>
    /// Analyzes text to detect PII entities.
    /// </summary>
    /// <param name="text">The text to analyze.</param>
    /// <param name="language">Language code (uses default from options if not specified).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The analysis response containing detected entities.</returns>
    Task<AnalyzeResponse> AnalyzeAsync(string text, string? language = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Analyzes text with full request parameters.
    /// </summary>
    /// <param name="request">The analyze request with all parameters.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The analysis response containing detected entities.</returns>
    Task<AnalyzeResponse> AnalyzeAsync(AnalyzeRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if text contains any PII entities.
    /// </summary>
    /// <param name="text">The text to check.</param>
    /// <param name="language">Language code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if PII is detected, false otherwise.</returns>
    Task<bool> ContainsPiiAsync(string text, string? language = null, CancellationToken cancellationToken = default);
}
