using System.Net;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <summary>
/// What <c>host dns</c> does.
/// </summary>
/// <remarks>
/// A Debian host's resolver is <c>resolvconf</c> with <c>ifupdown</c>, and
/// <c>systemd-resolved</c> is not installed, so a drop-in in
/// <c>/etc/systemd/resolved.conf.d/</c> does nothing. There
/// <see cref="SetUpResolvedAsync"/> installs it: every name goes to the
/// servers the link has used until now, <c>/etc/resolv.conf</c> becomes the
/// systemd stub, <c>weltelio-dns-links.service</c> gives the link its
/// servers on boot once resolved runs - ifupdown runs the hook before
/// resolved - and the hook <c>/etc/network/if-up.d/weltelio-dns</c>
/// redoes the servers on every link-up. Then the drop-in sends
/// <c>.internal</c> to Sentinel. Elsewhere the resolver there has to send
/// <c>.internal</c> to Sentinel and nothing else.
/// </remarks>
public sealed class InternalDnsSetup
{
    //// The managed files: readable by everyone, writable by root; the hook
    //// is executable too.
    private const UnixFileMode Readable = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
    private const UnixFileMode Executable = Readable | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;

    //// Where warnings and notes go.
    private readonly Action<DnsLog, string> _log;

    public const string EverythingToSentinelWarning = "No link has DNS servers of its own: systemd-resolved sends every name to Sentinel, which refuses all but .internal. Give the default route's link its servers - `systemctl restart weltelio-dns-links.service` where `host dns` set resolved up, the network configuration's nameservers elsewhere - and look at `resolvectl dns`.";

    /// <param name="host">What is executed or written here.</param>
    /// <param name="log">
    ///     Warnings and notes; the default writes them to the caller's console.
    ///     Errors travel as exceptions.
    /// </param>
    public InternalDnsSetup(IDnsHost host, Action<DnsLog, string>? log = null)
    {
        _host       = host;
        _log        = log ?? Write;
        PublicAttempts = 5;
        PublicRetryDelay = TimeSpan.FromSeconds(2);
    }
    private IDnsHost _host;
    //// Whether systemd-resolved runs.
    public async Task<bool> ResolvedRunsAsync()
        => await IsActiveAsync("systemd-resolved");

    /// <summary>
    /// The resolved setup these interfaces allow - the pure decision is
    /// <see cref="ResolvedSetup"/>'s.
    /// </summary>
    /// <exception cref="UserErrorException">It can't be done here; what to do instead.</exception>
    public async Task<ResolvedPlan> PlanAsync(IReadOnlyList<IPAddress> sentinels)
    {
        var active = new List<string>();
        foreach (var unit in ResolvedSetup.OtherResolvers)
        {
            if (await IsActiveAsync(unit))
                active.Add(unit);
        }

        var interfaces = new List<string>();
        var main = _host.ReadFile("/etc/network/interfaces");
        if (main != null)
            interfaces.Add(main);
        // Every file under interfaces.d counts, so a stanza there is seen as well as one in the
        // main file.
        interfaces.AddRange(_host.ReadDirectory("/etc/network/interfaces.d").Select(f => f.Item2));
        var stanzas = ResolvedSetup.Stanzas(interfaces);

        //// JSON, because defaults exist per address family (a routed
        //// server may have only the IPv6 one).
        var v4 = await _host.RunAsync("ip", ["-j", "route", "show", "default"]);
        var v6 = await _host.RunAsync("ip", ["-j", "-6", "route", "show", "default"]);
        var interfaceName = ResolvedSetup.DefaultRouteInterface(v4.StandardOutput, v6.StandardOutput);

        var facts = new ResolverFacts(
            _host.Exists("/etc/resolv.conf"),
            _host.LinkTarget("/etc/resolv.conf"),
            active,
            _host.Exists("/etc/network/interfaces") && ResolvedSetup.Ifup.Any(_host.Exists),
            stanzas,
            interfaceName);

        // A refusal stops here, before anything is read from resolv.conf or written anywhere.
        if (ResolvedSetup.Refusal(facts) is { } refusal)
            throw new UserErrorException(NotRunningMessage(sentinels, refusal));

        // Loopback, a stub and Sentinel's own addresses are dropped from the list, so an empty
        // result means nothing would answer names other than .internal.
        var servers = ResolvedSetup.UpstreamServers(_host.ReadFile("/etc/resolv.conf"), sentinels);
        if (servers.Count == 0)
            throw new UserErrorException(
                NotRunningMessage(
                    sentinels,
                    "/etc/resolv.conf lists no server to keep for everything but .internal (loopback, a stub and Sentinel's don't count)"
                )
            );

        // ResolvconfLink records whether resolv.conf was a symlink, which only changes the wording
        // in Describe.
        return new ResolvedPlan(
            interfaceName,
            servers,
            ResolvedSetup.IsDhcp(stanzas, interfaceName),
            facts.ResolvConfLink != null
        );
    }

    /// <summary>
    /// sentinels[0] is indexed directly, so the caller has to pass at least one address.
    /// </summary>
    private static string NotRunningMessage(IReadOnlyList<IPAddress> sentinels, string why)
        => $"systemd-resolved doesn't run on this host, and `host dns` sets it up only in place of resolvconf with ifupdown: {why}. " +
           $"Tell the resolver there is to send the domain internal to {string.Join(", ", sentinels)} and nothing else (dnsmasq: " +
           $"server=/internal/{sentinels[0]}; unbound: a stub-zone \"internal\" with stub-addr: {sentinels[0]}), or start systemd-resolved " +
           "and run this again.";

    /// <summary>
    /// The plan for the installation line, <c>dry-run</c> and ahead of any change.
    /// </summary>
    public IReadOnlyList<string> Describe(ResolvedPlan plan)
    {
        var lines = new List<string>
        {
            $"systemd-resolved doesn't run here: resolvconf has the resolver{(plan.ResolvconfLink ? "" : " (or a resolv.conf of its own)")}, " +
            $"ifupdown brings up {plan.Interface}. `host dns` sets systemd-resolved up first:",
            $"  - /etc/network/if-up.d/weltelio-dns: gives resolved {plan.Interface}'s servers {Join(plan.Servers)} (from /etc/resolv.conf) on every ifup",
            "  - apt-get install systemd-resolved - resolvconf goes, and with it its ifupdown and dhclient hooks",
            "  - weltelio-dns-links.service, enabled: runs the hook once resolved runs - at boot ifupdown runs it too early",
            "  - /etc/resolv.conf -> ../run/systemd/resolve/stub-resolv.conf; deb.debian.org must resolve before Sentinel's drop-in is written",
            $"  - if it doesn't: /etc/resolv.conf lists those servers itself, so the host keeps DNS"
        };
        if (plan.Dhcp)
            lines.Add($"  {DhcpNote(plan)}");
        return lines;
    }

    private static string DhcpNote(ResolvedPlan plan)
        => $"{plan.Interface} gets its IPv4 address by DHCP, but its servers are fixed in /etc/network/if-up.d/weltelio-dns as they are now - " +
           $"should DHCP hand out others, edit the hook (Hetzner's are fixed anycast addresses).";

    /// <summary>
    /// Installs systemd-resolved in resolvconf's place with the link's servers -
    /// or, when public names don't resolve through it, falls back to a static resolv.conf.
    /// </summary>
    public async Task SetUpResolvedAsync(ResolvedPlan plan)
    {
        //// The hook first, so the unit's very first run finds it.
        var hook = ResolvedSetup.RenderHook(plan.Interface, plan.Servers);
        // An unchanged hook is left alone; a file of the same name that this tool did not write is
        // copied aside before it is overwritten.
        var existing = _host.ReadFile("/etc/network/if-up.d/weltelio-dns");
        if (existing != hook)
        {
            if (existing != null && !ResolvedSetup.IsOwnHook(existing))
                _host.Copy("/etc/network/if-up.d/weltelio-dns", "/etc/network/if-up.d/weltelio-dns.weltelio-backup");
            _host.WriteFile("/etc/network/if-up.d/weltelio-dns", hook, Executable);
        }

        _log(DnsLog.Info, "Installing systemd-resolved ...");
        // Installing removes resolvconf and its hooks, so the hook above has to be in place
        // already; the 15-minute limit leaves room for a slow mirror.
        var install = await _host.RunAsync(
            "apt-get",
            ["-o", "Dpkg::Use-Pty=0", "install", "-y", "systemd-resolved"],
            HostProcess.Noninteractive,
            TimeSpan.FromMinutes(15)
        );
        if (!install.Success)
            throw new SystemErrorException(
                $"apt-get install systemd-resolved failed: {Tail(install.StandardError)}. Look at " +
                "`apt-get install systemd-resolved` " +
                "and whether resolvconf is still installed - /etc/network/if-up.d/weltelio-dns does nothing without resolvectl."
            );

        //// Started now, not only at the next boot.
        await _host.RunAsync("systemctl", ["enable", "--now", "systemd-resolved"], HostProcess.Noninteractive);

        // daemon-reload runs only when the unit text changed; enable and restart always run, so a
        // second pass repairs a disabled or failed unit.
        var unit = ResolvedSetup.RenderUnit(plan.Interface);
        if (_host.ReadFile("/etc/systemd/system/weltelio-dns-links.service") != unit)
        {
            _host.WriteFile("/etc/systemd/system/weltelio-dns-links.service", unit, Readable);
            await _host.RunAsync("systemctl", ["daemon-reload"], HostProcess.Noninteractive);
        }
        await _host.RunAsync("systemctl", ["enable", "weltelio-dns-links.service"], HostProcess.Noninteractive);
        var restart = await _host.RunAsync("systemctl", ["restart", "weltelio-dns-links.service"], HostProcess.Noninteractive);
        // A failed unit is only a warning: the hook has run on ifup and the public lookup below
        // decides success.
        if (!restart.Success)
            _log(DnsLog.Warning,
                $"  weltelio-dns-links.service failed for {plan.Interface}: {Tail(restart.StandardError)} " +
                "(`journalctl -u weltelio-dns-links.service`)");

        //// /etc/resolv.conf becomes the stub; what was there is set aside.
        if (!ResolvedSetup.IsStubLink(_host.LinkTarget("/etc/resolv.conf")))
        {
            // The stub link goes in before the public check, so that check goes through resolved
            // just as programs will afterwards.
            SetAside("/etc/resolv.conf");
            _host.Link("/etc/resolv.conf", "../run/systemd/resolve/stub-resolv.conf");
        }

        //// Public names have to resolve before anything else goes on.
        if (!await PublicNameResolvesAsync())
        {
            // The fallback always throws, so the drop-in is never written when public names fail.
            await FallBackAsync(plan);
            return;
        }

        _log(DnsLog.Success,
            $"systemd-resolved runs in resolvconf's place: {plan.Interface} asks {Join(plan.Servers)} for every name " +
            "(weltelio-dns-links.service gives them back at every boot, /etc/network/if-up.d/weltelio-dns on every ifup), deb.debian.org resolves.");
        if (plan.Dhcp)
            _log(DnsLog.Info, "  " + DhcpNote(plan));
    }

    //// Public names didn't resolve through resolved: /etc/resolv.conf lists
    //// the servers itself so the host keeps DNS, and the caller learns why
    //// Sentinel's drop-in is not written.
    private async Task FallBackAsync(ResolvedPlan plan)
    {
        // On the fallback path resolv.conf is usually the stub link made above, and since a backup
        // already exists it is just deleted.
        SetAside("/etc/resolv.conf");
        _host.WriteFile(
            "/etc/resolv.conf",
            ResolvedSetup.RenderStaticResolvConf(plan.Servers),
            Readable
        );

        // getent goes through the static resolv.conf, which shows whether the servers themselves
        // answer rather than resolved.
        var resolve = await _host.RunAsync("getent", ["ahosts", "deb.debian.org"]);
        throw new SystemErrorException(
            $"systemd-resolved is installed, but `resolvectl query deb.debian.org` found nothing through {plan.Interface}'s " +
            $"servers ({Join(plan.Servers)}). So that the host keeps DNS, /etc/resolv.conf now lists them itself " +
            "(what was there: /etc/resolv.conf.weltelio-backup); /etc/network/if-up.d/weltelio-dns and " +
            "weltelio-dns-links.service stay. " +
            (resolve.Success ? "deb.debian.org resolves that way. " : "Even so deb.debian.org doesn't resolve: look at the network and those servers. ") +
            "Sentinel's drop-in is not written. Look at " +
            $"`resolvectl status {plan.Interface}` and `journalctl -u systemd-resolved`; once " +
            "`resolvectl query deb.debian.org` answers, link " +
            "/etc/resolv.conf to ../run/systemd/resolve/stub-resolv.conf and run this again."
        );
    }

    /// <summary>
    /// Only the first original is kept: once the backup exists, later calls delete the file instead
    /// of overwriting the backup. The backup name is fixed, so this only suits /etc/resolv.conf.
    /// </summary>
    private void SetAside(string path)
    {
        if (!_host.Exists(path))
            return;
        if (_host.Exists("/etc/resolv.conf.weltelio-backup"))
            _host.Delete(path);
        else _host.Move(path, "/etc/resolv.conf.weltelio-backup");
    }

    /// <summary>
    /// Whether the installed resolved resolves public names, waiting a while
    /// for a link coming up.
    /// </summary>
    public async Task<bool> PublicNameResolvesAsync()
    {
        // With the defaults, 5 attempts and 2 seconds between them, the wait is up to 8 seconds of
        // delays plus at most 30 seconds per query. There is no delay after the last attempt.
        for (var attempt = 1; attempt <= PublicAttempts; attempt++)
        {
            var resolve = await _host.RunAsync(
                "resolvectl",
                ["query", "deb.debian.org"],
                null,
                TimeSpan.FromSeconds(30)
            );
            if (resolve.Success)
                return true;

            // PublicAttempts of zero or less means no query at all, and the result is false.
            if (attempt < PublicAttempts)
                await _host.DelayAsync(PublicRetryDelay);
        }

        return false;
    }
    //// How often the public name is looked up, and how long between attempts.
    public int PublicAttempts { get; init; }
    public TimeSpan PublicRetryDelay { get; init; }
    /// <summary>
    /// Writes the drop-in where systemd-resolved runs; otherwise says how
    /// <c>host dns</c> would set it up.
    /// </summary>
    public async Task ApplyWithoutSetUpAsync(IReadOnlyList<IPAddress> sentinels)
    {
        if (!await ResolvedRunsAsync())
        {
            // PlanAsync can itself throw the more specific refusal, so this message only appears
            // where a setup is possible.
            var plan = await PlanAsync(sentinels);
            throw new UserErrorException(
                $"systemd-resolved doesn't run on this host: `weltelio host dns {string.Join(' ', sentinels)}` sets it up (installs it in " +
                $"resolvconf's place, keeping {plan.Interface}'s servers {Join(plan.Servers)}) and sends .internal to Sentinel - run it as root."
            );
        }

        await ApplyDropInAsync(sentinels);
    }

    /// <summary>
    /// Writes the drop-in and restarts resolved when it changed - and
    /// reports on Sentinel's addresses, <c>/etc/hosts</c> and
    /// <c>/etc/resolv.conf</c>. Caller ensures resolved runs.
    /// </summary>
    public async Task ApplyDropInAsync(IReadOnlyList<IPAddress> sentinels)
    {
        //// Any other global server would be asked alongside Sentinel for
        //// every name, and .internal would go to it now and then.
        var others = InternalDns.OtherGlobalServers(_host.ResolvedConfiguration(), sentinels);
        // This check runs before anything is written, so a refused run leaves the drop-in as it
        // was.
        if (others.Count > 0)
            throw new UserErrorException(await OtherGlobalServersMessageAsync(others));

        var content = InternalDns.Render(sentinels);
        var current = _host.ReadFile("/etc/systemd/resolved.conf.d/weltelio.conf");
        // An identical drop-in skips the restart; the checks after it still run every time.
        if (current == content)
            _log(DnsLog.Info,
                $".internal already resolves through Sentinel at {string.Join(", ", sentinels)} " +
                "(/etc/systemd/resolved.conf.d/weltelio.conf).");
        else
        {
            //// Not our own file: copy it aside.
            if (current != null && !InternalDns.IsOwn(current))
                _host.Copy("/etc/systemd/resolved.conf.d/weltelio.conf", "/etc/systemd/resolved.conf.d/weltelio.conf.weltelio-backup");
            _host.WriteFile("/etc/systemd/resolved.conf.d/weltelio.conf", content, Readable);

            // The restart happens only when the content changed; a failure here leaves the new
            // drop-in in place.
            var restart = await _host.RunAsync("systemctl", ["restart", "systemd-resolved"], HostProcess.Noninteractive);
            if (!restart.Success)
                throw new SystemErrorException(
                    "The drop-in is written, but systemd-resolved didn't restart: " + restart.StandardError.Trim()
                );

            _log(DnsLog.Success,
                $".internal resolves through Sentinel at {string.Join(", ", sentinels)} " +
                "(/etc/systemd/resolved.conf.d/weltelio.conf); the rest as before.");
        }

        //// Not answering yet is normal right after a reconfiguration: a
        //// note, not a failure.
        foreach (var sentinel in sentinels)
        {
            // Each address is probed separately, so one silent address among several is still
            // named.
            if (!await _host.AnswersAsync(sentinel))
                _log(DnsLog.Warning,
                    $"  {sentinel} doesn't answer for .internal (yet): Sentinel needs dns:listen ({sentinel}:53) and " +
                    "--netbind, and the firewall there port 53 from this host " +
                    "(`weltelio host harden` opens it).");
        }

        //// No link has a DNS server of its own: systemd-resolved sends every
        //// name to Sentinel, which refuses all but .internal.
        if (await EverythingToSentinelAsync())
            _log(DnsLog.Warning, "  " + EverythingToSentinelWarning);

        //// /etc/hosts entries for .internal and a resolv.conf that bypasses
        //// resolved.
        Warnings();
    }

    //// Names the other global servers and what to do about them.
    private async Task<string> OtherGlobalServersMessageAsync(IReadOnlyList<(string File, string Server)> others)
    {
        var named = string.Join(
            "; ",
            others.GroupBy(o => o.File).Select(g => string.Join(", ", g.Select(o => o.Server)) + " (DNS= in " + g.Key + ")")
        );
        
        // The exit status of resolvectl is ignored here; its output only changes the advice given.
        var links = InternalDns.LinkServers(
            (
                await _host.RunAsync("resolvectl", ["dns"])
            ).StandardOutput
        );
        
        var more = links.Count > 0
            ? "The links have servers of their own for everything else (" + string.Join("; ",
                links.Select(l => $"{l.Item1}: {string.Join(", ", l.Item2)}")) + "): remove that DNS= line, then run this again."
            : "No link has servers of its own, so this host needs them: give them to the link in its network configuration " +
              "(netplan nameservers:, systemd-networkd DNS= in the .network file) instead, " +
              "then remove that DNS= line and run this again.";
        
        return "systemd-resolved has global DNS servers beside Sentinel: " + named
               + ". It asks one global server at a time for every name, so .internal would go to those now and then " +
               "and come back 'not found' - and Sentinel would be asked for names it refuses. " + more;
    }

    /// <summary>
    /// Takes <c>host dns</c>'s drop-in back and restores the one that was
    /// there before; systemd-resolved and its hook stay.
    /// </summary>
    public async Task RemoveAsync()
    {
        // Only a drop-in this tool recognizes as its own is removed, so a file someone else wrote
        // at the same path stays.
        if (!InternalDns.IsOwn(_host.ReadFile("/etc/systemd/resolved.conf.d/weltelio.conf")))
            _log(DnsLog.Info, "No drop-in of host dns at /etc/systemd/resolved.conf.d/weltelio.conf: nothing to take back.");
        else 
        {
            _host.Delete("/etc/systemd/resolved.conf.d/weltelio.conf");
            // The backup is restored only after our file is deleted, so the move never hits an
            // existing target.
            if (_host.Exists("/etc/systemd/resolved.conf.d/weltelio.conf.weltelio-backup"))
                _host.Move("/etc/systemd/resolved.conf.d/weltelio.conf.weltelio-backup", "/etc/systemd/resolved.conf.d/weltelio.conf");
            // try-restart leaves resolved stopped if it was not running.
            await _host.RunAsync("systemctl", ["try-restart", "systemd-resolved"], HostProcess.Noninteractive);
            _log(DnsLog.Success, ".internal goes to the host's normal DNS again (and /etc/hosts).");
        }
        
        // This is only a note: resolved, the hook and the unit are never removed here.
        if (ResolvedSetup.IsOwnHook(_host.ReadFile("/etc/network/if-up.d/weltelio-dns")))
            _log(DnsLog.Info,
                "  systemd-resolved stays installed in resolvconf's place, with /etc/network/if-up.d/weltelio-dns and " +
                "weltelio-dns-links.service giving it the servers - `host dns` set it up and doesn't take that back.");
    }

    /// <summary>
    /// Warns about two things <c>host dns</c> can't undo: <c>/etc/hosts</c>
    /// entries for <c>.internal</c> hosts (they win over DNS and pin their
    /// address), and an <c>/etc/resolv.conf</c> that doesn't point at
    /// <c>systemd-resolved</c>.
    /// </summary>
    private void Warnings()
    {
        //// /etc/hosts is consulted before DNS: an entry there shadows
        //// Sentinel's answer and keeps its address.
        var entries = InternalDns.HostsFileEntries(_host.ReadFile("/etc/hosts"));
        if (entries.Count > 0)
        {
            _log(DnsLog.Warning, "  /etc/hosts names .internal hosts - they win over DNS, " +
                                   "and keep a service that moves at its old address. Remove them once Sentinel answers for them:");
            foreach (var entry in entries)
                _log(DnsLog.Warning, "    " + entry);
        }

        //// Programs that read /etc/resolv.conf directly bypass resolved
        //// unless it points at the stub.
        var resolvConf = _host.ReadFile("/etc/resolv.conf");
        // A missing resolv.conf gives no warning; only one that exists and does not use the stub
        // does.
        if (resolvConf != null && !InternalDns.UsesResolvedStub(resolvConf))
            _log(DnsLog.Warning,
                "  /etc/resolv.conf doesn't point at systemd-resolved (nameserver 127.0.0.53): " +
                 "programs that read it directly won't find .internal names " +
                "(link it to /run/systemd/resolve/stub-resolv.conf).");
    }

    /// <summary>
    /// Whether no link has a DNS server of its own, so every name goes to
    /// Sentinel.
    /// </summary>
    /// <remarks>
    /// <c>resolvectl dns</c> without an interface lists every link's
    /// servers and the global ones. Sentinel refuses all but
    /// <c>.internal</c>: with no link servers, other names fail although
    /// it is working correctly.
    /// </remarks>
    public async Task<bool> EverythingToSentinelAsync()
    {
        var status = await _host.RunAsync("resolvectl", ["dns"], null, TimeSpan.FromSeconds(10));
        // If resolvectl fails, the answer is false, so no warning is given.
        return status.Success && ResolvedSetup.EverythingToSentinel(status.StandardOutput);
    }
    //// Compares `systemctl is-active`'s output.
    private async Task<bool> IsActiveAsync(string unit)
        => (await _host.RunAsync("systemctl", ["is-active", unit])).StandardOutput.Trim() == "active";
    private static string Join(IEnumerable<IPAddress> addresses) => string.Join(" ", addresses);
    private static string Tail(string text)
    {
        // For example, "err\nfatal: x\n\n" gives "fatal: x"; empty or blank-only output gives "no
        // output".
        var line = text.Trim().Split('\n').LastOrDefault(l => l.Trim().Length > 0);
        return line?.Trim() is { Length: > 0 } value ? value : "no output";
    }
    private static void Write(DnsLog level, string message)
    {
        switch (level)
        {
            case DnsLog.Success:
                LogMessage.AsSuccess(message);
                break;
            case DnsLog.Warning:
                LogMessage.AsWarning(message);
                break;
            default:
                LogMessage.AsInfo(message);
                break;
        }
    }
}
