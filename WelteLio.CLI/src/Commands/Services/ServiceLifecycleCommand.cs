/*
 * Gives the five systemd verbs one shared implementation. Each static factory builds the command
 * with its name, two words for the messages, and a delegate that calls the matching
 * IServiceService method. ExecuteAsync takes either the named services or --all, never both or
 * neither. It runs the delegate on each service in turn and logs each outcome. Failures are
 * counted rather than rethrown, so one service that fails does not stop the rest. A single
 * SystemErrorException at the end reports how many failed.
 */
using System.CommandLine;
using WelteLio.CLI.Commands;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// The systemd verbs over named services: start, stop, restart, enable, disable -
/// one command per verb, so the name and the spelling are one thing.
///
/// <c>service restart warden</c> is how a Warden picks up a changed configuration:
/// it reads it at its next start.
/// </summary>
public class ServiceLifecycleCommand : BaseCommand
{
    private readonly Argument<string[]> _names;
    private readonly AllOption _all;
    /// <summary>
    /// The gerund starts the progress line ("Restarting service ..."), and the participle ends the
    /// success and failure lines.
    /// </summary>
    private readonly string _gerund;
    private readonly string _participle;
    private readonly Func<IServiceService, string, Task> _action;

    /// <summary>
    /// The constructor is private, so instances come only from the five factories below.
    /// </summary>
    private ServiceLifecycleCommand(string name, string description, string gerund, string participle,
        Func<IServiceService, string, Task> action) : base(name, description)
    {
        _names = new Argument<string[]>("service")
        {
            Description = "The services (as `service list` shows them)",
            Arity = ArgumentArity.ZeroOrMore
        };

        _gerund = gerund;
        _participle = participle;
        _action = action;

        // The first letter of the verb is capitalised for the help text, so "restart" becomes
        // "Restart every service of this host".
        _all = new AllOption { Description = $"{char.ToUpper(name[0])}{name[1..]} every service of this host" };

        Add(_names);
        Add(_all);
    }

    public static ServiceLifecycleCommand Start() => new("start", "Start services", "Starting", "started",
        (s, n) => s.StartServiceAsync(n));

    public static ServiceLifecycleCommand Stop() => new("stop", "Stop services", "Stopping", "stopped",
        (s, n) => s.StopServiceAsync(n));

    public static ServiceLifecycleCommand Restart() => new("restart", "Restart services", "Restarting", "restarted",
        (s, n) => s.RestartServiceAsync(n));

    public static ServiceLifecycleCommand Enable() => new("enable", "Start services at boot", "Enabling", "enabled",
        (s, n) => s.EnableServiceAsync(n));

    public static ServiceLifecycleCommand Disable() => new("disable", "No longer start services at boot", "Disabling", "disabled",
        (s, n) => s.DisableServiceAsync(n));

    protected override async Task ExecuteAsync()
    {
        var serviceService = GetRequiredService<IServiceService>();

        // An absent argument gives null, which becomes an empty list. Names are lowercased before
        // Distinct, so "Mal-1 mal-1" acts on one service once.
        var names = (ParseResult.GetValue(_names) ?? [])
            .Select(n => n.ToLowerInvariant())
            .Distinct()
            .ToList();
        var all = GetValue<bool, AllOption>();

        // It fails when --all is combined with names, and when neither is given; exactly one must
        // be present.
        if (all == (names.Count > 0))
        {
            throw new UserErrorException(
                $"Name the services, or use --all - one of the two (`weltelio service {Name} sentinel registry`).");
        }

        if (all)
        {
            // With --all, the names come from the installed services as listed, without the
            // lowercasing applied to typed names.
            names = [.. (await serviceService.GetServicesAsync()).Select(s => s.Name)];
            if (names.Count == 0)
            {
                LogMessage.AsWarning("No services on this host.");
                return;
            }
        }

        var failed = 0;
        foreach (var name in names)
        {
            try
            {
                LogMessage.AsInfo($"{_gerund} service '{name}'...");
                await _action(serviceService, name);
                LogMessage.AsSuccess($"Service '{name}' {_participle}.");
            }
            catch (Exception e)
            {
                failed++;
                LogMessage.AsError($"Service '{name}' could not be {_participle}: {e.Message}");
            }
        }

        // If 1 of 3 restarts fails, the other two still run, and the command ends with "1 of 3
        // services could not be restarted."
        if (failed > 0)
        {
            throw new SystemErrorException($"{failed} of {names.Count} services could not be {_participle}.");
        }
    }
}
