using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Abstraction over the Sentinel service client for service registration and discovery.
/// </summary>
public interface ISentinelClient
{
    /// <summary>
    /// These are the client's own options, exposed so callers can read the settings the client was
    /// built with.
    /// </summary>
    SentinelClientOptions Options { get; }

    /// <summary>
    /// Registers this service with the Sentinel registry under the already-issued identity.
    /// </summary>
    Task<ServiceInfo> RegisterServiceAsync(
        ServiceRegistrationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a heartbeat for a registered service.
    /// Must be called within the heartbeat timeout window to keep the service Active.
    /// </summary>
    Task<bool> ServiceHeartbeatAsync(string serviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unregisters a service from the Sentinel.
    /// </summary>
    Task<bool> UnregisterServiceAsync(string serviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a specific registered service's info.
    /// </summary>
    Task<ServiceInfo?> GetServiceAsync(string serviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all registered services from Sentinel.
    /// </summary>
    /// <remarks>
    /// The default is deliberately best-effort: callers that cache or display on a timer prefer
    /// "last known" over an exception storm during a Sentinel outage. Pass
    /// <paramref name="throwOnError"/> = <c>true</c> where a silent failure is wrong — discovery
    /// with a fallback configured, for one, where swallowing the 401 / timeout turns into
    /// "no such service" and strands a whole fleet on a direct leg.
    /// </remarks>
    Task<List<ServiceInfo>> GetServicesAsync(
        string? type = null,
        CancellationToken cancellationToken = default,
        bool throwOnError = false);

    /// <summary>
    /// Gets the live registry's auditor-capable Services, strictly
    /// <c>ServiceType.Auditor</c>. A convenience preset over <see cref="GetServicesAsync"/>.
    /// </summary>
    /// <remarks>Best-effort by default; see <see cref="GetServicesAsync"/> on when to opt into strict failures.</remarks>
    Task<List<ServiceInfo>> GetAuditorServicesAsync(
        CancellationToken cancellationToken = default,
        bool throwOnError = false);

    /// <summary>
    /// Gets the registry's Maintenance Agent hosts, optionally scoped to a capability or host
    /// (Sentinel Wave 4e) — the MAL's discovery surface for external software: which hosts run a
    /// maintenance agent, what each manages, what credential posture it declared, and that its TLS
    /// pledge verified. Advisory companions are included when they requested it.
    /// </summary>
    /// <remarks>Best-effort by default (empty on failure); see <see cref="GetServicesAsync"/>.</remarks>
    Task<List<ServiceInfo>> GetRegisteredNodesAsync(
        string? capability = null,
        string? host = null,
        CancellationToken cancellationToken = default);

    /// <summary>The single registered node record, null when absent or unreachable (best-effort,
    /// single-GET parity with the auditor client).</summary>
    Task<ServiceInfo?> GetRegisteredNodeAsync(
        string nodeId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the registry's AppProxy applications (Sentinel Wave 7c) — the discovery surface the
    /// MCP's openSession/listSessions and each AppProxy's crash reaper read. Three-axis filtering:
    /// a capability, a server host (hitting the <c>/app-proxies/host/{host}</c> route), or the
    /// AppProxy's name; in every case Sentinel's strict capability/host "OR an empty record list"
    /// semantics apply, on top of the inherent <c>ServiceType == AppProxy</c> filter.
    /// </summary>
    /// <remarks>Best-effort by default (empty on failure); see <see cref="GetServicesAsync"/>.</remarks>
    Task<List<ServiceInfo>> GetRegisteredAppsAsync(
        string? capability = null,
        string? host = null,
        string? appName = null,
        CancellationToken cancellationToken = default);

    /// <summary>The single registered application record, null when absent or unreachable
    /// (best-effort, single-GET parity with <see cref="GetRegisteredNodeAsync"/>).</summary>
    Task<ServiceInfo?> GetRegisteredAppAsync(
        string appId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the registry's OmniSource agents (Sentinel Wave 7f-2) — the discovery surface the
    /// MAL's omni-source tools read before addressing an agent directly (its mTLS listener), and
    /// the MCP's omni routing. Filtering: a capability, a host, inherent
    /// <c>ServiceType == OmniSource</c>; strict capability/host "OR an empty record list" semantics,
    /// same contract as <see cref="GetRegisteredAppsAsync"/>. The running catalog's shape lives
    /// INSIDE a record's opaque metadata (see <c>OmniCatalogEntry.FromMetadata</c>) — no stable
    /// capability labels exist for it yet.
    /// </summary>
    /// <remarks>Best-effort by default (empty on failure); see <see cref="GetServicesAsync"/>.</remarks>
    Task<List<ServiceInfo>> GetRegisteredOmniSourcesAsync(
        string? capability = null,
        string? host = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the registry's Gateway peers (Sentinel Wave 9c) — cross-host edges the gateway mesh
    /// may traverse. Advisory for now: the caller maintains its backend table from this list.
    /// </summary>
    /// <remarks>Best-effort by default (empty on failure); see <see cref="GetServicesAsync"/>.</remarks>
    Task<List<ServiceInfo>> GetRegisteredGatewaysAsync(
        string? host = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Requests a client certificate from the Sentinel CA, submitting this service's CSR.
    /// The CSR's key never leaves the service; Sentinel signs it and returns the issued chain.
    /// </summary>
    Task<CertificateIssueResponse> RequestCertificateAsync(
        string serviceId,
        string csrPem,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches the Sentinel CA's public chain and signing-key availability (Sentinel Wave 7d) —
    /// the trust anchors every process verifies tokens against, and the source of the shared
    /// session signing key derivation an AppProxy pod uses at startup.
    /// </summary>
    Task<SentinelSigningKeys> RequestSigningKeysAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Requests a service token via g_R registration. Proves service identity and receives an
    /// authorized token scoped to the requested capabilities.
    /// </summary>
    Task<ServiceToken> RequestServiceTokenAsync(
        string serviceId,
        List<string>? requiredCapabilities = null,
        TimeSpan? expiration = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all issued access tokens from Sentinel.
    /// </summary>
    /// <remarks>Best-effort by default (empty on failure); see <see cref="GetServicesAsync"/>.</remarks>
    Task<List<AccessToken>> GetTokensAsync(
        CancellationToken cancellationToken = default,
        bool throwOnError = false);

    /// <summary>
    /// Gets tokens issued to a specific service.
    /// </summary>
    Task<List<AccessToken>> GetTokensForServiceAsync(
        string serviceId,
        CancellationToken cancellationToken = default,
        bool throwOnError = false);

    /// <summary>
    /// Gets tokens for a specific role.
    /// </summary>
    Task<List<AccessToken>> GetTokensByRoleAsync(
        string role,
        CancellationToken cancellationToken = default,
        bool throwOnError = false);

    /// <summary>
    /// Revokes a specific access token by its value.
    /// </summary>
    Task<bool> RevokeTokenAsync(string tokenValue, CancellationToken cancellationToken = default);

    /// <summary>
    /// Revokes all tokens for a service (e.g., on service revocation).
    /// </summary>
    Task<bool> RevokeServiceAsync(string serviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the list of revoked certificate fingerprints.
    /// </summary>
    Task<List<string>> GetRevokedCertificatesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Enumerates Valkey records from the private-only fixed bootstrap resource. A null return is
    /// unavailable discovery — availability must not be published as false. The Status dashboard
    /// consumes this read-only.
    /// </summary>
    Task<List<ServiceInfo>?> GetValkeyServicesAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<List<ServiceInfo>?>(null);

    /// <summary>
    /// Enumerates CertifiedService records from the private-only fixed bootstrap resource. An
    /// absent endpoint, wrong role or malformed body returns null, which callers must treat as an
    /// uncertified fleet and local absence rather than as a successful empty certification list.
    /// </summary>
    Task<List<CertifiedService>?> GetCertifiedServicesAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<List<CertifiedService>?>(null);

    /// <summary>
    /// POSTs one host's signed report (Sentinel Wave 6b).
    /// A replayed report counts as delivered.
    /// </summary>
    Task<bool> ReportHostAsync(HostReport report, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// GETs the collector's current report for every host it has heard from — what the auditor
    /// shows servable hosts from, instead of configuring them.
    /// </summary>
    Task<List<HostReport>> GetHostReportsAsync(CancellationToken cancellationToken = default, bool throwOnError = false)
        => Task.FromResult(new List<HostReport>());

    /// <summary>Signed maintenance plans use bounded versioned documents. By default every method
    /// is a no-op that reports "not supported" or returns nothing.</summary>
    Task<(bool Accepted, string? Error)> PutMaintenanceDocumentAsync(SignedDocument document, CancellationToken cancellationToken = default)
        => Task.FromResult((false, (string?)"not supported"));
    /// <summary>
    /// These maintenance members have default bodies, so implementations that lack maintenance
    /// support still compile. Reads return null or an empty list, and writes return false or a null
    /// draft together with "not supported".
    /// </summary>
    Task<SignedDocument?> GetMaintenanceDocumentAsync(string kind, CancellationToken cancellationToken = default)
        => Task.FromResult<SignedDocument?>(null);
    /// <summary>
    /// An empty list is the default here, so callers cannot distinguish "no drafts" from "not
    /// supported" by the result alone.
    /// </summary>
    Task<List<MaintenanceDraft>> GetMaintenanceDraftsAsync(MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult(new List<MaintenanceDraft>());
    /// <summary>
    /// A null result covers both an unknown id and an implementation without maintenance support.
    /// </summary>
    Task<MaintenanceDraft?> GetMaintenanceDraftAsync(string id, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult<MaintenanceDraft?>(null);
    /// <summary>
    /// The tuple keeps the draft and the error apart, so a rejection can carry its reason instead
    /// of throwing.
    /// </summary>
    Task<(MaintenanceDraft? Draft, string? Error)> PutMaintenanceDraftAsync(SignedDocument document, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((default(MaintenanceDraft), (string?)"not supported"));
    /// <summary>
    /// The default has the same shape as a put: no draft, plus the "not supported" error.
    /// </summary>
    Task<(MaintenanceDraft? Draft, string? Error)> SignMaintenanceDraftAsync(string id, DocumentSignature signature, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((default(MaintenanceDraft), (string?)"not supported"));
    /// <summary>
    /// Accepted is false together with an error whenever the default body is in use.
    /// </summary>
    Task<(bool Accepted, string? Error)> PublishMaintenanceDraftAsync(string id, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((false, (string?)"not supported"));
    /// <summary>
    /// A discard reports the same shape as a publish, so callers can handle both the same way.
    /// </summary>
    Task<(bool Accepted, string? Error)> DiscardMaintenanceDraftAsync(string id, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((false, (string?)"not supported"));
    /// <summary>
    /// A null delivery is returned both for an unknown host and for implementations without
    /// maintenance support.
    /// </summary>
    Task<MaintenanceDelivery?> GetMaintenanceDeliveryAsync(string host, CancellationToken cancellationToken = default)
        => Task.FromResult<MaintenanceDelivery?>(null);

    /// <summary>A host's orders — the writer's admission view. Whole current record with
    /// history embedded; the diff anchor.</summary>
    Task<MaintenanceDelivery?> GetMaintenanceOrdersAsync(string host, CancellationToken cancellationToken = default)
        => Task.FromResult<MaintenanceDelivery?>(null);

    /// <summary>Wave 6i passive adoption summaries: the fixed fleet set or writer-granted subset.</summary>
    Task<List<MaintenanceOrderRecord>> GetMaintenanceOrderRecordsAsync(MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult(new List<MaintenanceOrderRecord>());

    /// <summary>Advisory discovered-node setup roster. Never a MAL order authority.</summary>
    Task<(HostsStatus? Status, string? Error)> GetHostsStatusAsync(MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((default(HostsStatus), (string?)"not supported"));

    /// <summary>Wave 6i agent-proposed plan: Sentinel translates and lands it as a normal draft.
    /// The real Hosts writer sends the narrow proposal verb, not a client-authored signable draft.</summary>
    Task<(MaintenanceDraft? Draft, string? Error)> ProposeMaintenanceAsync(MaintenanceProposal proposal, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((default(MaintenanceDraft), (string?)"not supported"));

    /// <summary>Wave 6j pure status read for the MAL-relayed Hosts approval card: Sentinel
    /// derives the one host's fields byte for byte from the card — the MAL never copies fields.</summary>
    Task<(ProposalProgress? Progress, string? Error)> GetProposalProgressAsync(string draftId, MaintenanceActor? actor = null, CancellationToken cancellationToken = default)
        => Task.FromResult((default(ProposalProgress), (string?)"not supported"));
}
