/*
 * Points `.internal` lookups at one or more Sentinel addresses by handing the work to
 * InternalDnsSetup over a SystemDnsHost, or takes that setup back with `--remove`. Linux and root
 * are checked first, then every argument must parse as an IP address and pass
 * ValkeyServer.IsPrivate before anything is applied. If systemd-resolved already runs, only the
 * drop-in is written. Otherwise the plan is logged and confirmed, resolved is set up, the drop-in
 * applied and a public lookup checked, which only warns on failure. The static ApplyAsync gives
 * other callers the drop-in step alone.
 */
using System.CommandLine;
using System.Net;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Valkey;

namespace WelteLio.CLI.Commands.Host;

/// <summary>
/// <c>weltelio host dns &lt;sentinel-ip&gt;</c> - makes <c>.internal</c> resolve through Sentinel's CoreDNS
/// (a systemd-resolved drop-in, nothing else is touched), or <c>--remove</c> takes it back. As root, like
/// install-docker: it writes into /etc.
/// </summary>
public class HostDnsCommand : BaseCommand
{
    private readonly Argument<string[]> _sentinels;
    private readonly Option<bool> _remove;

    public HostDnsCommand() : base("dns", "Resolve .internal through Sentinel's DNS (a systemd-resolved drop-in)")
    {
        // Zero-or-more arity lets `--remove` be given without an address; an empty list on the
        // apply path is rejected in ExecuteAsync.
        _sentinels = new Argument<string[]>("sentinel-ip")
        {
            Description = "Sentinel's private address (several for several Sentinels), e.g. 10.0.0.5",
            Arity = ArgumentArity.ZeroOrMore
        };
        _remove = new Option<bool>("--remove")
        {
            Description = "Take the drop-in back: .internal goes to the host's normal DNS again"
        };
        Add(_sentinels);
        Add(_remove);
        Add(new YesOption());
    }

    protected override async Task ExecuteAsync()
    {
        // Both checks run before a setup object exists, so nothing under /etc is touched when
        // either fails.
        if (!OperatingSystem.IsLinux())
        {
            throw new UserErrorException("host dns sets up systemd-resolved, on Linux.");
        }
        if (!Environment.IsPrivilegedProcess)
        {
            throw new UserErrorException("host dns must be run as root.");
        }
        var setup = new InternalDnsSetup(new SystemDnsHost());
        // `--remove` wins over any addresses given with it: they are neither parsed nor checked.
        if (ParseResult.GetValue(_remove))
        {
            await setup.RemoveAsync();
            return;
        }
        // GetValue can yield null when no argument was given; `?? []` turns that into the empty
        // array the next check rejects.
        var arguments = ParseResult.GetValue(_sentinels) ?? [];
        if (arguments.Length == 0)
        {
            throw new UserErrorException("Give Sentinel's private address: weltelio host dns <sentinel-ip> (or --remove).");
        }
        var sentinels = new List<IPAddress>();
        // Every address is checked before ApplyAsync runs, so one bad entry (a host name, or a
        // public address) stops the command with nothing written.
        foreach (var raw in arguments)
        {
            if (!IPAddress.TryParse(raw, out var address))
            {
                throw new UserErrorException($"'{raw}' is no address: give Sentinel's as one (Sentinel can't be asked for its own name).");
            }
            if (!ValkeyServer.IsPrivate(address))
            {
                throw new UserErrorException($"{address} is a public address: Sentinel's DNS answers on the private network only.");
            }
            sentinels.Add(address);
        }
        await ApplyAsync(sentinels, setup);
    }

    private async Task ApplyAsync(IReadOnlyList<IPAddress> sentinels, InternalDnsSetup setup)
    {
        // With resolved already running there is nothing to install, so no plan is shown and no
        // confirmation is asked.
        if (await setup.ResolvedRunsAsync())
        {
            await setup.ApplyDropInAsync(sentinels);
            return;
        }
        var plan = await setup.PlanAsync(sentinels);
        foreach (var line in setup.Describe(plan))
        {
            LogMessage.AsInfo(line);
        }
        // Asked only after every plan line has been logged, so the user sees what will be
        // installed before agreeing.
        Confirm("Install systemd-resolved and set it up this way?");
        await setup.SetUpResolvedAsync(plan);
        await setup.ApplyDropInAsync(sentinels);
        // Checked after the drop-in because routing every name to Sentinel would break public
        // lookups; the result is only a warning, the command still succeeds.
        if (!await setup.PublicNameResolvesAsync())
        {
            LogMessage.AsWarning("  deb.debian.org doesn't resolve since Sentinel's drop-in: look at `resolvectl status` - every name but .internal must go to the link's servers (`~.`), none to Sentinel.");
        }
    }

    /// <summary>
    /// The drop-in step without installing anything.
    /// </summary>
    public static Task ApplyAsync(IReadOnlyList<IPAddress> sentinels)
        => new InternalDnsSetup(new SystemDnsHost()).ApplyWithoutSetUpAsync(sentinels);
}
