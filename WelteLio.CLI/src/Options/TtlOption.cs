using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// TTL as a string. ParseTimeSpan turns it into a TimeSpan.
/// </summary>
public class TtlOption : Option<string?>
{
    public TtlOption()
        : base("--ttl")
    {
        Description = "Token time-to-live (e.g., 60m, 3h, 30d or 30days). Supports m(minutes), h(hours), d(days) with a number";
    }

    /// <summary>
    /// Parses a TTL value like "60m", "3h", "30d" or "30days".
    /// Supports a single unit: ms, s, m, h, d or days; a plain number is seconds.
    /// </summary>
    public static TimeSpan? ParseTimeSpan(string? value)
    {
        // Null, empty or whitespace input means no TTL, and the result is null.
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Lowercasing makes units case-insensitive, so "3H" is read the same as "3h".
        value = value.Trim().ToLowerInvariant();

        // This has to run before the "s" check, because "ms" also ends in "s". For example,
        // "500ms" gives 0.5 seconds.
        if (value.EndsWith("ms"))
        {
            var valueToParse = value[..^2];
            if (double.TryParse(valueToParse, out double milliseconds))
                return TimeSpan.FromMilliseconds(milliseconds);
        }

        // "30days" also ends in "s". Here "30day" fails to parse, so the input falls through to
        // the "days" branch.
        if (value.EndsWith("s"))
        {
            var valueToParse = value[..^1];
            if (double.TryParse(valueToParse, out double seconds))
                return TimeSpan.FromSeconds(seconds);
        }

        // Example: "60m" gives 1 hour.
        if (value.EndsWith("m"))
        {
            var valueToParse = value[..^1];
            if (double.TryParse(valueToParse, out double minutes))
                return TimeSpan.FromMinutes(minutes);
        }

        if (value.EndsWith("h"))
        {
            var valueToParse = value[..^1];
            if (double.TryParse(valueToParse, out double hours))
                return TimeSpan.FromHours(hours);
        }

        // Example: "30d" gives 30 days. "30days" ends in "s", not "d", so it skips this branch.
        if (value.EndsWith("d"))
        {
            var valueToParse = value[..^1];
            if (double.TryParse(valueToParse, out double days))
                return TimeSpan.FromDays(days);
        }

        // Example: "30days" becomes "30" after cutting the unit, which gives 30 days.
        if (value.EndsWith("days"))
        {
            var valueToParse = value[..^4];
            if (double.TryParse(valueToParse, out double days))
                return TimeSpan.FromDays(days);
        }

        // Try parsing as plain double (interpreted as seconds)
        if (double.TryParse(value, out double seconds2))
            return TimeSpan.FromSeconds(seconds2);

        // Try .NET's TimeSpan parser as fallback
        if (TimeSpan.TryParse(value, out var timeSpan))
            return timeSpan;

        // Input that no branch can read gives null, not an exception.
        return null;
    }
}
