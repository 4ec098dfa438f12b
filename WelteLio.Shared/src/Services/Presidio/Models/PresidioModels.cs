using System.Text.Json.Serialization;

namespace WelteLio.Shared.Services.Presidio.Models;

// Requests and answers of Presidio's analyzer (POST /analyze) and anonymizer (POST /anonymize)
// REST APIs, in their JSON field names.

/// <summary>Where the analyzer listens, and the language texts are in unless told otherwise.</summary>
public class PresidioAnalyzerOptions
{
    public string Url { get; set; } = string.Empty;
    public string DefaultLanguage { get; set; } = "en";
}

/// <summary>Where the anonymizer listens.</summary>
public class PresidioAnonymizerOptions
{
    public string Url { get; set; } = string.Empty;
}

public class AnalyzeRequest
{
    [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
    [JsonPropertyName("language")] public string Language { get; set; } = "en";
    /// <summary>Only these entity types (e.g. PERSON, EMAIL_ADDRESS); null, all of them.</summary>
    [JsonPropertyName("entities")] public List<string>? Entities { get; set; }
    [JsonPropertyName("score_threshold")] public double? ScoreThreshold { get; set; }
}

/// <summary>One piece of personal data the analyzer found: its type, where it is, how sure it is.</summary>
public class RecognizerResult
{
    [JsonPropertyName("entity_type")] public string EntityType { get; set; } = string.Empty;
    [JsonPropertyName("start")] public int Start { get; set; }
    [JsonPropertyName("end")] public int End { get; set; }
    [JsonPropertyName("score")] public double Score { get; set; }
}

/// <summary>What the analyzer found in a text (its answer is the bare list).</summary>
public class AnalyzeResponse
{
    public List<RecognizerResult> Results { get; set; } = [];
}

public class AnonymizeRequest
{
    [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
    [JsonPropertyName("analyzer_results")] public List<RecognizerResult> AnalyzerResults { get; set; } = [];
}

/// <summary>One replacement the anonymizer made.</summary>
public class AnonymizedItem
{
    [JsonPropertyName("operator")] public string Operator { get; set; } = string.Empty;
    [JsonPropertyName("entity_type")] public string EntityType { get; set; } = string.Empty;
    [JsonPropertyName("start")] public int Start { get; set; }
    [JsonPropertyName("end")] public int End { get; set; }
    [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
}

public class AnonymizeResponse
{
    [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
    [JsonPropertyName("items")] public List<AnonymizedItem> Items { get; set; } = [];
}
