/*
 * Defines the CLI's top-level verbs; most classes only attach subcommands, either fixed ones or
 * ones found by UseAutodiscoverCommands from a generic resource command type. ConfigureCommand
 * loads the CLI configuration through ICliConfigService, overwrites only the fields given as
 * non-blank options, saves once if anything changed, and prints all four values. JoinCommand
 * enrolls a local service: it splits the enrollment string into a token and a root fingerprint,
 * asks Sentinel over pinned TLS what the token is, and checks it against the named service from
 * IServiceService. It then merges the Sentinel keys into that service's YAML file, and nothing is
 * written before every check has passed.
 */
using System.CommandLine;
using System.Net.Http.Json;
using WelteLio.CLI.Commands.Services;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;
using WelteLio.Shared;
using WelteLio.Shared.Http;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Reads and updates the CLI's own settings; run with no options, it only shows the stored values.
/// </summary>
public class ConfigureCommand : BaseCommand
{
    public ConfigureCommand() : base("configure", "Configure the CLI (Identity/Sentinel/Registry URLs)")
    {
        Add(new IdentityUrlOption());
        Add(new SentinelUrlOption());
        Add(new SentinelCaFingerprintOption());
        Add(new RegistryUrlOption());
    }

    /// <summary>
    /// A null or whitespace option counts as not given, so this command can set a field but never
    /// clear one; given values are trimmed before they are stored.
    /// </summary>
    protected override Task ExecuteAsync()
    {
        var service = GetRequiredService<ICliConfigService>();
        var config = service.Load();
        var identityUrl = GetValue<string, IdentityUrlOption>();
        var sentinelUrl = GetValue<string, SentinelUrlOption>();
        var sentinelCaFingerprint = GetValue<string, SentinelCaFingerprintOption>();
        var registryUrl = GetValue<string, RegistryUrlOption>();
        // Tracks whether any field changed, so Save runs at most once and not at all when every
        // option was blank.
        bool updated = false;

        if (!string.IsNullOrWhiteSpace(identityUrl))
        {
            config.IdentityUrl = identityUrl.Trim();
            updated = true;
        }

        if (!string.IsNullOrWhiteSpace(sentinelUrl))
        {
            config.SentinelUrl = sentinelUrl.Trim();
            updated = true;
        }

        if (!string.IsNullOrWhiteSpace(sentinelCaFingerprint))
        {
            // The length is checked on the normalized form, so any characters Normalize removes do
            // not count; a SHA-256 digest is 32 bytes, which is 64 hex characters.
            var fingerprint = CaFingerprint.Normalize(sentinelCaFingerprint);
            if (fingerprint.Length != 64)
                throw new UserErrorException("A root fingerprint is 64 hex characters (SHA-256).");
            config.SentinelCaFingerprint = fingerprint;
            updated = true;
        }

        if (!string.IsNullOrWhiteSpace(registryUrl))
        {
            config.RegistryUrl = registryUrl.Trim();
            updated = true;
        }

        if (updated)
        {
            service.Save(config);
            LogMessage.AsSuccess("Configuration updated.");
        }

        // The current values are printed whether or not anything was saved, and a null field shows
        // as (not set).
        LogMessage.AsInfo($"  Identity URL: {config.IdentityUrl ?? "(not set)"}");
        LogMessage.AsInfo($"  Sentinel URL: {config.SentinelUrl ?? "(not set)"}");
        LogMessage.AsInfo($"  Sentinel CA root: {config.SentinelCaFingerprint ?? "(not set)"}");
        LogMessage.AsInfo($"  Registry URL: {config.RegistryUrl ?? "(not set)"}");
        return Task.CompletedTask;
    }
}

/// <summary>
/// <c>weltelio delete</c> - Deletes a resource.
/// </summary>
public class DeleteCommand : BaseCommand
{
    public DeleteCommand() : base("delete", "Delete a resource")
    {
        UseAutodiscoverCommands(typeof(Resources.ResourceDeleteCommand<,>));
    }
}

/// <summary>
/// <c>weltelio disable</c> - Disables a resource.
/// </summary>
public class DisableCommand : BaseCommand
{
    public DisableCommand() : base("disable", "Disable a resource")
    {
        Add(new DisableServiceCommand());
    }
}

/// <summary>
/// <c>weltelio enable</c> - Enables a resource.
/// </summary>
public class EnableCommand : BaseCommand
{
    public EnableCommand() : base("enable", "Enable a resource")
    {
        Add(new EnableServiceCommand());
    }
}

/// <summary>
/// <c>weltelio get</c> - Gets a resource.
/// </summary>
public class GetCommand : BaseCommand
{
    public GetCommand() : base("get", "Get a resource")
    {
        Add(new GetServiceCommand());
        Add(new GetLogsCommand());
        UseAutodiscoverCommands(typeof(Resources.ResourceGetCommand<>));
    }
}

/// <summary>
/// <c>weltelio install</c> - Installs a resource.
/// </summary>
public class InstallCommand : BaseCommand
{
    public InstallCommand() : base("install", "Install a resource")
    {
        UseAutodiscoverCommands(typeof(Resources.ResourceInstallCommand<,>));
    }
}

/// <summary>
/// <c>weltelio join</c> - Puts a service's Sentinel token in its configuration - Sentinel is
/// consulted first, under the root of the certificate it is expected to be signed by.
/// </summary>
public class JoinCommand : BaseCommand
{
    /// <summary>
    /// Name of a local service, matched case-insensitively both to the token's service name and to
    /// the services IServiceService reports.
    /// </summary>
    private readonly Argument<string> _service = new("service")
    {
        Description = "The service (as `new service` created it), e.g. mal-1",
    };

    private readonly Argument<string> _url = new("sentinel-url")
    {
        Description = "Sentinel's URL, e.g. https://sentinel.internal:5380",
    };

    private readonly Argument<string> _enrollment = new("enrollment")
    {
        Description = "The enrollment string `new token` printed (tai1....)",
    };

    /// <summary>
    /// With this flag the command stops after the Sentinel check and writes the YAML to the console
    /// instead of the service's file.
    /// </summary>
    private readonly Option<bool> _print = new("--print")
    {
        Description = "Only print the configuration, write nothing",
    };

    public JoinCommand() : base("join", "Enroll a service with Sentinel: check Sentinel, then write the token into that service's configuration")
    {
        Add(_service);
        Add(_url);
        Add(_enrollment);
        Add(_print);
    }

    protected override async Task ExecuteAsync()
    {
        var serviceName = ParseResult.GetValue(_service)!;
        var sentinelUrl = ParseResult.GetValue(_url)!.TrimEnd('/');
        var (token, fingerprint) = EnrollmentString.Parse(ParseResult.GetValue(_enrollment)!);
        var print = ParseResult.GetValue(_print);

        if (!Uri.TryCreate(sentinelUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            throw new UserErrorException("Sentinel's URL must be https://...: the token would cross the network readable otherwise.");

        // The token's first trip is over TLS pinned to the enrollment's root fingerprint.
        using var http = new HttpClient(PinnedRootHttpHandler.Create(() => fingerprint)) { Timeout = TimeSpan.FromSeconds(30) };

        // What is it? One GET, before anything is written.
        using var request = new HttpRequestMessage(HttpMethod.Get, sentinelUrl + "/api/tokens/self");
        // The token travels in the X-Api-Token header; Sentinel answers with the AccessToken
        // record that describes the token itself.
        request.Headers.Add("X-Api-Token", token);
        AccessToken self;
        // Only HttpRequestException is turned into a reachability message; the refusal and
        // empty-body exceptions thrown inside pass through unchanged.
        try
        {
            using var response = await http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new UserErrorException($"Sentinel refused the token ({(int)response.StatusCode}): expired (an enrollment token lives 1 hour), revoked, or for another Sentinel.");
            self = await response.Content.ReadFromJsonAsync<AccessToken>() ?? throw new SystemErrorException("Sentinel sent no answer.");
        }
        catch (HttpRequestException ex)
        {
            // The inner exception's message is preferred when there is one, and the fingerprint is
            // named so the user can see which root the connection was checked against.
            throw new UserErrorException($"Couldn't reach Sentinel at {sentinelUrl} as the one of root {fingerprint}: {ex.InnerException?.Message ?? ex.Message}");
        }

        if (!self.IsServiceCategory)
            throw new UserErrorException($"This is a {self.Role} token, not a service's.");
        // A token with no ServiceName skips this match; otherwise MAL-1 and mal-1 count as the
        // same service.
        if (self.ServiceName != null && !string.Equals(self.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
            throw new UserErrorException($"This token is for service '{self.ServiceName}', not '{serviceName}'.");

        // These three keys are always written; host is added below only when the file's current
        // value needs replacing.
        var values = new Dictionary<string, string>
        {
            ["sentinel:url"] = sentinelUrl,
            ["sentinel:token"] = token,
            ["sentinel:caFingerprint"] = fingerprint,
        };

        // This path never looks up the service, so no host key is chosen and the output holds only
        // the three Sentinel keys.
        if (print)
        {
            LogMessage.AsInfo($"Sentinel checked against root {fingerprint}; the token is a {self.Role} token for {string.Join(", ", self.Hosts)}.");
            Console.WriteLine(YamlConfigEditor.Set(string.Empty, values));
            return;
        }

        // Where the service is. Not existing is the CLI's to arrange (`new service`), never this command's invention.
        var services = await GetRequiredService<IServiceService>().GetServicesAsync();
        var service = services.FirstOrDefault(s => string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new UserErrorException($"No service '{serviceName}' on this machine - create it first (`weltelio new service {serviceName} --module <module>`).");
        // The service's module must equal the token's RoleName, ignoring case, so a token cannot
        // be written into a service of a different module.
        if (!string.Equals(service.Module, self.RoleName, StringComparison.OrdinalIgnoreCase))
            throw new UserErrorException($"This is a {self.Role} token, but '{serviceName}' runs the module {service.Module}.");
        if (string.IsNullOrEmpty(service.ConfigPath))
            throw new SystemErrorException($"'{serviceName}' has no configuration file the CLI knows of.");

        // A configuration file that does not exist yet is treated as empty text, so Set builds the
        // YAML from the values alone.
        var existing = File.Exists(service.ConfigPath)
            ? await File.ReadAllTextAsync(service.ConfigPath)
            : string.Empty;

        // The service's host must be one of the token's hosts; otherwise the token's first host is written.
        var current = YamlConfigEditor.Get(existing, "host");
        // The stored host is lower-cased before the lookup while Hosts entries are compared as
        // they are; e.g. API.local is kept when Hosts holds api.local, and a missing host or one
        // outside the list becomes Hosts[0].
        if (current == null || !self.Hosts.Contains(current.ToLowerInvariant()))
            values["host"] = self.Hosts[0];

        // The file is written first and ownership is set after, since FixOwnershipAsync acts on
        // the file at ConfigPath.
        OwnerOnlyFile.WriteAllText(service.ConfigPath, YamlConfigEditor.Set(existing, values));
        await GetRequiredService<IStorageService>().FixOwnershipAsync(service.ConfigPath, "weltelio:weltelio");

        // Only the first 16 characters of the fingerprint are shown here; the full value is in the
        // file.
        LogMessage.AsSuccess($"'{serviceName}' enrolled with Sentinel at {sentinelUrl} (root {fingerprint[..16]}...).");
        LogMessage.AsInfo($"  Its token: {self.Role}, hosts {string.Join(", ", self.Hosts)}; it registers on its next start (`weltelio restart service {serviceName}`) - within the hour.");
    }
}

/// <summary>
/// <c>weltelio new</c> - Creates a new resource.
/// </summary>
public class NewCommand : BaseCommand
{
    public NewCommand() : base("new", "Create a new resource")
    {
        UseAutodiscoverCommands(typeof(Resources.ResourceCreateCommand<,>));
    }
}

/// <summary>
/// <c>weltelio restart</c> - Restarts a resource.
/// </summary>
public class RestartCommand : BaseCommand
{
    public RestartCommand() : base("restart", "Restart a resource")
    {
        Add(new RestartServiceCommand());
    }
}

/// <summary>
/// <c>weltelio revoke</c> - Revokes what was issued to a resource.
/// </summary>
public class RevokeCommand : BaseCommand
{
    public RevokeCommand() : base("revoke", "Revoke a service's tokens and registration")
    {
        Add(new Revoke.RevokeServiceCommand());
    }
}

/// <summary>
/// <c>weltelio start</c> - Starts a resource.
/// </summary>
public class StartCommand : BaseCommand
{
    public StartCommand() : base("start", "Start a resource")
    {
        Add(new StartServiceCommand());
    }
}

/// <summary>
/// <c>weltelio stop</c> - Stops a resource.
/// </summary>
public class StopCommand : BaseCommand
{
    public StopCommand() : base("stop", "Stop a resource")
    {
        Add(new StopServiceCommand());
    }
}

/// <summary>
/// <c>weltelio tool</c> - WelteLio tooling commands.
/// </summary>
public class ToolCommand : BaseCommand
{
    public ToolCommand() : base("tool", "WelteLio tooling commands")
    {
        Add(new Commands.Tool.FixPermissionsCommand());
        Add(new Commands.Tool.InstallDockerCommand());
        Add(new Commands.Tool.HardenCommand());
    }
}

/// <summary>
/// <c>weltelio update</c> - Updates a resource.
/// </summary>
public class UpdateCommand : BaseCommand
{
    public UpdateCommand() : base("update", "Update a resource")
    {
        UseAutodiscoverCommands(typeof(Resources.ResourceUpdateCommand<,>));
        Add(new Update.CliCommand());
    }
}
