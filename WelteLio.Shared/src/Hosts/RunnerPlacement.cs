namespace WelteLio.Shared.Hosts;

/// <summary>
/// Where a Runner's host may stand, and where it may not.
/// </summary>
/// <remarks>
/// A Runner executes whatever commands it's sent: on a host that also runs the services, those
/// commands could read their configuration and tokens. The ecosystem's services refuse to share a
/// host with one. The refusal is checked on both sides — a Runner arriving at a host with services,
/// and a service arriving at a host that already runs a Runner.
/// </remarks>
public static class RunnerPlacement
{
    /// <summary>The Runner's module name.</summary>
    public const string RunnerModule = "Runner";

    /// <summary>The ecosystem's services: everything that isn't a Runner or a Warden (which may stand
    /// beside a Runner). A unit without a module name counts as one.</summary>
    public static bool IsEcosystem(string? module)
        => module is null || !BesideRunner.Any(m => string.Equals(m, module, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matching is case-insensitive, so "runner" and "WARDEN" count as these modules too.
    /// </summary>
    private static readonly string[] BesideRunner = ["Runner", "Warden"];

    /// <summary>Is this the module the refusal is about?</summary>
    public static bool IsRunner(string? module)
        => string.Equals(module, RunnerModule, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Why this placement is refused, named with what it would share the host with — or null.
    /// <paramref name="existing"/> is what runs here already: each unit's name and module.
    /// </summary>
    public static string? Refusal(string? module, IEnumerable<(string Unit, string? Module)> existing)
    {
        // Listed once, because the input is enumerated by more than one query below.
        var services = existing.ToList();
        if (IsRunner(module))
        {
            // Wardens and other Runners don't block a Runner; only ecosystem units, including
            // units without a module, do.
            var companions = services.Where(s => IsEcosystem(s.Module)).Select(Describe).ToList();
            return companions.Count == 0
                ? null
                : "A Runner doesn't run beside the ecosystem's services (" +
                  string.Join(", ", companions) +
                  "): the commands it runs could read their configuration and tokens. Runners belong on the hosts WelteLio looks after, e.g. the k8s nodes.";
        }
        // A Warden may arrive whatever runs here, Runners included.
        if (!IsEcosystem(module)) return null;
        // Runners are named by unit alone, since their module is always Runner.
        var runners = services.Where(s => IsRunner(s.Module)).Select(s => s.Unit).ToList();
        return runners.Count == 0
            ? null
            : "This host runs a Runner (" + string.Join(", ", runners) +
              "): the ecosystem's services don't run beside one - the commands it runs could read their configuration and tokens.";
    }

    /// <summary>The ecosystem units a host already runs with a Runner on it — what keeping
    /// ecosystem services off Runner hosts has to get rid of first (plan/Plan-runner-on-kubernetes.md).
    /// Empty when no Runner is there.</summary>
    public static IReadOnlyList<string> EcosystemBesideRunner(
        IEnumerable<(string Unit, string? Module)> services)
    {
        var all = services.ToList();
        // Without a Runner on the host, nothing needs to move, so the result is empty.
        if (!all.Any(s => IsRunner(s.Module))) return [];
        return all.Where(s => IsEcosystem(s.Module)).Select(Describe).ToList();
    }

    /// <summary>
    /// The module is shown only when it adds something: "api (Gateway)", but plain "Gateway" when
    /// the unit and module names match.
    /// </summary>
    private static string Describe((string Unit, string? Module) service)
        => service.Module is not null && !string.Equals(service.Unit, service.Module, StringComparison.OrdinalIgnoreCase)
            ? $"{service.Unit} ({service.Module})"
            : service.Unit;
}
