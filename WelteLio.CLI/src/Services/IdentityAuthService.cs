/*
 * Signs a person in to an Identity server through the OAuth2 device-authorization grant and renews
 * that sign-in later. Both entry points first read the server's discovery document for its
 * endpoints. A login then asks for a device code, prints the verification URL and tries to open a
 * browser, and polls the token endpoint until tokens arrive or the server gives a final error. A
 * refresh posts the stored refresh token to the same token endpoint. Each call makes its own
 * HttpClient from the factory, so calls share no state, and server or transport failures become
 * SystemErrorException while denied, expired or timed-out logins become UserErrorException.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using WelteLio.CLI.Exceptions;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

/// <summary>The pair of tokens Identity issued for this device's session - <see cref="IIdentityAuthService.RefreshAsync"/>
/// trades the refresh token for a new pair.</summary>
/// <param name="AccessToken">The bearer every Identity call carries.</param>
/// <param name="RefreshToken">Exchanges for a fresh pair via <see cref="IIdentityAuthService.RefreshAsync"/>.</param>
/// <param name="ExpiresAt">When the access token stops being accepted, taken from the server's <c>expires_in</c>.</param>
public record IdentityTokens(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt);

/// <summary>
/// Runs the OAuth2 device-authorization grant (RFC 8628) against an Identity server, to sign the CLI in as a person
/// (no client secret - it's a CLI). <see cref="LoginAsync"/> sends the person to the server's verification page and
/// polls until they confirm; <see cref="RefreshAsync"/> trades a stored refresh token in for a new pair when the
/// access token times out.
/// </summary>
/// <param name="httpClientFactory">Creates the HTTP client every Identity request runs through.</param>
public class IdentityAuthService(IHttpClientFactory httpClientFactory) : IIdentityAuthService
{
    /// <summary>offline_access asks for a refresh token alongside the access token.</summary>
    private const string Scopes = "openid profile email offline_access";

    /// <summary>
    /// Used as the starting wait between polls when the device response has no interval field.
    /// </summary>
    private const int DefaultPollIntervalSeconds = 5;

    /// <remarks>how long a refresh waits for Identity before giving up.</remarks>
    public static readonly TimeSpan RefreshTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// The parsed device-authorization answer: ExpiresIn sets the polling deadline and
    /// IntervalSeconds the first wait between polls.
    /// </summary>
    private sealed record DeviceAuthorization(
        string DeviceCode,
        string UserCode,
        string VerificationUri,
        string? VerificationUriComplete,
        int ExpiresIn,
        int IntervalSeconds);

    /// <inheritdoc />
    public async Task<IdentityTokens> LoginAsync(string identityUrl, string clientId, CancellationToken cancellationToken)
    {
        var httpClient = httpClientFactory.CreateClient();
        // Trimming trailing slashes keeps a base URL that ends in '/' from producing a double
        // slash before .well-known.
        var (deviceAuthorizationEndpoint, tokenEndpoint) = await DiscoverEndpointsAsync(httpClient, identityUrl.TrimEnd('/'), cancellationToken);

        var device = await StartDeviceAuthorizationAsync(httpClient, deviceAuthorizationEndpoint, clientId, cancellationToken);
        // The complete URI already carries the user code, so the code is printed on its own only
        // when that URI is missing.
        LogMessage.AsInfo("To sign in, open: " + (device.VerificationUriComplete ?? device.VerificationUri));
        if (device.VerificationUriComplete == null)
        {
            LogMessage.AsInfo($"And enter code: {device.UserCode}");
        }

        // Opening the browser can't fail the login; the helper returns quietly on unusable URLs or
        // any launch error.
        TryOpenBrowser(device.VerificationUriComplete ?? device.VerificationUri);

        return await PollForTokenAsync(httpClient, tokenEndpoint, clientId, device, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IdentityTokens> RefreshAsync(string identityUrl, string clientId, string refreshToken, CancellationToken cancellationToken)
    {
        var httpClient = httpClientFactory.CreateClient();
        // This timeout covers both the discovery GET and the token POST below. When it elapses,
        // HttpClient throws TaskCanceledException, which the discovery catch filter lets through
        // unwrapped.
        httpClient.Timeout = RefreshTimeout;

        // Discovery still requires device_authorization_endpoint here, so a server that doesn't
        // advertise it fails a refresh as well.
        var (_, tokenEndpoint) = await DiscoverEndpointsAsync(httpClient, identityUrl.TrimEnd('/'), cancellationToken);

        var response = await httpClient.PostAsync(tokenEndpoint, new FormUrlEncodedContent(
            new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = clientId,
            }), cancellationToken);

        // The body is read before the status check so that an error answer's JSON can feed
        // Describe.
        var body = await ReadBodyAsync(response, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            throw new SystemErrorException($"Failed to refresh Identity session: {Describe(response, body)}");
        }

        // ParseTokenResponse stamps ExpiresAt from the moment the answer is parsed, not from when
        // the request was sent.
        return ParseTokenResponse(body!.Value);
    }

    private static async Task<(string DeviceAuthorization, string Token)> DiscoverEndpointsAsync(
        HttpClient httpClient, string baseUrl, CancellationToken cancellationToken)
    {
        JsonElement discovery;
        try
        {
            var response = await httpClient.GetAsync($"{baseUrl}/.well-known/openid-configuration", cancellationToken);
            // A non-success status throws HttpRequestException, which the catch wraps.
            // Cancellation is excluded from the wrap, so the caller sees it as a cancellation
            // rather than an unreachable server.
            response.EnsureSuccessStatusCode();
            discovery = await response.Content.ReadFromJsonAsync<JsonElement>(cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new SystemErrorException($"Could not reach Identity at '{baseUrl}': {e.Message}", e);
        }

        if (!discovery.TryGetProperty("device_authorization_endpoint", out var deviceEndpoint))
        {
            throw new SystemErrorException(
                "Identity's discovery document doesn't advertise a device_authorization_endpoint - is device flow enabled?");
        }

        return (deviceEndpoint.GetString()!, discovery.GetProperty("token_endpoint").GetString()!);
    }

    private static async Task<DeviceAuthorization> StartDeviceAuthorizationAsync(
        HttpClient httpClient, string deviceAuthorizationEndpoint, string clientId, CancellationToken cancellationToken)
    {
        var response = await httpClient.PostAsync(deviceAuthorizationEndpoint, new FormUrlEncodedContent(
            new Dictionary<string, string>
            {
                ["client_id"] = clientId,
                ["scope"] = Scopes,
            }), cancellationToken);

        var body = await ReadBodyAsync(response, cancellationToken);

        // A 2xx answer with an empty body or a non-object body is treated as a failure too.
        if (!response.IsSuccessStatusCode || body == null)
        {
            throw new SystemErrorException($"Failed to start device login: {Describe(response, body)}");
        }

        var device = body.Value;
        // device_code, user_code, verification_uri and expires_in are read with GetProperty, which
        // throws if any is absent. Only verification_uri_complete and interval are optional.
        return new DeviceAuthorization(
            DeviceCode: device.GetProperty("device_code").GetString()!,
            UserCode: device.GetProperty("user_code").GetString()!,
            VerificationUri: device.GetProperty("verification_uri").GetString()!,
            VerificationUriComplete: device.TryGetProperty("verification_uri_complete", out var complete) ? complete.GetString() : null,
            ExpiresIn: device.GetProperty("expires_in").GetInt32(),
            IntervalSeconds: device.TryGetProperty("interval", out var interval) ? interval.GetInt32() : DefaultPollIntervalSeconds);
    }

    private static async Task<IdentityTokens> PollForTokenAsync(
        HttpClient httpClient, string tokenEndpoint, string clientId, DeviceAuthorization device, CancellationToken cancellationToken)
    {
        var interval = device.IntervalSeconds;
        // The deadline comes from the local clock. For example, expires_in 600 with a 5-second
        // interval allows at most about 120 polls, and fewer after slow_down answers.
        var deadline = DateTimeOffset.UtcNow.AddSeconds(device.ExpiresIn);

        while (DateTimeOffset.UtcNow < deadline)
        {
            // The wait comes before each request, so the first poll goes out one interval after
            // the device answer. The deadline is checked before the wait, so the last poll can
            // land up to one interval past it.
            await Task.Delay(TimeSpan.FromSeconds(interval), cancellationToken);

            var response = await httpClient.PostAsync(tokenEndpoint, new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
                    ["device_code"] = device.DeviceCode,
                    ["client_id"] = clientId,
                }), cancellationToken);

            var body = await ReadBodyAsync(response, cancellationToken);

            if (response.IsSuccessStatusCode && body != null)
            {
                return ParseTokenResponse(body.Value);
            }

            // The switch value is the error code only when the body is a JSON object carrying an
            // "error" property; every other answer maps to null.
            switch (body?.TryGetProperty("error", out var error) == true ? error.GetString() : null)
            {
                case "authorization_pending":
                    break;
                case "slow_down":
                    // Each slow_down adds five seconds for the rest of the loop, so 5 becomes 10
                    // and then 15 after two of them.
                    interval += 5;
                    break;
                case "access_denied":
                    throw new UserErrorException("Login was denied.");
                case "expired_token":
                    throw new UserErrorException("The login code expired before it was confirmed - please try again.");
                // With no error code to report, Describe falls back to the status line.
                case null:
                    throw new SystemErrorException($"Login failed: {Describe(response, body)}");
                case var other:
                    throw new SystemErrorException($"Login failed: {other}");
            }
        }

        // Reached only when the deadline passes while the server is still answering
        // authorization_pending or slow_down.
        throw new UserErrorException("Login timed out.");
    }

    /// <summary>The response body as a JSON object - <see langword="null"/> when it's empty, isn't JSON, or isn't an
    /// object.</summary>
    private static async Task<JsonElement?> ReadBodyAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(text);
            // The root element is cloned because it would be invalid once the using statement
            // disposes the document.
            return document.RootElement.ValueKind == JsonValueKind.Object ? document.RootElement.Clone() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Describe(HttpResponseMessage response, JsonElement? body)
    {
        var statusCode = response.StatusCode;
        // TrimEnd drops the trailing space left by a null or empty ReasonPhrase, so "HTTP 502 "
        // becomes "HTTP 502".
        var statusText = $"HTTP {(int)statusCode} {response.ReasonPhrase}".TrimEnd();

        // RFC 6749 puts a machine code in `error` and the human version in `error_description`; without either, the
        // status line stands in.
        if (body is { } b)
        {
            // Empty strings are skipped so that a blank description falls through to the error
            // code, and a blank code falls through to the status line.
            if (b.TryGetProperty("error_description", out var description) && description.GetString() is { Length: > 0 } text)
                return text;
            if (b.TryGetProperty("error", out var error) && error.GetString() is { Length: > 0 } code)
                return code;
        }

        // Status codes below 500 get only the status line. Codes from 500 up also point at the
        // Identity service's log on its host.
        return (int)statusCode < 500
            ? $"Identity answered {statusText}."
            : $"Identity answered {statusText} - see its log ('weltelio service logs <identity service>' on its host).";
    }

    private static IdentityTokens ParseTokenResponse(JsonElement body)
    {
        var accessToken = body.GetProperty("access_token").GetString()!;
        // The refresh token is optional in the answer and is null when the server doesn't return
        // one.
        var refreshToken = body.TryGetProperty("refresh_token", out var refresh) ? refresh.GetString() : null;
        var expiresIn = body.GetProperty("expires_in").GetInt32();
        // For example, expires_in 3600 gives an ExpiresAt one hour after the answer was parsed.
        return new IdentityTokens(accessToken, refreshToken, DateTimeOffset.UtcNow.AddSeconds(expiresIn));
    }

    /// <remarks>best-effort; a copy-pasted URL usually works fine as a fallback.</remarks>
    private static void TryOpenBrowser(string url)
    {
        // Only absolute http or https URLs are passed to the OS, so any other scheme in a server's
        // answer is never launched.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        try
        {
            if (OperatingSystem.IsWindows())
            {
                // UseShellExecute makes Windows open the URL with the default browser instead of
                // treating it as an executable path.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            else if (OperatingSystem.IsMacOS())
            {
                Process.Start("open", uri.AbsoluteUri);
            }
            else
            {
                // On platforms other than Windows and macOS, xdg-open picks the desktop's default
                // browser; a host without it lands in the empty catch.
                Process.Start("xdg-open", uri.AbsoluteUri);
            }
        }
        catch
        {
            // No browser available (headless host) - the printed URL is enough.
        }
    }
}
