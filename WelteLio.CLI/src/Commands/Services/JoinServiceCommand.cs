using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Http;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Models.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// Enroll a service running on this machine with Sentinel: check the
/// enrollment string against Sentinel, then write the token, Sentinel's URL, its
/// host name and its root's fingerprint into that service's configuration.
///
/// The service picks the token up at its next start (<c>service restart</c>), which
/// registers it with Sentinel within the hour.
/// </summary>
public class JoinServiceCommand : BaseCommand
{
    private readonly System.CommandLine.Argument<string> _service;
    private readonly System.CommandLine.Argument<string> _url;
    private readonly System.CommandLine.Argument<string> _enrollment;
    private readonly System.CommandLine.Option<bool> _print;
    private readonly System.CommandLine.Option<bool> _noDns;

    public JoinServiceCommand() : base("join",
        "Enroll a service with Sentinel: check Sentinel, then write the token into that service's configuration")
    {
        _service = new System.CommandLine.Argument<string>("service")
        {
            Description = "The service (as `service create` made it), e.g. mal-1"
        };

        _url = new System.CommandLine.Argument<string>("sentinel-url")
        {
            Description = "Sentinel's URL, e.g. https://sentinel.internal:5380"
        };

        _enrollment = new System.CommandLine.Argument<string>("enrollment")
        {
            Description = "The enrollment string `sentinel token create` printed (tai1....)"
        };

        _print = new System.CommandLine.Option<bool>("--print")
        {
            Description = "Only print the configuration, write nothing"
        };

        _noDns = new System.CommandLine.Option<bool>("--no-dns")
        {
            Description = "Leave .internal names as they are (no `host dns` with this Sentinel's address)"
        };

        Add(_service);
        Add(_url);
        Add(_enrollment);
        Add(_print);
        Add(_noDns);
    }

    protected override async Task ExecuteAsync()
    {
        var serviceName = ParseResult.GetValue(_service)!;
        // The trailing slash is stripped so appending "/api/tokens/self" never yields a double
        // slash, and so the URL written to the configuration has one spelling.
        var sentinelUrl = ParseResult.GetValue(_url)!.TrimEnd('/');
        var (token, fingerprint, maintenanceRoot) =
            EnrollmentString.ParseFull(ParseResult.GetValue(_enrollment)!);
        var print = ParseResult.GetValue(_print);

        // Only https is accepted: the token goes out in a header on the very next request.
        if (!Uri.TryCreate(sentinelUrl, UriKind.Absolute, out var sentinelUri)
            || sentinelUri.Scheme != Uri.UriSchemeHttps)
        {
            throw new UserErrorException("Sentinel's URL must be https://...: the token would " +
                "cross the network readable otherwise.");
        }

        // The handler pins Sentinel's root to the fingerprint from the enrollment string, so a
        // server with another root fails the request as an HttpRequestException, reported below as
        // unreachable.
        using var http = new HttpClient(PinnedRootHttpHandler.Create(() => fingerprint))
        { Timeout = TimeSpan.FromSeconds(30) };

        AccessToken self;
        using (var request = new HttpRequestMessage(HttpMethod.Get, sentinelUrl + "/api/tokens/self"))
        {
            // The token checks itself: Sentinel answers /api/tokens/self only for a token it
            // accepts.
            request.Headers.Add("X-Api-Token", token);

            try
            {
                using var response = await http.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    throw new UserErrorException($"Sentinel refused the token ({(int)response.StatusCode}): " +
                        "expired (an enrollment token lives 1 hour), revoked, or for another Sentinel.");
                }

                self = await response.Content.ReadFromJsonAsync<AccessToken>() ??
                    throw new SystemErrorException("Sentinel sent no answer.");
            }
            catch (HttpRequestException e)
            {
                throw new UserErrorException($"Couldn't reach Sentinel at {sentinelUrl} as the one of root {fingerprint}: " +
                    $"{e.InnerException?.Message ?? e.Message}");
            }
        }

        // The token has to be this service's - a Code service carrying an
        // MCP token (or the other way round) would register its keys under
        // a category its callers never trust.
        if (!self.IsServiceCategory)
        {
            throw new UserErrorException($"This is a {self.Role} token, not a service's.");
        }

        // A token with no service name passes for any service; one with a name must match, case
        // aside.
        if (self.ServiceName != null && !string.Equals(self.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
        {
            throw new UserErrorException($"This token is for service '{self.ServiceName}', not '{serviceName}'.");
        }

        var values = new Dictionary<string, string>
        {
            ["sentinel:url"] = sentinelUrl,
            ["sentinel:token"] = token,
            ["sentinel:caFingerprint"] = fingerprint
        };

        // A Warden's maintenance root, where its token carries one.
        if (maintenanceRoot != null && string.Equals(self.RoleName, "warden", StringComparison.OrdinalIgnoreCase))
        {
            values["warden:maintenanceRoot"] = maintenanceRoot;
        }

        // --print stops before the service lookup and any write, so it works on a machine where
        // the service does not exist yet; the YAML is built from an empty document.
        if (print)
        {
            LogMessage.AsInfo($"Sentinel checked against root {fingerprint}; the token is a " +
                $"{self.Role} token for {string.Join(", ", self.Hosts)}.");
            Console.WriteLine(YamlConfigEditor.Set(string.Empty, values));
            return;
        }

        var services = await GetRequiredService<IServiceService>().GetServicesAsync();
        var record = services.FirstOrDefault(s => string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new UserErrorException($"No service '{serviceName}' on this machine - create it first " +
                $"(`weltelio service create {serviceName} --module <module>`).");

        // The token's role must equal the installed module, so an MCP token cannot be written into
        // a Code service's configuration.
        if (!string.Equals(record.Module, self.RoleName, StringComparison.OrdinalIgnoreCase))
        {
            throw new UserErrorException($"This is a {self.Role} token, but '{serviceName}' runs the module {record.Module}.");
        }

        if (string.IsNullOrEmpty(record.ConfigPath))
        {
            throw new SystemErrorException($"'{serviceName}' has no configuration file the CLI knows of.");
        }

        // The configuration may not exist yet (the first enrollment creates it).
        var yaml = File.Exists(record.ConfigPath)
            ? await File.ReadAllTextAsync(record.ConfigPath)
            : string.Empty;

        // This host is outside the private network when Sentinel's name has no private
        // address from here and none of its interfaces has a private address either.
        var interfaces = HostNetwork.InterfaceAddresses();
        var sentinelPrivate = await InternalDns.SentinelAddressAsync(sentinelUri.Host);
        // Both conditions must hold: a private interface address alone keeps the host inside even
        // if Sentinel's name resolves only publicly.
        var outside = sentinelPrivate == null && HostNetwork.PrivateAddresses(interfaces).Count == 0;

        // The host keeps the name it has where the token lists it; otherwise it
        // takes the token's first host. Out here a .internal name is replaced by
        // the token's public one, where it has one.
        var current = YamlConfigEditor.Get(yaml, "host")?.ToLowerInvariant();
        // The host is rewritten when it is missing, not in the token's list, or internal while
        // outside with a public name available; the comparison is lowercase against the token's
        // list.
        if (current == null || !self.Hosts.Contains(current) ||
            (outside && IsInternal(current) && PublicHost(self.Hosts) != null))
        {
            // Outside with no public name in the token, the first host is taken anyway, internal
            // or not; ExplainOutside then warns about it.
            values["host"] = (outside ? PublicHost(self.Hosts) : null) ?? self.Hosts[0];
        }

        // What it serves on, for Sentinel's graph - unless the configuration names one already.
        string? publicAddress = null;
        // An existing sentinel:publicAddress is never overwritten.
        if (outside && !YamlConfigEditor.Has(yaml, "sentinel:publicAddress"))
        {
            if (PublicAddressOf(interfaces.Select(a => a.Address)) is { } address)
            {
                publicAddress = values["sentinel:publicAddress"] = address.ToString();
            }
        }

        // The configuration is written before ownership is fixed and before DNS, so a later
        // failure leaves the enrollment itself in place.
        OwnerOnlyFile.WriteAllText(record.ConfigPath, YamlConfigEditor.Set(yaml, values));

        // The CLI may run as root, the configuration belongs to the service
        // user: a root-owned file there would lock the service out of its own
        // configuration at its next start.
        await GetRequiredService<IStorageService>().FixConfigOwnershipAsync(record.ConfigPath);

        // The host's storage layout is made where it is missing.
        if (OperatingSystem.IsLinux())
        {
            foreach (var item in await StorageLayout.EnsureAsync(warn: LogMessage.AsWarning))
            {
                LogMessage.AsInfo(item);
            }
        }

        // The fingerprint is shortened to its first 16 characters; a shorter fingerprint would
        // throw here.
        LogMessage.AsSuccess($"'{serviceName}' enrolled with Sentinel at {sentinelUrl} (root {fingerprint[..16]}...).");
        LogMessage.AsInfo($"  Its token: {self.Role}, hosts {string.Join(", ", self.Hosts)}; it registers on its " +
            $"next start (`weltelio service restart {serviceName}`) - within the hour.");

        // Outside, DNS is skipped whatever --no-dns says.
        if (outside)
        {
            // Out here Sentinel's DNS does not answer: the .internal names are not set up,
            // and what remains to be done is explained instead.
            ExplainOutside(serviceName, record.Module, self.Hosts, yaml, publicAddress);
            return;
        }

        if (!ParseResult.GetValue(_noDns))
        {
            await SetUpDnsAsync(sentinelUri.Host);
        }
    }

    /// <summary>
    /// The public half of a join: what remains to be done when Sentinel's name does
    /// not answer privately.
    /// </summary>
    /// <remarks>
    /// Called after the configuration is written, so the lines are about what remains:
    /// a public token to re-create (a .internal-only one is named as the problem), a
    /// host with no routable address of its own to serve on (<paramref name="publicAddress"/>
    /// is null - sentinel:publicAddress has to be the one MCP and Code reach it at), and,
    /// for a Runner's gRPC port, the line that keeps scanners out while mTLS stays the gate.
    /// </remarks>
    private static void ExplainOutside(
        string serviceName, string module, IReadOnlyList<string> hosts, string? yaml, string? publicAddress)
    {
        LogMessage.AsInfo("  Sentinel is reached at a public address only: this host is outside the private network.");
        LogMessage.AsInfo("  .internal names: not set up (as with --no-dns) - Sentinel's DNS answers on the private network only, and a service out here reaches the ecosystem by its public names.");

        // A null public host means every token host is internal or a single label.
        if (PublicHost(hosts) == null)
        {
            LogMessage.AsWarning($"  The token names only .internal hosts ({string.Join(", ", hosts)}): MCP and Code can't reach '{serviceName}' by " +
                "them from out here, nor would its certificate name what they connect to. Create its token with a public --host, e.g. " +
                "runner-<node>.bellemex.ai, and join again.");
        }

        if (publicAddress != null)
        {
            LogMessage.AsInfo("  sentinel:publicAddress set to " + publicAddress + ": what Sentinel lists for it, so MCP and Code reach it there.");
        }
        else if (!YamlConfigEditor.Has(yaml, "sentinel:publicAddress"))
        {
            LogMessage.AsWarning("  This host has no public address of its own (behind NAT?): set sentinel:publicAddress to the one MCP and Code " +
                "reach it at.");
        }

        if (RunnerPlacement.IsRunner(module) && !YamlConfigEditor.Has(yaml, "grpc:allowFrom"))
        {
            LogMessage.AsWarning("  Its gRPC port is open to everyone: set grpc:allowFrom to MCP's and Code's public addresses - mTLS stays the " +
                "gate, this keeps scanners off it - and `weltelio host harden` prints the rule for this host's firewall.");
        }
    }

    /// <summary>
    /// Whether a host name is internal - and therefore wrong for a host outside the
    /// private network: its .internal suffix, or a single label (no public zone has one).
    /// </summary>
    private static bool IsInternal(string host) =>
        host.EndsWith(".internal", StringComparison.OrdinalIgnoreCase) || !host.Contains('.');

    /// <summary>The first host of a token's list that is not internal - the name a host outside the private network enrolls under.</summary>
    public static string? PublicHost(IEnumerable<string> hosts) =>
        hosts.FirstOrDefault(h => !IsInternal(h));

    /// <summary>
    /// The address a host serves MCP and Code on - IPv4 preferred, IPv4-mapped
    /// IPv6 unwrapped; null where it has none (a host without a public reach).
    /// </summary>
    public static IPAddress? PublicAddressOf(IEnumerable<IPAddress> addresses)
    {
        // Mapped IPv6 addresses are unwrapped first so an IPv4 address reached as ::ffff:a.b.c.d
        // is tested and preferred as IPv4.
        var all = addresses
            .Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a)
            .Where(HostNetwork.IsPublic)
            .ToList();

        // The first public IPv4 wins; otherwise the first public IPv6; null when none is public.
        return all.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            ?? all.FirstOrDefault();
    }

    /// <summary>
    /// The resolver half of an enrollment: the internal names a service's configuration
    /// lists now resolve where that service runs - <c>host dns</c> with this
    /// Sentinel's private address.
    ///
    /// Best-effort, after the enrollment itself is in: without root, or where
    /// Sentinel has no private address from here, it only says what to run.
    /// </summary>
    private static async Task SetUpDnsAsync(string sentinelHost)
    {
        if (!OperatingSystem.IsLinux() || !Environment.IsPrivilegedProcess)
        {
            LogMessage.AsInfo($"  .internal names: run `weltelio host dns <sentinel's private address>` as root to " +
                $"resolve them through Sentinel (it sets systemd-resolved up first where resolvconf has the resolver).");
            return;
        }

        // Sentinel's private address, as its name resolves from here.
        var private_ = await InternalDns.SentinelAddressAsync(sentinelHost);
        if (private_ is not { } address)
        {
            LogMessage.AsWarning($"  .internal names: {sentinelHost} has no private address from here, and Sentinel's DNS answers on the " +
                "private network only - run `weltelio host dns <its private address>`.");
            return;
        }

        // The existing drop-in is read to learn which Sentinels are already configured; no file
        // means none.
        var resolved = File.Exists("/etc/systemd/resolved.conf.d/weltelio.conf")
            ? await File.ReadAllTextAsync("/etc/systemd/resolved.conf.d/weltelio.conf")
            : null;

        // This Sentinel is added to the DNS already configured, if not
        // already there - never replacing the others (another Sentinel, or
        // another resolver).
        var current = InternalDns.Sentinels(resolved);
        // Already listed: nothing is rewritten, so a repeated join leaves the resolver untouched.
        if (current.Contains(address))
        {
            return;
        }

        try
        {
            // The full list is passed, existing entries first, because ApplyAsync writes the whole
            // set and would otherwise drop the others.
            await WelteLio.CLI.Commands.Host.HostDnsCommand.ApplyAsync([.. current, address]);
        }
        catch (Exception e) when (e is UserErrorException or SystemErrorException or IOException or UnauthorizedAccessException)
        {
            LogMessage.AsWarning($"  .internal names stay as they were: {e.Message}");
        }
    }
}
