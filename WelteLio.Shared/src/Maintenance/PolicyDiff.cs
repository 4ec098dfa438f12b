namespace WelteLio.Shared.Maintenance;

/// <summary>One field of a policy: where it stood, where it stands.</summary>
public sealed record PolicyChange(string Field, string? Before, string? After)
{
    public bool Added => Before is null;
    public bool Removed => After is null;
}

/// <summary>
/// What saving a policy changes: the draft against the active one, field by field.
/// </summary>
public static class PolicyDiff
{
    /// <summary>
    /// Every field that is added, changed or removed. Which hosts a group holds is one
    /// field, the list of its hosts.
    /// <paramref name="active"/> may be nothing: the first policy is a change too.
    /// </summary>
    public static IReadOnlyList<PolicyChange> Between(MaintenancePolicy? active, MaintenancePolicy draft)
    {
        // With no active policy, every field of the draft comes out as added.
        var before = active is null ? new Dictionary<string, string>() : Flatten(active);
        var after = Flatten(draft);

        var changes = new List<PolicyChange>();
        foreach (var (field, value) in after)
        {
            if (!before.TryGetValue(field, out var was))
            {
                changes.Add(new PolicyChange(field, null, value));
            }
            else if (was != value)
            {
                changes.Add(new PolicyChange(field, was, value));
            }
        }
        // Removed fields are listed after all added and changed ones.
        changes.AddRange(before.Where(b => !after.ContainsKey(b.Key)).Select(b => new PolicyChange(b.Key, b.Value, null)));

        return changes;
    }

    public static Dictionary<string, string> Flatten(MaintenancePolicy policy)
    {
        // Every value is a string, so a change is detected by text comparison. Two expiries within
        // the same minute compare equal.
        var fields = new Dictionary<string, string>
        {
            ["serial"] = policy.Serial.ToString(),
            ["expiresAt"] = policy.ExpiresAt.ToString("yyyy-MM-dd HH:mm 'UTC'"),
            ["waitMinutes"] = policy.WaitMinutes.ToString(),
        };

        for (var i = 0; i < policy.Groups.Count; i++)
        {
            // The key holds both the position and the name. Renaming or reordering a group shows
            // as one removal plus one addition, not as a change.
            fields[$"groups[{i + 1}] {policy.Groups[i].Name}"] = string.Join(", ", policy.Groups[i].Hosts);
        }

        fields["updates.mode"] = policy.Updates.Mode;
        if (policy.Updates.Window is { } window)
        {
            fields["updates.window"] = window;
        }
        fields["updates.reboot"] = policy.Updates.Reboot;
        if (policy.Updates.Urgent is { } urgent)
        {
            fields["updates.urgent"] = urgent;
        }

        if (policy.Hardening is { } hardening)
        {
            fields["hardening.profile"] = hardening.Profile.ToString();
            fields["hardening.sshUsers"] = hardening.SshUsers.Count == 0 ? "(every user with a key)" : string.Join(", ", hardening.SshUsers);
            fields["hardening.allowPorts"] = hardening.AllowPorts.Count == 0 ? "(none)" : string.Join(", ", hardening.AllowPorts);
            fields["hardening.sshguardAllow"] = hardening.SshguardAllow.Count == 0 ? "(what each host has)" : string.Join(", ", hardening.SshguardAllow);
            fields["hardening.keepFirewall"] = hardening.KeepFirewall ? "true" : "false";
        }

        return fields;
    }
}
