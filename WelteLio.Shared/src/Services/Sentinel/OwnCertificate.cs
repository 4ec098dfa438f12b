using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WelteLio.Shared.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// This fabric's own mTLS client certificate (Sentinel Wave 7e) — the certificate the
/// <c>ServiceCertificateManager</c> materializes (key+cert+chain PEM) and the per-storage-path
/// selector loads. Null (every outbound call sends no client certificate) until something is
/// materialized — Wave 7e's fully backwards-compatible opt-in.
/// </summary>
public static class OwnCertificate
{
    /// <summary>
    /// This counter is changed only through Interlocked and read through Volatile, because any
    /// thread may call Get.
    /// </summary>
    private static int _generation;
    /// <summary>
    /// This holds the thumbprint from the previous observation, or null when no usable certificate
    /// was seen. It is swapped atomically in Get.
    /// </summary>
    private static string? _lastSeen;

    /// <summary>Incremented when the held certificate's identity changes — issuance converging,
    /// not renewal specifically (Wave 7e/7b). Only ever moves on an OBSERVATION: see the note on
    /// <see cref="Get"/>.</summary>
    public static int Generation => Volatile.Read(ref _generation);

    /// <summary>
    /// Each call moves the counter by exactly one, so observers can compare generations without
    /// taking a lock.
    /// </summary>
    internal static void NotifyRenewed() => Interlocked.Increment(ref _generation);

    /// <summary>
    /// The selector's own certificate, if one is materialized, non-expired and carries its private
    /// key. Caches one <see cref="InternalCertificateSelector"/> per
    /// (<paramref name="storagePath"/>, registration, marker presence).
    /// The registration fallback is keyed too: a pod started before its materializer wrote any
    /// file learns its real identity when registration finally commits, with no restart.
    /// </summary>
    /// <remarks>
    /// An expired, not yet valid or key-less current certificate has no selectable identity, and
    /// null is returned until a usable one is present.
    /// </remarks>
    public static X509Certificate2? Get(
        string storagePath,
        ISentinelRegistrationService? registration,
        ISelfIssuedCertificateMarker? selfMarker)
    {
        // A blank path returns null before any selector is created, and the generation does not
        // move.
        if (string.IsNullOrEmpty(storagePath)) return null;

        // One selector is reused for each key, so repeated calls do not reload certificate files
        // into a new selector.
        var current = SelectorFor(storagePath, registration, selfMarker).GetCurrentCertificate();
        // The clock is read once, so the NotBefore and NotAfter bounds are checked against the
        // same instant.
        var now = DateTime.UtcNow;
        // NotAfter is exclusive and NotBefore inclusive. Both are converted to UTC because
        // X509Certificate2 reports them in local time.
        var own = current is not null && current.HasPrivateKey && current.NotBefore.ToUniversalTime() <= now && now < current.NotAfter.ToUniversalTime() ? current : null;

        // Rotation, observed at the only point where "now" is read.
        //
        // Observing the thumbprint whenever this is read means a change of identity cannot be
        // missed while something still asks who we are, and reading it early cannot disturb
        // anything it is compared against.
        var id = own?.Thumbprint;
        // This swaps in the new thumbprint and bumps the generation only if it differs. A change
        // from null to a certificate, or from a certificate to null, also counts; null followed by
        // null does not.
        if (!string.Equals(Interlocked.Exchange(ref _lastSeen, id), id, StringComparison.Ordinal)) NotifyRenewed();

        // The returned certificate is the selector's own instance, so it is not copied here.
        return own;
    }

    /// <summary>
    /// This cache only grows, with one entry for each distinct path, registration instance and
    /// marker-presence combination.
    /// </summary>
    private static readonly ConcurrentDictionary<string, InternalCertificateSelector> Selectors = new();

    /// <summary>
    /// Example key: "/data/certs|0|1" means no registration was supplied and a marker is present.
    /// RuntimeHelpers.GetHashCode uses object identity, so two separate registration instances
    /// normally get separate selectors.
    /// </summary>
    internal static InternalCertificateSelector SelectorFor(
        string storagePath,
        ISentinelRegistrationService? registration,
        ISelfIssuedCertificateMarker? selfMarker) =>
        Selectors.GetOrAdd(
            // The marker is part of the selector's identity exactly like the registration
            // is: a process that never issues one (Sentinel itself) must keep the open class gate.
            $"{storagePath}|{(registration is null ? 0 : RuntimeHelpers.GetHashCode(registration))}|{(selfMarker is null ? 0 : 1)}",
            _ => new InternalCertificateSelector(storagePath, registration, selfMarker, null));

    /// <summary>
    /// Base64url SHA-256 of the certificate's DER encoding. Chain-free, so a client can fix the
    /// expected thumbprint at connection level before it has a chain to offer.
    /// </summary>
    public static string Thumbprint(X509Certificate2 certificate) =>
        Base64UrlEncoder.Encode(SHA256.HashData(certificate.RawData));
}

/// <summary>
/// Immutable revocation snapshot pushed by Sentinel (Wave 7g) — the SINGLE writer of this set.
/// Independent of the Wave 7e client material: this set GATES which certificates are honoured.
/// </summary>
public static class RevokedCertificates
{
    /// <summary>
    /// This stays null until the first Replace call, which is how a snapshot that was never fetched
    /// is told apart from one that is empty.
    /// </summary>
    public static DateTimeOffset? RefreshedAt { get; private set; }

    /// <summary>Installs a snapshot, trimming each serial and dropping empty ones. Matching is
    /// case-insensitive.</summary>
    public static void Replace(IEnumerable<string> serials)
    {
        // Elements must not be null, because Trim is called on each one.
        var keyed = serials.Select(s => s.Trim());
        // The new set is fully built before it is assigned, so readers see either the whole old
        // snapshot or the whole new one.
        _serials = new HashSet<string>(keyed.Where(s => s.Length > 0), StringComparer.OrdinalIgnoreCase);
        // The timestamp is set after the swap, so a non-null RefreshedAt always means some
        // snapshot has already been installed.
        RefreshedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>Whether a certificate's serial is in the current snapshot.</summary>
    public static bool Contains(string serial) => _serials.Contains(serial);

    /// <summary>
    /// The first chain element whose serial is in the current snapshot, or null.
    /// The snapshot is empty until the first successful fetch (<see cref="RefreshedAt"/> null).
    /// </summary>
    public static X509Certificate2? FirstRevoked(X509Chain chain) =>
        chain.ChainElements.Select(e => e.Certificate).FirstOrDefault(c => _serials.Contains(c.SerialNumber));

    /// <summary>
    /// The field is volatile so that a newly published reference is seen by other threads. The sets
    /// themselves are never changed after they are built.
    /// </summary>
    private static volatile HashSet<string> _serials = new(StringComparer.OrdinalIgnoreCase);
}
