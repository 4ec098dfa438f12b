/*
 * Supplies the registry access token and URL for the CLI. The token is looked up first in the
 * WELTELIO_REGISTRY_APIKEY environment variable, then in the identity-access-token file, then in
 * the registry-local-token file, both files in ~/.weltelio. The first source present wins, even a
 * file that holds only whitespace. Saving writes only the local token file, so a saved token is
 * shadowed while the variable or the identity file exists.
 */
using System.IO;
using WelteLio.Shared;

namespace WelteLio.CLI.Services;

public class RegistryConfigService : IRegistryConfigService
{
    private ICliConfigService _cliConfigService;
    private const string WeltelioDir = ".weltelio";
    private const string IdentityAccessTokenFile = "identity-access-token";
    private const string RegistryLocalTokenFile = "registry-local-token";
    private const string ApiKeyEnvVar = "WELTELIO_REGISTRY_APIKEY";

    public RegistryConfigService(ICliConfigService cliConfigService)
    {
        _cliConfigService = cliConfigService;
    }

    public string? GetRegistryToken()
    {
        var envKey = Environment.GetEnvironmentVariable(ApiKeyEnvVar);
        if (!string.IsNullOrWhiteSpace(envKey))
        {
            return envKey;
        }

        var idsTokenPath = GetConfigFilePath(IdentityAccessTokenFile);
        if (File.Exists(idsTokenPath))
        {
            // Trimmed, so a trailing newline in the file does not become part of the token.
            return File.ReadAllText(idsTokenPath).Trim();
        }

        var localTokenPath = GetConfigFilePath(RegistryLocalTokenFile);
        if (!File.Exists(localTokenPath))
        {
            return null;
        }

        return File.ReadAllText(localTokenPath).Trim();
    }

    /// <summary>
    /// The URL comes from the CLI config rather than these files; it is null when the config sets
    /// none.
    /// </summary>
    public string? GetRegistryUrl()
    {
        var config = _cliConfigService.Load();
        return config.RegistryUrl;
    }

    public void SaveRegistryToken(string token)
    {
        var path = GetConfigFilePath(RegistryLocalTokenFile);
        // The .weltelio folder is created first, because writing a file into a missing directory
        // fails.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        OwnerOnlyFile.WriteAllText(path, token);
    }

    private static string GetConfigFilePath(string fileName)
    {
        return Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), WeltelioDir),
            fileName);
    }
}
