using System.Net.Http.Json;
using System.Security.Cryptography;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Extensions;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Releases;

namespace WelteLio.CLI.Services;

public class RegistryService : IRegistryService
{
    private readonly HttpClient _httpClient;
    private readonly IRegistryConfigService _configService;
    private readonly IStorageService _storageService;
    private readonly string? _registryToken;
    private readonly IIdentitySessionService? _sessionService;
    private readonly string? _registryUrl;

    /// <summary>
    /// The Registry this client talks to: set explicitly (one-off commands draw it from
    /// the config's `registry:` section) or configured as `registry_url`. Computed at
    /// request time, so the message names what is missing.
    /// </summary>
    public string BaseUrl =>
        _registryUrl
        ?? _configService.GetRegistryUrl()
        ?? throw new UserErrorException(
            "No Registry configured - `weltelio registry init --upstream ...` starts one here, " +
            "`weltelio registry use <url> --token ...` uses one elsewhere.");

    public RegistryService(
        HttpClient httpClient,
        IRegistryConfigService configService,
        IStorageService storageService,
        string? registryUrl = null,
        string? registryToken = null,
        IIdentitySessionService? sessionService = null)
    {
        _httpClient = httpClient;
        _configService = configService;
        _storageService = storageService;
        _registryToken = registryToken;
        _sessionService = sessionService;
        _registryUrl = registryUrl;
    }

    /// <summary>
    /// Resolves the Registry token from config at request time, so one-off commands that
    /// draw the token from the config's `registry:` section are authenticated - the
    /// token may legitimately be injected after construction.
    /// </summary>
    private void EnsureAuthHeader()
    {
        // The header is removed before it is added again because the same HttpClient is reused
        // across requests, and Add would otherwise stack a second value after a session refresh.
        _httpClient.DefaultRequestHeaders.Remove("X-Api-Token");
        var token = _registryToken ?? _configService.GetRegistryToken();
        if (!string.IsNullOrEmpty(token))
            _httpClient.DefaultRequestHeaders.Add("X-Api-Token", token);
    }

    /// <summary>
    /// Sends the request with the current identity-session token. Without an explicit
    /// Registry token the session is refreshed first, and a 401 answer forces one more
    /// refresh and a single retry.
    /// </summary>
    private async Task<HttpResponseMessage> SendWithAuthAsync(
        Func<Task<HttpResponseMessage>> send)
    {
        if (_registryToken == null && _sessionService != null)
            await _sessionService.EnsureFreshAsync();
        EnsureAuthHeader();
        var response = await send();

        // Only one retry is made: if ForceRefreshAsync reports failure, or the retry is also
        // refused, the 401 response is returned to the caller as it is.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized
            && _registryToken == null && _sessionService != null
            && await _sessionService.ForceRefreshAsync())
        {
            // The first response is disposed before the retry replaces it, so its connection is
            // not held open.
            response.Dispose();
            EnsureAuthHeader();
            response = await send();
        }
        return response;
    }

    public async Task<List<ModuleInfo>> GetModulesAsync()
    {
        // Without an explicit Registry token the session is refreshed before the request, and a
        // 401 gets one more refresh and a single retry; any other failure status throws here.
        var response = await SendWithAuthAsync(() => _httpClient.GetAsync($"{BaseUrl}/api/Modules"));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<ModuleInfo>>() ?? [];
    }

    public async Task<ModuleInfo?> GetModuleAsync(string moduleName)
    {
        var response =
            await SendWithAuthAsync(() => _httpClient.GetAsync($"{BaseUrl}/api/Modules/{moduleName}"));
        // A missing module is reported as null rather than an exception; every other non-success
        // status still throws below.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ModuleInfo>();
    }

    public async Task<ModuleVersionInfo?> GetModuleVersionAsync(string moduleName, string version)
    {
        var response = await SendWithAuthAsync(() => _httpClient.GetAsync(
            $"{BaseUrl}/api/Modules/{moduleName}/{version}"));
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ModuleVersionInfo>();
    }

    /// <summary>
    /// A release with no signature answers 404 and comes back as null, leaving the caller to decide
    /// whether unsigned releases are allowed.
    /// </summary>
    public async Task<SignedReleaseManifest?> GetReleaseSignatureAsync(string moduleName, string version)
    {
        var response = await SendWithAuthAsync(() => _httpClient.GetAsync(
            $"{BaseUrl}/api/Modules/{moduleName}/{version}/signature"));
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<SignedReleaseManifest>();
    }

    public async Task<string> DownloadModuleVersionAsync(string moduleName, string version, string? architecture, string expectedHash)
    {
        // Ensure cache directory exists
        var cacheDir = _storageService.GetCacheDirectory();
        if (!cacheDir.Exists)
            cacheDir.Create();

        // The architecture goes into the cache file name, so packages for different architectures
        // never overwrite each other; for example "mod", "1.2.0" and "arm64" give
        // "mod-1.2.0-arm64.tar.gz".
        var archSuffix = string.IsNullOrWhiteSpace(architecture) ? "" : $"-{architecture}";
        var cachePath = Path.Combine(cacheDir.FullName, $"{moduleName}-{version}{archSuffix}.tar.gz");

        // Check cache first
        if (File.Exists(cachePath))
        {
            // A cached file is used only if its hash matches; a stale or corrupt file falls
            // through and is overwritten by the download below.
            var cachedHash = await ComputeSha256HashAsync(cachePath);
            if (cachedHash == expectedHash)
                return cachePath;
        }

        // Download from registry
        var query = string.IsNullOrWhiteSpace(architecture)
            ? ""
            : $"?architecture={Uri.EscapeDataString(architecture)}";
        var response = await SendWithAuthAsync(() => _httpClient.GetAsync(
            $"{BaseUrl}/api/Modules/{moduleName}/{version}/download{query}"));
        response.EnsureSuccessStatusCode();

        // FileMode.Create truncates any existing cache file, and the stream is closed before the
        // hash is taken so the whole file is read.
        await using (var fs = new FileStream(cachePath, FileMode.Create))
        {
            await response.Content.CopyToAsync(fs);
        }

        // Verify hash
        var actualHash = await ComputeSha256HashAsync(cachePath);
        // The comparison is ordinal, so expectedHash must be lowercase hex with no separators to
        // match the form ComputeSha256HashAsync produces.
        if (actualHash != expectedHash)
        {
            // A mismatching download is deleted, so the cache never keeps a file that failed
            // verification.
            File.Delete(cachePath);
            throw new InvalidDataException("Downloaded file hash does not match expected hash");
        }

        return cachePath;
    }

    /// <summary>
    /// Computes SHA256 hash of a file.
    /// Reading a file must not stall the threads it runs on.
    /// </summary>
    private static async Task<string> ComputeSha256HashAsync(string filePath)
    {
        await using var stream = File.OpenRead(filePath);
        using var sha256 = SHA256.Create();
        var hashBytes = await sha256.ComputeHashAsync(stream);
        // The 32 hash bytes become 64 lowercase hex characters, such as "ab01..." instead of
        // "AB-01-...".
        return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
    }
}
