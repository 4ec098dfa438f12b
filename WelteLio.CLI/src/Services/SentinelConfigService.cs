/*
 * Resolves the Sentinel token and URL. The token comes from the environment variable first, then
 * from the identity access token file, then from the local token file, both in the .weltelio
 * folder under the user profile. The URL comes from the loaded CLI config.
 */
using System;
using System.IO;

namespace WelteLio.CLI.Services;

public class SentinelConfigService : ISentinelConfigService
{
    private ICliConfigService _cliConfigService;
    private const string WeltelioDir = ".weltelio";
    private const string IdentityAccessTokenFile = "identity-access-token";
    private const string SentinelLocalTokenFile = "sentinel-local-token";
    private const string ApiKeyEnvVar = "WELTELIO_SENTINEL_APIKEY";

    public SentinelConfigService(ICliConfigService cliConfigService)
    {
        _cliConfigService = cliConfigService;
    }

    public string? GetSentinelToken()
    {
        var envValue = Environment.GetEnvironmentVariable(ApiKeyEnvVar);
        // A whitespace-only variable counts as unset and falls through to the files.
        if (!string.IsNullOrWhiteSpace(envValue))
            return envValue;

        var accessPath = GetConfigFilePath(IdentityAccessTokenFile);
        // The file contents are trimmed, so a trailing newline in the file does not become part
        // of the token.
        if (File.Exists(accessPath))
            return File.ReadAllText(accessPath).Trim();

        var authPath = GetConfigFilePath(SentinelLocalTokenFile);
        return File.Exists(authPath) ? File.ReadAllText(authPath).Trim() : null;
    }

    public string? GetSentinelUrl()
    {
        var config = _cliConfigService.Load();
        return config.SentinelUrl;
    }

    /// <summary>
    /// True exactly when GetSentinelToken would return the identity access token file's contents,
    /// since the same two checks decide both.
    /// </summary>
    public bool UsesIdentitySession() =>
        string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(ApiKeyEnvVar))
        && File.Exists(GetConfigFilePath(IdentityAccessTokenFile));

    private static string GetConfigFilePath(string fileName)
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Combine(Path.Combine(userProfile, WeltelioDir), fileName);
    }
}
