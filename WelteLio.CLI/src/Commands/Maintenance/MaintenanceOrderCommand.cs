/*
 * Builds an unsigned maintenance order from command-line options and writes it to a JSON file,
 * ready for signing and publishing. The nested `new` command collects the option values and passes
 * them to the static Create. Create parses the lifetime text, builds the order through
 * MaintenanceOrder.Create, rejects it if Problems reports anything, and wraps it as a document of
 * kind "order". ExecuteAsync then reads the order back to name the file, refuses to overwrite,
 * writes and prints it. Finally it tells which signing route follows, depending on the order's
 * quorum flags.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Maintenance;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Maintenance;

public class MaintenanceOrderCommand : BaseCommand
{
    public MaintenanceOrderCommand () : base ("order", "One-off signed actions on named hosts: updates, reboot, restart-service, lynis, hardening-rollback, package-upgrade, package-remove, unit-stop, unit-disable, port-block, grant-root-runner")
    {
        Add (new New ());
    }

    /// <summary>
    /// Holds its options as fields so ExecuteAsync can read their parsed values through
    /// ParseResult.
    /// </summary>
    private sealed class New : BaseCommand
    {
        private readonly System.CommandLine.Option<string []> _hosts;
        private readonly System.CommandLine.Option<string> _action;
        private readonly System.CommandLine.Option<string> _mode;
        private readonly System.CommandLine.Option<string> _service;
        private readonly System.CommandLine.Option<string> _package;
        private readonly System.CommandLine.Option<string> _unit;
        private readonly System.CommandLine.Option<int?> _port;
        private readonly System.CommandLine.Option<string> _runner;
        private readonly System.CommandLine.Option<int?> _minutes;
        private readonly System.CommandLine.Option<string> _reason;
        private readonly System.CommandLine.Option<string> _expires;
        private readonly System.CommandLine.Option<string> _out;

        public New () : base ("new", "Write an unsigned order, for `maintenance sign` and `maintenance publish`")
        {
            // Required, with at least one value; the description asks for one host per repetition
            // of the option.
            _hosts = new System.CommandLine.Option<string []> ("--host") { Description = "A host it acts on, by the name its Warden token carries (repeat it; no groups)", Arity = System.CommandLine.ArgumentArity.OneOrMore, AllowMultipleArgumentsPerToken = false, Required = true };
            _action = new System.CommandLine.Option<string> ("--action") { Description = "What it does: " + string.Join (", ", MaintenanceOrder.Actions), Required = true };
            _mode = new System.CommandLine.Option<string> ("--mode") { Description = "updates: security (default) or all" };
            _service = new System.CommandLine.Option<string> ("--service") { Description = "restart-service: the module (X-WelteLio-Module=), e.g. mal" };
            _package = new System.CommandLine.Option<string> ("--package") { Description = "package-upgrade, package-remove: the Debian package" };
            _unit = new System.CommandLine.Option<string> ("--unit") { Description = "unit-stop, unit-disable: the systemd unit (a bare name is a .service)" };
            // Nullable, so an absent --port stays null and is not read as port 0.
            _port = new System.CommandLine.Option<int?> ("--port") { Description = "port-block: the port dropped inbound, TCP and UDP (never sshd's)" };
            _runner = new System.CommandLine.Option<string> ("--runner") { Description = "grant-root-runner: the runner's service name (weltelio-<runner>)" };
            // Nullable for the same reason: an absent --minutes is null, not zero.
            _minutes = new System.CommandLine.Option<int?> ("--minutes") { Description = "grant-root-runner: how long it is root, 1 to 240" };
            _reason = new System.CommandLine.Option<string> ("--reason") { Description = "Why - for the audit and the report (500 characters at most)", Required = true };
            _expires = new System.CommandLine.Option<string> ("--expires") { Description = "How long it lives from now: 60m (default), up to 24h" };
            _out = new System.CommandLine.Option<string> ("--out", "-o") { Description = "Where to write it (default: order-<id>.json)" };

            Add (_hosts);
            Add (_action);
            Add (_mode);
            Add (_service);
            Add (_package);
            Add (_unit);
            Add (_port);
            Add (_runner);
            Add (_minutes);
            Add (_reason);
            Add (_expires);
            Add (_out);
        }

        protected override Task ExecuteAsync ()
        {
            // A missing --host list becomes empty rather than null. The current time is passed in,
            // so Create never reads the clock itself. Every target-specific option goes into one
            // OrderTarget, whichever action was chosen.
            var document = Create (ParseResult.GetValue (_hosts) ?? [], ParseResult.GetValue (_action)!, ParseResult.GetValue (_mode), ParseResult.GetValue (_service), ParseResult.GetValue (_reason), ParseResult.GetValue (_expires), DateTimeOffset.UtcNow, new OrderTarget (ParseResult.GetValue (_package), ParseResult.GetValue (_unit), ParseResult.GetValue (_port), ParseResult.GetValue (_runner), ParseResult.GetValue (_minutes)));
            // Reads the order back out of the document, so the Id and quorum flags used below are
            // the ones the written file holds.
            var order = document.Read<MaintenanceOrder> ();

            // Without --out, the name takes the Id's first eight characters: an Id starting
            // "3f9a2c71" gives order-3f9a2c71.json.
            var path = ParseResult.GetValue (_out) ?? $"order-{order.Id [..8]}.json";

            // An existing file, which may already carry signatures, is never replaced; the user
            // must pick another --out.
            if (File.Exists (path))
                throw new UserErrorException ($"{path} exists already.");

            File.WriteAllText (path, document.ToJson ());
            MaintenanceFiles.Print (order);

            LogMessage.AsSuccess ($"Written, unsigned: {path}");
            // NeedsQuorum is checked first, so a hardening rollback always gets the
            // sign-then-draft-push route, even if NeedsQuorumWhereSentinelRuns is also set. The
            // middle case names both routes. Otherwise the plain sign-then-publish route is shown.
            LogMessage.AsInfo (order.NeedsQuorum
                ? $"A hardening rollback needs the keyring's quorum: weltelio maintenance sign {path} --key <you>.key.pem, then " +
                  $"weltelio maintenance draft push {path} for the other administrators"
                : order.NeedsQuorumWhereSentinelRuns
                    ? $"Sign it: weltelio maintenance sign {path} --key <you>.key.pem, then: weltelio maintenance publish {path} - on a host " +
                      $"that runs Sentinel it needs the keyring's quorum: then weltelio maintenance draft push {path} for the other administrators"
                    : $"Sign it: weltelio maintenance sign {path} --key <you>.key.pem, then: weltelio maintenance publish {path}");

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// "2h" or "60m" to the lifetime; a bare number counts minutes.
    /// </summary>
    public static TimeSpan? ParseLifetime (string? text)
    {
        // Null or blank means no lifetime was given; the default is left to
        // MaintenanceOrder.Create.
        if (string.IsNullOrWhiteSpace (text))
            return null;
        // Trimming and lowering make "2H" and " 2h " read the same.
        text = text.Trim ().ToLowerInvariant ();

        // The last character picks the unit. "2h" splits into "2" and 'h'. "90" has no unit
        // letter, so all of it is the number and the unit is minutes. A bare "h" leaves no digits,
        // which fails below.
        var (digits, unit) = text [^1] is 'h' or 'm' ? (text [..^1], text [^1]) : (text, 'm');

        // NumberStyles.None accepts digits only, so "-5m", "1.5h" and "1,000m" are rejected, as
        // are zero and values beyond int. The 24-hour upper limit is not checked here.
        if (!int.TryParse (digits, NumberStyles.None, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            throw new UserErrorException ($"'{text}' isn't a lifetime (e.g. 60m, 2h).");

        return unit == 'h' ? TimeSpan.FromHours (amount) : TimeSpan.FromMinutes (amount);
    }

    /// <summary>
    /// Shared by the command and callable on its own; either a valid order document comes back, or
    /// a UserErrorException is thrown.
    /// </summary>
    public static SignedDocument Create (IReadOnlyList<string> hosts, string action, string? mode, string? service, string reason, string? expires, DateTimeOffset now, OrderTarget? target = null)
    {
        // ParseLifetime runs first, so a bad --expires fails with its own message before the order
        // is validated. A null reason becomes empty text.
        var order = MaintenanceOrder.Create (hosts, action, mode, service, reason ?? "", now, ParseLifetime (expires), target);

        // Every problem is reported in one message, for example "Not an order: a; b.", rather than
        // stopping at the first.
        if (order.Problems () is { Count: > 0 } problems)
            throw new UserErrorException ("Not an order: " + string.Join ("; ", problems) + ".");

        return SignedDocument.Of ("order", order);
    }
}
