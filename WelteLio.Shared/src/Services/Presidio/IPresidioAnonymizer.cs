using WelteLio.Shared.Services.Presidio.Models;

namespace WelteLio.Shared.Services.Presidio;

/// <summary>
/// Interface for Presidio Anonymizer operations.
/// </summary>
public interface IPresidioAnonymizer
{
    /// <summary>
    /// Gets the client configuration options.
    /// </summary>
    PresidioAnonymizerOptions Options { get; }

    /// <summary>
    /// Anonymizes text using analyzer results.
    /// </summary>
    /// <param name="text">The original text.</param>
    /// <param name="analyzerResults">Results from the analyzer.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The anonymization response with masked text.</returns>
    Task<AnonymizeResponse> AnonymizeAsync(
        string text,
        AnalyzeResponse analyzerResults,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Anonymizes text with full request parameters.
    /// </summary>
    /// <param name="request">The anonymize request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The anonymization response with masked text.</returns>
    Task<AnonymizeResponse> AnonymizeAsync(AnonymizeRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Convenience method to analyze and anonymize in one step.
    /// </summary>
    /// <param name="text">The text to process.</param>
    /// <param name="language">Language code.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The anonymization response with masked text and detected entities.</returns>
    Task<AnonymizeResponse> AnonymizeAsync(string text, string? language = null, CancellationToken cancellationToken = default);
}
