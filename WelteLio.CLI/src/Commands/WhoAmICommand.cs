using System.Text.Json;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Shows what the CLI knows about the current Identity session: subject, name, email, roles,
/// the access token's expiry and the last login. The CLI doesn't ask Identity for this - the
/// tokens are on disk, and the access token is a JWT it can decode itself.
/// </summary>
public class WhoAmICommand : BaseCommand
{
    public WhoAmICommand()
        : base("whoami", "Show the current Identity session and token claims")
    {
    }

    protected override async Task ExecuteAsync()
    {
        var configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio");
        var service = GetRequiredService<IIdentitySessionService>();

        // Refreshed first, so the claims shown are those of a token that still works.
        await service.EnsureFreshAsync();
        var accessTokenFile = Path.Combine(configDir, "identity-access-token");

        // No access token file means no session at all, so nothing else is worth reporting.
        if (!File.Exists(accessTokenFile))
        {
            LogMessage.AsInfo("Not signed in - run 'weltelio login' first.");
            return;
        }

        // Read after the refresh, so the claims come from the token EnsureFreshAsync may have just
        // rewritten.
        var claims = DecodeClaims((await File.ReadAllTextAsync(accessTokenFile)).Trim());

        LogMessage.AsInfo("Subject: " + (GetClaimString(claims, "sub") ?? "(unknown)"));

        var name = GetClaimString(claims, "name") ?? GetClaimString(claims, "preferred_username");

        if (name != null)
        {
            LogMessage.AsInfo("Name: " + name);
        }

        var email = GetClaimString(claims, "email");

        if (email != null)
        {
            LogMessage.AsInfo("Email: " + email);
        }

        var roles = GetClaimStringArray(claims, "role");

        // An empty role list is reported rather than hidden, since it explains permission
        // failures.
        LogMessage.AsInfo(roles.Count > 0
            ? "Permissions: " + string.Join(", ", roles)
            : "Permissions: (none) - this token carries no role claims. Any API call needing a specific permission will 401.");

        var clientIdFile = Path.Combine(configDir, "identity-client-id");

        if (File.Exists(clientIdFile))
        {
            var configContent = await File.ReadAllTextAsync(clientIdFile);
            LogMessage.AsInfo("Client ID: " + configContent.Trim());
        }

        var accessTokenExpiresAtFile = Path.Combine(configDir, "identity-expires-at");

        if (File.Exists(accessTokenExpiresAtFile))
        {
            var tokenExpiresAt = await File.ReadAllTextAsync(accessTokenExpiresAtFile);

            // An unparseable expiry file is skipped silently rather than failing the whole
            // command.
            if (DateTimeOffset.TryParse(tokenExpiresAt, out var expiresAt))
            {
                var remaining = expiresAt - DateTimeOffset.UtcNow;

                // A past expiry is shown as elapsed time by negating the span, so FormatTimeSpan
                // only ever sees a positive value.
                LogMessage.AsInfo(remaining > TimeSpan.Zero
                    ? $"Access token expires: {expiresAt:u} ({FormatTimeSpan(remaining)} from now)"
                    : $"Access token expired: {expiresAt:u} ({FormatTimeSpan(-remaining)} ago)");
            }
        }

        // The last login: the session itself ends once the CLI has been idle too long.
        var lastLoginFile = Path.Combine(configDir, "identity-last-login");

        if (File.Exists(lastLoginFile)
            && DateTimeOffset.TryParse(await File.ReadAllTextAsync(lastLoginFile), out var lastLogin))
        {
            LogMessage.AsInfo(
                $"Last login: {lastLogin:u} ({FormatTimeSpan(DateTimeOffset.UtcNow - lastLogin)} ago). "
                + "The session ends once the CLI has been idle for longer than Identity allows "
                + "(3 hours by default) - then run 'weltelio login' again.");
        }

        var refreshTokenFile = Path.Combine(configDir, "identity-refresh-token");
        LogMessage.AsInfo("Refresh token: " + (File.Exists(refreshTokenFile) ? "present" : "none"));
    }

    // Tokens are base64url JWTs with the middle segment holding the claims JSON.
    private static Dictionary<string, JsonElement> DecodeClaims(string jwt)
    {
        var segments = jwt.Split('.');

        // A JWT needs at least header and payload; the signature segment is neither required nor
        // checked here.
        if (segments.Length < 2)
        {
            throw new InvalidOperationException("Stored access token doesn't look like a JWT.");
        }

        // Base64url to standard base64: '-' becomes '+', '_' becomes '/', then padding is
        // restored.
        var base64 = segments[1].Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four, e.g. a length of 10 gets 2 '=' and a length of 12 gets none.
        base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');

        return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Convert.FromBase64String(base64))
            ?? throw new InvalidOperationException("Could not parse the access token's claims.");
    }

    /// <summary>
    /// Non-string claim values such as numbers or arrays count as absent.
    /// </summary>
    private static string? GetClaimString(IReadOnlyDictionary<string, JsonElement> claims, string name)
        => claims.TryGetValue(name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    // Roles/scopes ride as either a JSON array, the multi-valued case, or a bare
    // string, the single-valued shorthand JWT also defines.
    private static List<string> GetClaimStringArray(IReadOnlyDictionary<string, JsonElement> claims, string name)
    {
        if (!claims.TryGetValue(name, out var value))
        {
            return [];
        }

        return value.ValueKind switch
        {
            JsonValueKind.Array => value.EnumerateArray()
                .Select(e => e.GetString() ?? "")
                .Where(s => s.Length > 0)
                .ToList(),

            JsonValueKind.String => [value.GetString()!],

            _ => []
        };
    }

    // Two significant parts: "3h 1m" rather than "181m21s".
    private static string FormatTimeSpan(TimeSpan span)
    {
        // Hours are truncated from TotalHours, so 27h stays "27h" rather than rolling into days.
        if (span.TotalHours >= 1)
        {
            return $"{(int)span.TotalHours}h {span.Minutes}m";
        }
        if (span.TotalMinutes >= 1)
        {
            return $"{(int)span.TotalMinutes}m {span.Seconds}s";
        }
        return $"{(int)span.TotalSeconds}s";
    }
}
