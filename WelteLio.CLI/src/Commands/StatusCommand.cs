/*
 * Builds a snapshot of how this host is set up for WelteLio and prints it, either as JSON or as
 * readable sections. ExecuteAsync calls CollectAsync, which reads the CLI configuration, the
 * host's services, the local Sentinel setup stage, the hardening record and the `.internal` name
 * resolution. From these it derives a list of suggested next commands and puts everything into one
 * HostStatus record. When `--check` is given, ReachAsync also probes Sentinel and Identity at the
 * addresses found in the services' own configuration files. Read failures mostly fall back to
 * empty or null values, so a partly broken host still gets a report.
 */
using System.CommandLine;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Sentinel;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Http;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.CLI.Commands;

public class StatusCommand : BaseCommand
{
    /// <summary>
    /// Each reachability probe gets 5 seconds; the request that lists Identities through Sentinel
    /// gets twice that, 10 seconds.
    /// </summary>
    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(5);

    private readonly Option<bool> _check;

    public StatusCommand() : base("status", "What is set up on this host, and what comes next")
    {
        // A flag option that defaults to false, so without it CollectAsync leaves Reach null and
        // makes no network checks.
        _check = new Option<bool>("--check")
        {
            Description = "Also contact Sentinel and Identity, as this host's services know them: which it reaches, and at which address"
        };
        Add(new OutputOption());
        Add(_check);
    }

    protected override async Task ExecuteAsync()
    {
        // Everything is gathered before any output, so the JSON and the printed report come from
        // the same HostStatus.
        HostStatus status = await CollectAsync();

        if (JsonOutput)
        {
            WriteJson(status);
            return;
        }

        Print(status);
    }
    
    private async Task<HostStatus> CollectAsync()
    {
        // The ecosystem folder is `.weltelio` in the user's profile; only the existence of its
        // identity token file is checked below.
        CliConfig config = GetRequiredService<ICliConfigService>().Load();
        IStorageService storage = GetRequiredService<IStorageService>();
        string ecosystem = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio");

        // Services start as an empty list, so the Runner check, the suggestions and ReachAsync
        // still work when listing fails; the message is kept for Print to show instead.
        IReadOnlyList<ServiceStatus> services = [];
        string? servicesError = null;
        try
        {
            IReadOnlyList<Service> all = await GetRequiredService<IServiceService>().GetServicesAsync();
            services = all.Select(s => new ServiceStatus(s.Name, s.Module, s.IsActive, s.IsEnabled)
            {
                ConfigPath = s.ConfigPath
            }).ToList();
        }
        catch (Exception ex)
        {
            servicesError = ex.Message;
        }

        // The setup file is only loaded once the stage is past NotStarted; otherwise sentinelSetup
        // stays null.
        SentinelSetup.Stage sentinel = SentinelSetup.StageOf(storage);
        SentinelSetup? sentinelSetup = sentinel == SentinelSetup.Stage.NotStarted
            ? null
            : SentinelSetup.Load(storage);

        HardeningRecord? hardening = ReadHardeningRecord();
        // A Runner running beside the ecosystem's services could read their configuration and tokens
        IReadOnlyList<string> besideRunner = RunnerPlacement.EcosystemBesideRunner(services.Select(s => (s.Name, s.Module)));

        // Suggestions are added in a fixed order, and Print lists them in that order.
        List<string> next = [];
        if (besideRunner.Count > 0)
        {
            // Every Runner service is named in one delete suggestion; for example, two Runner
            // services `r1` and `r2` give `weltelio service delete r1 / r2`.
            next.Add("move the Runner to a host WelteLio looks after: weltelio service delete " +
                     string.Join(" / ", services.Where(s => RunnerPlacement.IsRunner(s.Module)).Select(s => s.Name)));
        }
        if (config.RegistryUrl == null)
        {
            next.Add("weltelio registry init --upstream <url> --upstream-token <token>   (or: registry use <url> --token <token>)");
        }
        if (sentinel == SentinelSetup.Stage.NotStarted)
        {
            // Sentinel init is only suggested when a service named exactly "registry" runs here
            // and the CLI has no Sentinel URL.
            if (services.Any(s => s.Name == "registry") && config.SentinelUrl == null)
                next.Add("weltelio sentinel init --host sentinel.internal --bind <private ip>:5385");
        }
        if (sentinel == SentinelSetup.Stage.AwaitingIntermediate)
        {
            // Each domain derived from the setup's hosts becomes a `--domain` argument; if no
            // setup loaded, the command ends with no domains.
            next.Add("on the admin machine: weltelio ca sign sentinel-intermediate.csr --bundle root-bundle.json " +
                     string.Join(" ", SentinelInitCommand.DomainsOf(sentinelSetup?.Hosts ?? [])
                         .Select(d => "--domain " + d)));
            next.Add("then here: weltelio sentinel activate intermediate-bundle.json");
        }
        if (hardening is null)
            next.Add("weltelio host harden   (shows what it would change; --apply applies it)");
        InternalNames names = ReadInternalNames();
        // Asking systemd-resolved only makes sense on Linux, and only when a Sentinel is
        // configured as DNS server.
        if (names.Sentinels.Count > 0 && OperatingSystem.IsLinux())
        {
            InternalNames withEverything = names with { EverythingToSentinel = await EverythingToSentinelAsync() };
            names = withEverything;
        }
        // The DNS suggestion needs no Sentinel configured yet, at least one service and at least
        // one private interface address.
        if (names.Sentinels.Count == 0 && services.Count > 0 && HostNetwork.PrivateAddresses(HostNetwork.InterfaceAddresses()).Count > 0)
            next.Add("weltelio host dns <sentinel's private address>   (.internal through Sentinel)");

        HostStatus status = new(
            config.RegistryUrl,
            config.SentinelUrl,
            config.IdentityUrl,
            File.Exists(Path.Combine(ecosystem, "identity-access-token")),
            services,
            servicesError,
            sentinel,
            sentinelSetup,
            hardening,
            names,
            next)
        {
            // Reach stays null without `--check`, which Print treats differently from an empty
            // list: null skips the section, empty reports that no Sentinel is known.
            BesideRunner = besideRunner,
            Reach = ParseResult.GetValue(_check)
                ? await ReachAsync(services, config.SentinelUrl, config.IdentityUrl)
                : null
        };

        return status;
    }

    /// <summary>
    /// Where the services on this host actually reach Identity and Sentinel - not where
    /// the CLI does, which is not always the same network. Every <c>sentinel:url</c> any
    /// of the services has, then the address Sentinel announces of each Identity it lists,
    /// then the CLI's own for what neither says.
    /// </summary>
    private static async Task<IReadOnlyList<HostReachResult>> ReachAsync(
        IReadOnlyList<ServiceStatus> services, string? cliSentinelUrl, string? cliIdentityUrl)
    {
        List<HostReachResult> results = [];
        List<(string Url, string? Token, string? Fingerprint)> sentinels = [];
        // Only services with a known config path can say where they find Sentinel.
        foreach (ServiceStatus service in services.Where(s => s.ConfigPath is not null))
        {
            string content;
            try
            {
                // A missing file becomes empty text, so the lookup below finds no URL and the
                // service is passed over.
                content = File.Exists(service.ConfigPath)
                    ? await File.ReadAllTextAsync(service.ConfigPath!)
                    : "";
            }
            catch (UnauthorizedAccessException)
            {
                // An unreadable config is still reported, as a Sentinel result that was not
                // reached, so the user learns to rerun as root.
                results.Add(new HostReachResult("Sentinel", service.ConfigPath!, null, [],
                    service.Name + "'s configuration can't be read: run as root"));
                continue;
            }

            string? url = YamlConfigEditor.Get(content, "sentinel:url");
            if (!string.IsNullOrEmpty(url) && sentinels.All(s => s.Url != url.TrimEnd('/')))
                sentinels.Add((url.TrimEnd('/'),
                    YamlConfigEditor.Get(content, "sentinel:token"),
                    YamlConfigEditor.Get(content, "sentinel:caFingerprint")));
        }
        // The CLI's own Sentinel is a fallback only; with no token it is probed but never asked
        // for Identities.
        if (sentinels.Count == 0 && cliSentinelUrl is not null)
            sentinels.Add((cliSentinelUrl.TrimEnd('/'), null, null));

        // what each Sentinel lists
        foreach ((string url, string? token, string? fingerprint) in sentinels)
        {
            // Identities are only asked for from a Sentinel that answered and for which a token is
            // known.
            HostReachResult sentinel = await HostReach.CheckAsync("Sentinel", url, CheckTimeout);
            results.Add(sentinel);
            if (!sentinel.Reached || token is null)
                continue;

            List<ServiceInfo> known;
            try
            {
                using HttpClient http = new(PinnedRootHttpHandler.Create(() => fingerprint)) { Timeout = CheckTimeout * 2 };

                using HttpRequestMessage request = new(HttpMethod.Get, $"{url}/api/services?type={ServiceType.Identity}");
                // The token comes from the service's `sentinel:token`, so the request is made as
                // that service would make it.
                request.Headers.Add("X-Api-Token", token);
                using HttpResponseMessage response = await http.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    // As this entry's name starts with "Identity", it also keeps the CLI's own
                    // Identity address from being checked at the end.
                    results.Add(new HostReachResult("Identity", url, null, [],
                        $"Sentinel didn't list it ({(int)response.StatusCode})"));
                    continue;
                }

                // A null JSON body counts as an empty list, which leads to the "no Identity
                // online" result.
                known = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>() ?? [];
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
            {
                results.Add(new HostReachResult("Identity", url, null, [],
                    "Sentinel couldn't be asked: " + (ex.InnerException?.Message ?? ex.Message)));
                continue;
            }

            // Of the Identities marked online, the one seen most recently is chosen; older ones
            // are not checked.
            ServiceInfo? identity = known.Where(s => s.IsOnline).OrderByDescending(s => s.LastSeen).FirstOrDefault();
            if (identity is null)
            {
                results.Add(new HostReachResult("Identity", url, null, [], "Sentinel lists no Identity online"));
                continue;
            }

            // The internal endpoint is checked before the public one, and each that exists gets
            // its own result.
            foreach (string endpoint in new[] { "http-internal", "http" })
            {
                string? address = identity.GetEndpoint(endpoint);
                if (address is not null)
                    results.Add(await HostReach.CheckAsync($"Identity ({endpoint})", address, CheckTimeout));
            }
        }

        // what neither says - the address the CLI has
        if (!results.Any(r => r.Name.StartsWith("Identity", StringComparison.Ordinal)) && cliIdentityUrl is not null)
            results.Add(await HostReach.CheckAsync("Identity (the CLI's)", cliIdentityUrl, CheckTimeout));

        // Results keep the order in which they were added: per Sentinel its own probe, then its
        // Identity results, then the CLI fallback.
        return results;
    }
        
    /// <summary>
    /// Writes fixed sections in order: CLI addresses, services, reachability (only with `--check`),
    /// local Sentinel, hardening, `.internal` names, next steps.
    /// </summary>
    private static void Print(HostStatus status)
    {
        LogMessage.AsInfo("CLI");
        LogMessage.AsInfo("  Registry:  " + (status.RegistryUrl ?? "(none)"));
        LogMessage.AsInfo("  Sentinel:  " + (status.SentinelUrl ?? "(none)"));
        LogMessage.AsInfo("  Identity:  " + (status.IdentityUrl ?? "(none)") +
                          (status.SignedIn ? " - signed in" : ""));

        LogMessage.AsInfo("Services");
        // With a listing error the services list is empty, so the loop below prints nothing and
        // only the warning appears.
        if (status.ServicesError != null)
            LogMessage.AsWarning("  The services of this host can't be read: " + status.ServicesError);
        else if (status.Services.Count == 0)
            LogMessage.AsInfo("  (none)");
        foreach (ServiceStatus service in status.Services)
        {
            // Name and module are left-aligned in columns 20 and 12 characters wide.
            LogMessage.AsInfo($"  {service.Name,-20} {service.Module,-12} {(service.Running ? "running" : "stopped")}" +
                              (service.AtBoot ? "" : ", not at boot"));
        }
        if (status.BesideRunner.Count > 0)
            LogMessage.AsWarning("  A Runner runs beside the ecosystem's services (" + string.Join(", ", status.BesideRunner) +
                                 "): the commands it runs could read their configuration and tokens - " +
                                 "a Runner belongs on a host WelteLio looks after, e.g. a k8s node");

        if (status.Reach is not null)
        {
            LogMessage.AsInfo("Reached from here (--check)");
            if (status.Reach.Count == 0)
                LogMessage.AsInfo("  no Sentinel is known here (no service has sentinel:url, the CLI none)");
            foreach (HostReachResult result in status.Reach)
            {
                // Results that were not reached are written as warnings so they stand out.
                if (result.Reached)
                    LogMessage.AsInfo("  " + result.Describe());
                else
                    LogMessage.AsWarning("  " + result.Describe());
            }
        }

        LogMessage.AsInfo("Sentinel on this host");
        // Every stage other than the two named ones is reported as active.
        LogMessage.AsInfo(status.Sentinel switch
        {
            SentinelSetup.Stage.NotStarted => "  not set up",
            SentinelSetup.Stage.AwaitingIntermediate => "  CSR made, waiting for the signed intermediate" +
                                                        (status.SentinelSetup is { } setup
                                                            ? " - listens on " + setup.Bind + " as " + string.Join(", ", setup.Hosts)
                                                            : ""),
            _ => "  active"
        });

        LogMessage.AsInfo("Hardening");
        HardeningRecord? hardening = status.Hardening;
        // AppliedAt is formatted as year-month-day and hours:minutes.
        LogMessage.AsInfo(hardening is null
            ? "  not applied"
            : $"  profile {hardening.ProfileVersion}, applied {hardening.AppliedAt:yyyy-MM-dd HH:mm}");

        LogMessage.AsInfo("Names (.internal)");
        // A configured Sentinel takes precedence here; the hosts file is only mentioned when no
        // Sentinel is configured.
        if (status.Names.Sentinels.Count > 0)
            LogMessage.AsInfo($"  through Sentinel at {string.Join(", ", status.Names.Sentinels)} " +
                              "(systemd-resolved, /etc/systemd/resolved.conf.d/weltelio.conf)");
        else
            LogMessage.AsInfo(status.Names.HostsFileEntries.Count > 0 ? "  through /etc/hosts only" : "  not resolved here");
        if (status.Names.EverythingToSentinel)
            LogMessage.AsWarning("  No link has DNS servers of its own: systemd-resolved sends every name to " +
                                 "Sentinel, which refuses all but .internal. Give the default route's link its servers - " +
                                 "`systemctl restart weltelio-dns-links.service` where `host dns` set resolved up, " +
                                 "the network configuration's nameservers elsewhere - and look at `resolvectl dns`.");
        // Hosts file entries are only warned about when a Sentinel is also configured, because
        // only then do the two compete.
        if (status.Names.HostsFileEntries.Count > 0 && status.Names.Sentinels.Count > 0)
            LogMessage.AsWarning($"  {status.Names.HostsFileEntries.Count} line(s) in /etc/hosts name .internal hosts " +
                                 "and win over Sentinel's answers");

        // An empty Next list is the sign that setup is complete.
        LogMessage.AsInfo(status.Next.Count == 0 ? "Nothing left to set up." : "Next");
        foreach (string step in status.Next)
            LogMessage.AsInfo("  " + step);
    }
    
    /// <summary>
    /// Any failure while asking resolved is reported as false, so no warning is shown.
    /// </summary>
    private static async Task<bool> EverythingToSentinelAsync()
    {
        try
        {
            return await new InternalDnsSetup(new SystemDnsHost(), null).EverythingToSentinelAsync();
        }
        catch (Exception)
        {
            return false;     // resolved isn't there to ask
        }
    }
        
    /// <summary>
    /// Reads the resolved drop-in and `/etc/hosts`; a missing file is passed on as null, and any
    /// exception gives empty lists, which reads as "not resolved here".
    /// </summary>
    private static InternalNames ReadInternalNames()
    {
        try
        {
            const string Path = "/etc/systemd/resolved.conf.d/weltelio.conf";
            string? conf = File.Exists(Path) ? File.ReadAllText(Path) : null;
            string? hosts = File.Exists("/etc/hosts") ? File.ReadAllText("/etc/hosts") : null;
            return new InternalNames(
                InternalDns.Sentinels(conf).Select(a => a.ToString()).ToList(),
                InternalDns.HostsFileEntries(hosts));
        }
        catch (Exception)
        {
            return new InternalNames([], []);
        }
    }
    
    /// <summary>
    /// A missing file, unreadable JSON or an exception all give null, which makes CollectAsync
    /// suggest `host harden`.
    /// </summary>
    private static HardeningRecord? ReadHardeningRecord()
    {
        try
        {
            const string Path = "/etc/weltelio/hardening.json";
            return File.Exists(Path) ? JsonSerializer.Deserialize<HardeningRecord>(File.ReadAllText(Path)) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
        
    public sealed record HostStatus(
        string? RegistryUrl,
        string? SentinelUrl,
        string? IdentityUrl,
        bool SignedIn,
        IReadOnlyList<ServiceStatus> Services,
        string? ServicesError,
        SentinelSetup.Stage Sentinel,
        SentinelSetup? SentinelSetup,
        HardeningRecord? Hardening,
        InternalNames Names,
        IReadOnlyList<string> Next)
    {
        /// <summary>
        /// Defaults to empty so a status built without the Runner check still has a list to count.
        /// </summary>
        public IReadOnlyList<string> BesideRunner { get; init; } = [];
        public IReadOnlyList<HostReachResult>? Reach { get; init; }
    }
        
    public sealed record ServiceStatus(string Name, string Module, bool Running, bool AtBoot)
    {
        /// <summary>
        /// Kept out of JSON output; it is only needed inside the command to find each service's
        /// configuration for ReachAsync.
        /// </summary>
        [JsonIgnore] public string? ConfigPath { get; init; }
    }
        
    /// <summary>What local names resolve through.</summary>
    public sealed record InternalNames(IReadOnlyList<string> Sentinels, IReadOnlyList<string> HostsFileEntries)
    {
        /// <summary>
        /// Set only after asking systemd-resolved on Linux with a Sentinel configured; false
        /// everywhere else.
        /// </summary>
        public bool EverythingToSentinel { get; init; }
    }
}
