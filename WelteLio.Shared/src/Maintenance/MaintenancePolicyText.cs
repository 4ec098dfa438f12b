/*
 * Reads a policy from camelCase YAML and writes one back out. Parse deserializes the text,
 * overwrites issuedAt with the caller's time, gives a missing expiry 90 days from then, and
 * returns the policy with its own problems checked against the known profile numbers. A YAML error
 * or a text with no document gives no policy and one problem. ToYaml builds nested dictionaries by
 * hand, so optional fields are left out rather than written as null or empty.
 */
using System.Globalization;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;


namespace WelteLio.Shared.Maintenance;

/// <summary>
/// The policy file in YAML (camelCase), read and written.
/// </summary>
/// <remarks>
/// On the way in, issuedAt is stamped with the current time, and an expiry left out
/// means 90 days; the policy's own problems are returned with it.
/// </remarks>
public static class MaintenancePolicyText
{
    public static (MaintenancePolicy? Policy, IReadOnlyList<string> Problems) Parse(string text, IReadOnlyCollection<int> knownProfiles, DateTimeOffset now)
    {
        MaintenancePolicy? policy;

        try
        {
            policy = new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .Build()
                .Deserialize<MaintenancePolicy>(text);
        }
        catch (YamlException ex)
        {
            return (null, ["not a policy: " + (ex.InnerException?.Message ?? ex.Message)]);
        }

        if (policy is null)
        {
            // Text with no document deserializes to null, so it is reported as empty rather than
            // as a YAML error.
            return (null, ["empty"]);
        }

        // Any issuedAt in the text is replaced, so the date always comes from the caller's now.
        policy.IssuedAt = now;
        // An expiry left out stays at the DateTimeOffset default. For example, with now at 10:00,
        // the expiry becomes 10:00 ninety days later.
        if (policy.ExpiresAt == default)
        {
            // The default lifetime, from now.
            policy.ExpiresAt = policy.IssuedAt.AddDays(90);
        }

        return (policy, policy.Problems(knownProfiles));
    }

    public static string ToYaml(MaintenancePolicy policy)
    {
        var updates = new Dictionary<string, object?>
        {
            ["mode"] = policy.Updates.Mode,
        };
        if (policy.Updates.Window is { } window)
        {
            updates["window"] = window;
        }
        updates["reboot"] = policy.Updates.Reboot;
        if (policy.Updates.Urgent is { } urgent)
        {
            updates["urgent"] = urgent;
        }

        // The keys carry their camelCase spelling themselves, because this serializer is built
        // without the naming convention Parse uses.
        var document = new Dictionary<string, object?>
        {
            ["serial"] = policy.Serial,
            ["waitMinutes"] = policy.WaitMinutes,
            ["groups"] = policy.Groups.Select(g => new Dictionary<string, object?> { ["name"] = g.Name, ["hosts"] = g.Hosts.ToList() }).ToList(),
            ["updates"] = updates,
            ["expiresAt"] = policy.ExpiresAt.ToString("O", CultureInfo.InvariantCulture),
        };

        if (policy.Hardening is { } hardening)
        {
            var section = new Dictionary<string, object?> { ["profile"] = hardening.Profile };
            if (hardening.SshUsers.Count > 0)
            {
                section["sshUsers"] = hardening.SshUsers.ToList();
            }
            if (hardening.AllowPorts.Count > 0)
            {
                section["allowPorts"] = hardening.AllowPorts.ToList();
            }
            if (hardening.SshguardAllow.Count > 0)
            {
                section["sshguardAllow"] = hardening.SshguardAllow.ToList();
            }
            // Only true is written. A false keepFirewall is left out, and the bool default of
            // false stands for it on the way back in.
            if (hardening.KeepFirewall)
            {
                section["keepFirewall"] = true;
            }
            document["hardening"] = section;
        }

        return new SerializerBuilder().Build().Serialize(document);
    }
}
