using WelteLio.Shared.Models.Hosts;

namespace WelteLio.Shared.Maintenance;

/// <summary>Whether it's this host's turn under a rollout policy, and why not.</summary>
public sealed record RolloutGate(bool Released, string Reason);

/// <summary>
/// Whose turn it is. The policy's groups go in order: a group's turn comes once every host of the
/// groups before it has adopted the policy and <see cref="MaintenancePolicy.WaitMinutes"/> have
/// passed since the last of those adoptions.
/// </summary>
public static class Rollout
{
    /// <param name="reports">Every host's latest report, for the adoption stamps.</param>
    public static RolloutGate GateFor(
        MaintenancePolicy policy, string host, IReadOnlyCollection<HostReport> reports, DateTimeOffset now)
    {
        // A negative group means the host isn't in the policy, so it is never released.
        int ours = policy.GroupOf(host);
        if (ours < 0)
        {
            return new RolloutGate(false, $"policy {policy.Serial} doesn't name {host}");
        }

        // ToDictionary throws on two reports for the same host, names compared without regard to
        // case.
        var byHost = reports.ToDictionary(r => r.Host, StringComparer.OrdinalIgnoreCase);
        DateTimeOffset? lastAdoption = null;

        for (int g = 0; g < ours; g++)
        {
            foreach (string name in policy.Groups[g].Hosts)
            {
                // A host with no report counts as not yet adopted, so one silent host holds back
                // every later group.
                var adoption = byHost.GetValueOrDefault(name)?.Maintenance;
                // A failure of this serial stops every later group for good; a later serial can
                // start the rollout again.
                if (adoption?.FailedSerial == policy.Serial)
                {
                    return new RolloutGate(false,
                        $"{name} (group {policy.Groups[g].Name}) failed policy {policy.Serial}: the rollout stops there");
                }

                // A higher adopted serial counts as adopted, but it still needs an adoption time
                // for the wait to be measured from.
                if (adoption is null || adoption.AdoptedSerial < policy.Serial
                    || adoption.AdoptedAt is null)
                {
                    return new RolloutGate(false,
                        $"waiting for {name} (group {policy.Groups[g].Name}) to adopt policy {policy.Serial}");
                }

                // The wait runs from the latest adoption among all earlier groups, not from the
                // first.
                if (lastAdoption is null || adoption.AdoptedAt > lastAdoption)
                {
                    lastAdoption = adoption.AdoptedAt;
                }
            }
        }

        // Group 0 never has a last adoption and is released at once; with WaitMinutes 30 and a
        // last adoption at 10:00, the next group starts at 10:30.
        if (lastAdoption is { } done && now < done.AddMinutes(policy.WaitMinutes))
        {
            return new RolloutGate(false,
                $"group {policy.Groups[ours - 1].Name} is done; group {policy.Groups[ours].Name} " +
                $"starts at {done.AddMinutes(policy.WaitMinutes):yyyy-MM-dd HH:mm} UTC");
        }

        return new RolloutGate(true, $"group {policy.Groups[ours].Name}'s turn");
    }
}
