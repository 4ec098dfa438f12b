using System.Buffers.Text;
using System.Text;
using WelteLio.CLI.Exceptions;

namespace WelteLio.CLI.Services;

/// <summary>
/// The enrollment string `sentinel token create` prints for a service token and `service join`
/// reads: <c>tai1.</c> followed by the base64url (no padding) of
/// <c>token|sentinel-root-fingerprint[|maintenance-root-fingerprint]</c>. Fingerprints are SHA-256,
/// 64 lowercase hex characters; the maintenance root is there only for a Warden's token.
/// </summary>
public static class EnrollmentString
{
    private const string Prefix = "tai1.";
    private const char Separator = '|';

    public static string Format(string token, string sentinelFingerprint, string? maintenanceFingerprint = null)
    {
        if (string.IsNullOrWhiteSpace(token) || token.Contains(Separator))
        {
            throw new UserErrorException("The token can't go into an enrollment string: it is empty or contains '|'.");
        }

        var payload = token.Trim() + Separator + Fingerprint(sentinelFingerprint, "Sentinel's root fingerprint");
        if (!string.IsNullOrWhiteSpace(maintenanceFingerprint))
        {
            payload += Separator + Fingerprint(maintenanceFingerprint, "The maintenance root fingerprint");
        }

        return Prefix + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload));
    }

    /// <summary>
    /// The token and Sentinel's root fingerprint; a maintenance root in the string is ignored.
    /// </summary>
    public static (string Token, string Fingerprint) Parse(string enrollment)
    {
        var (token, fingerprint, _) = ParseFull(enrollment);
        return (token, fingerprint);
    }

    public static (string Token, string Fingerprint, string? MaintenanceRoot) ParseFull(string enrollment)
    {
        var value = enrollment?.Trim() ?? string.Empty;
        if (!value.StartsWith(Prefix, StringComparison.Ordinal))
        {
            throw new UserErrorException($"That isn't an enrollment string: one starts with '{Prefix}' (as `sentinel token create` prints it).");
        }

        string payload;
        try
        {
            payload = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(value.AsSpan(Prefix.Length)));
        }
        catch (FormatException)
        {
            throw new UserErrorException("The enrollment string is damaged: copy it again, whole.");
        }

        var parts = payload.Split(Separator);
        if (parts.Length is < 2 or > 3 || string.IsNullOrWhiteSpace(parts[0]))
        {
            throw new UserErrorException("The enrollment string is damaged: copy it again, whole.");
        }

        var fingerprint = Fingerprint(parts[1], "The enrollment string's Sentinel root fingerprint");
        var maintenanceRoot = parts.Length == 3
            ? Fingerprint(parts[2], "The enrollment string's maintenance root fingerprint")
            : null;

        return (parts[0], fingerprint, maintenanceRoot);
    }

    /// <summary>
    /// Lowercase, colons dropped; anything but 64 hex characters is refused.
    /// </summary>
    private static string Fingerprint(string value, string what)
    {
        var fingerprint = (value ?? string.Empty).Trim().Replace(":", string.Empty).ToLowerInvariant();
        if (fingerprint.Length != 64 || !fingerprint.All(Uri.IsHexDigit))
        {
            throw new UserErrorException($"{what} '{value}' isn't a SHA-256 fingerprint (64 hex characters).");
        }

        return fingerprint;
    }
}
