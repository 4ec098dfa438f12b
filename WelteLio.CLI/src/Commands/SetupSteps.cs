using System.Net.Http.Json;
using System.Security.Cryptography;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Steps the setup commands share: installing modules from a Registry,
/// checking that a Registry takes a token, and waiting for a service to
/// become healthy. A local Registry is reached at a fixed loopback address.
/// </summary>
internal static class SetupSteps
{
    public const string LocalRegistryUrl = "http://localhost:5384";

    private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);

    public static async Task InstallFromAsync(InstallerServices services,
                                              string registryUrl,
                                              string token,
                                              IEnumerable<string> modules)
    {
        var registry = new RegistryService(
            services.HttpClientFactory.CreateClient(),
            services.RegistryConfig,
            services.Storage,
            registryUrl: registryUrl,
            registryToken: token);

        var installer = new ModuleService(
            services.Storage,
            registry,
            services.Manifest,
            ReleaseTrust.From(services.CliConfig.Load()));

        // Modules install one at a time in the given order; the first failure stops the rest, and
        // earlier ones stay installed.
        foreach (var moduleName in modules)
        {
            LogMessage.AsInfo($"Installing {moduleName} ...");
            var module = await installer.InstallModuleAsync(moduleName);
            LogMessage.AsSuccess($"Installed {moduleName} {module.Version}.");
        }
    }

    /// <summary>
    /// Asks <c>/api/Modules</c> with the token to prove that the Registry
    /// can be reached and accepts the token.
    /// </summary>
    public static async Task EnsureRegistryTakesAsync(HttpClient http, string registryUrl, string token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{registryUrl}/api/Modules");
        request.Headers.Add("X-Api-Token", token);

        HttpResponseMessage response;
        try
        {
            response = await http.SendAsync(request);
        }
        catch (HttpRequestException e)
        {
            throw new UserErrorException(
                $"The Registry at {registryUrl} can't be reached: {e.Message}");
        }

        // The response is disposed on both the success path and the refusal path.
        using (response)
        {
            // Any non-success status, not only 401 or 403, is reported as a refused token.
            if (!response.IsSuccessStatusCode)
            {
                throw new UserErrorException(
                    $"The Registry at {registryUrl} refuses the token: HTTP {(int) response.StatusCode}.");
            }
        }
    }

    public static async Task WaitForHealthyAsync(HttpClient httpClient, string baseUrl)
    {
        var deadline = DateTimeOffset.UtcNow + HealthCheckTimeout;

        // Polls about once a second, so a 30s deadline gives roughly 30 tries; a request still
        // pending at the deadline can run past it.
        while (DateTimeOffset.UtcNow < deadline)
        {
            try
            {
                if ((await httpClient.GetAsync($"{baseUrl}/health")).IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch
            {
                // Not up yet — keep polling until the deadline.
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        throw new SystemErrorException(
            $"Nothing became healthy at '{baseUrl}' within {HealthCheckTimeout.TotalSeconds:F0}s.");
    }

    /// <summary>
    /// 32 random bytes become 64 lowercase hex characters, e.g. bytes 0xAB 0x01 give "ab01"; the
    /// random source is cryptographic.
    /// </summary>
    public static string GenerateToken()
        => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>
    /// A bare host becomes an https URL; anything with a scheme is left alone.
    /// </summary>
    public static string NormalizeUrl(string url)
    {
        // Trailing slashes are removed so paths appended later, like "/api/Modules", don't produce
        // "//".
        url = url.Trim().TrimEnd('/');

        return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? url
            : $"https://{url}";
    }
}
