using System;
using System.Collections.Generic;
using System.Linq;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// The end-to-end authorization policy made executable: WHO may call WHOM, and who may FIND
/// WHOM through the registry. Deliberately one greppable table (see docs/roles.md) — when a
/// role needs a new dependency, the change lands HERE, in review, instead of being discovered as
/// a forbidden hop in production.
///
/// <b>MayCall</b> gates the send side (<see cref="SentinelServiceClient"/>); <b>MayFind</b> gates
/// which instances a service's registry queries report — a role never even learns that a
/// service outside its world exists. The gateway is the one principal that legibly sees
/// both sides: it discovers and forwards to whom its Frame allows.
///
/// <para>
/// Roles absent from the table may call and find <b>nothing</b>. That default is the point.
/// Every edge that crosses a host boundary is a future mTLS termination point; the table is the
/// list of sockets that will eventually need a certificate, and its size is the project's
/// security budget.
/// </para>
/// </summary>
public static class CallTable
{
    /// <summary>role → the service types it may call. Roles not listed may call nothing.</summary>
    private static readonly Dictionary<string, ServiceType[]> CallsByRole = new(StringComparer.OrdinalIgnoreCase)
    {
        // The user-facing edge. UI → Identity is allowed ONLY for login (the Grafana SSO code
        // exchange) and the account console; every other call from the UI rides the user's own
        // forwarded token.
        ["UI"] = new[] { ServiceType.MAL, ServiceType.Memory, ServiceType.Code, ServiceType.Vault, ServiceType.Identity },

        // Advisory operations: the maintenance catalogue/order reads, under the actor's own
        // scopes end to end. Like Status, it is read-only — any mutate from this edge is a bug
        // worth a challenge.
        ["Admin"] = new[] { ServiceType.Memory, ServiceType.Identity, ServiceType.Vault },

        // A pure monitoring edge, by design. Status renders advisory state (discovery gaps, the
        // Valkey-down banner) but never depends on it, and is allowed NO call that mutates:
        // a mutate arriving here means something has gone badly wrong, and a Status→X edge in
        // the table announces that to everyone reading it. Valkey records are READ-ONLY from
        // Status. Its code calls
        // <see cref="ISentinelClient.GetValkeyServicesAsync"/> — a discovery read that goes
        // through the Sentinel, never to Valkey directly, so the edge is Status→Identity.
        ["Status"] = new[] { ServiceType.Identity },

        ["MAL"] = new[] { ServiceType.MCP, ServiceType.Memory, ServiceType.Notificator, ServiceType.Identity },
        ["MCP"] = new[]
        {
            ServiceType.AppProxy, ServiceType.Gateway, ServiceType.OmniSource, ServiceType.Runner,
            ServiceType.Code, ServiceType.Memory, ServiceType.Mail, ServiceType.Notificator
        },
        ["Code"] = new[] { ServiceType.Memory, ServiceType.Runner, ServiceType.Vault },
        ["AppProxy"] = new[] { ServiceType.Identity },
        ["Mail"] = new[] { ServiceType.Identity },
        ["Vault"] = new[] { ServiceType.Vault },       // peer replication

        // The gateway is the one principal allowed to SEE further than its own outbound edges:
        // its Frame names services on the far side of hosts only other processes live on, so it
        // needs those instances' endpoints (discovery, never mTLS on the pair) plus the
        // certificate verification material for the identities it may forward.
        ["Gateway"] = new[] { ServiceType.Vault, ServiceType.Identity },

        // The Auditor reads and relays compact snapshots held by a known infrastructure
        // operation. It has no broad discovery authority and may only ask its own Vault for the
        // token that proves that operation.
        ["Auditor"] = new[] { ServiceType.Vault },

        // Leaf roles call nothing across the fabric. Listed explicitly where the absence of a
        // code-path (rather than mere omission) is the point.
        ["Identity"] = Array.Empty<ServiceType>(),
        ["Memory"] = Array.Empty<ServiceType>(),
        ["Runner"] = Array.Empty<ServiceType>(),
        ["OmniSource"] = Array.Empty<ServiceType>(),
        ["Notificator"] = Array.Empty<ServiceType>(),
        ["Warden"] = Array.Empty<ServiceType>(),   // calls nothing
        ["Valkey"] = Array.Empty<ServiceType>(),   // infrastructure record, not a service
        ["Sentinel"] = Array.Empty<ServiceType>(),
    };

    /// <summary>
    /// Discovery scope BEYOND <see cref="CallsByRole"/>. Only the MAL qualifies, and the asymmetry
    /// is the whole of the Runner's isolation contract (docs/activity-scopes.md):
    ///
    /// <list type="bullet">
    /// <item>The MAL runs high-latency work and must LEARN that a Runner exists. This edge is what makes
    ///       a Runner findable to it.</item>
    /// <item>The MAL <b>cannot call it.</b> A Runner is conscripted <i>to</i> an activity — its Job dies
    ///       with that activity and the pod refuses everything else — so a MAL→Runner edge would be a
    ///       path to a place a MAL has no business being.</item>
    /// </list>
    /// </summary>
    private static readonly Dictionary<string, ServiceType[]> FindsByRole = new(StringComparer.OrdinalIgnoreCase)
    {
        ["MAL"] = new[] { ServiceType.Runner },
    };

    /// <summary>Roles that discover everything: the membership surface, by design.</summary>
    private static readonly HashSet<string> SeesAll = new(StringComparer.OrdinalIgnoreCase)
    {
        "Status", "Admin",
    };

    /// <summary>Whether a caller role is allowed to call a service type.</summary>
    public static bool MayCall(string callerRole, string targetType)
    {
        // A null or empty role or target is refused outright, before any lookup, so neither
        // argument is ever dereferenced blank.
        if (string.IsNullOrEmpty(callerRole) || string.IsNullOrEmpty(targetType)) return false;
        // A target name that is not a ServiceType member is refused; parsing ignores case, so
        // "runner" and "Runner" both resolve to ServiceType.Runner.
        if (!Enum.TryParse<ServiceType>(targetType, ignoreCase: true, out var target)) return false;

        // The Auditor is callable by every role that has an entry in the table, even one whose
        // array is empty; its own listed targets are never consulted for this type.
        if (target == ServiceType.Auditor)
        {
            // The key has to be present, so a role missing from the table still cannot call the
            // Auditor.
            return CallsByRole.ContainsKey(RoleName(callerRole));
        }

        // For any other target, the role's entry must exist and list the type. Example:
        // "service:Code" calling "Runner" is allowed, while "Memory" calling anything is refused.
        return CallsByRole.TryGetValue(RoleName(callerRole), out var allowed)
               && allowed.Contains(target);
    }

    /// <summary>Whether a caller role is allowed to DISCOVER a service type — those it may call, plus the
    /// deliberate <see cref="FindsByRole"/> extensions, plus the membership roles.</summary>
    public static bool MayFind(string callerRole, string targetType)
    {
        // Only the caller is checked here. A blank target falls through to the checks below, and
        // MayCall refuses it at the end.
        if (string.IsNullOrEmpty(callerRole)) return false;

        // The "service:" prefix is removed once, so the SeesAll and FindsByRole lookups match
        // "service:Status" the same way as "Status".
        var role = RoleName(callerRole);
        // Status and Admin discover every type, including names that are not ServiceType members,
        // because this return happens before any parsing.
        if (SeesAll.Contains(role)) return true;

        // Discovery is wider than calling, and the asymmetry is exactly the Runner's: the MAL must
        // learn that a Runner exists (docs/activity-scopes.md) while being unable to call one.
        if (FindsByRole.TryGetValue(role, out var findable)
            && Enum.TryParse<ServiceType>(targetType, ignoreCase: true, out var found)
            && findable.Contains(found)) return true;

        // Every service may find its own Sentinel/Identity; literal match covers all.
        if (string.Equals(targetType, nameof(ServiceType.Identity), StringComparison.OrdinalIgnoreCase)) return true;

        // Any non-empty role may find the Auditor, mirroring the rule in MayCall that every listed
        // role may call it.
        if (string.Equals(targetType, nameof(ServiceType.Auditor), StringComparison.OrdinalIgnoreCase)) return true;

        // Whatever is left is findable exactly when it is callable. Example: MAL finds Runner
        // through FindsByRole, yet MayCall("MAL", "Runner") is false.
        return MayCall(callerRole, targetType);
    }

    /// <summary>Every role listed to call a service type, as <c>service:</c>-prefixed ids — for the
    /// standing e2e sweep. Every listed role may call the Auditor.</summary>
    public static IReadOnlyList<string> CallersOf(ServiceType targetType) =>
        CallsByRole
            .Where(kv => targetType == ServiceType.Auditor
                         || Array.IndexOf(kv.Value, targetType) >= 0)
            .Select(kv => "service:" + kv.Key)
            .ToList();

    /// <summary>
    /// Removes one leading "service:" regardless of case. Example: "SERVICE:Gateway" becomes
    /// "Gateway" and "Gateway" is returned unchanged. The table comparer ignores case as well.
    /// </summary>
    private static string RoleName(string role) =>
        role.StartsWith("service:", StringComparison.OrdinalIgnoreCase) ? role["service:".Length..] : role;
}
