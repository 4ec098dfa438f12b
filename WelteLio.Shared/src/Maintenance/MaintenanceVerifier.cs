using System.Security.Cryptography;
using System.Text.Json;
using WelteLio.Shared.Models;

namespace WelteLio.Shared.Maintenance;

/// <summary>A policy a keyring's human keys signed, within the boundaries the hosts' root draws.</summary>
public sealed record VerifiedPolicy(MaintenancePolicy Policy, IReadOnlyList<MaintenanceKey> SignedBy);

/// <summary>An order a keyring's human keys signed, still to check against the host it names.</summary>
public sealed record VerifiedOrder(MaintenanceOrder Order, IReadOnlyList<MaintenanceKey> SignedBy);

/// <summary>
/// Checking the maintenance root's signatures.
///
/// <para>
/// Everything below begins with the root's fingerprint a host has pinned: the keyring must be the
/// root's, signed BY the root; the policy and the orders must be signed by keys the keyring names;
/// a policy must be free of problems; an order names this host and no age is run past.
/// </para>
/// </summary>
public static class MaintenanceVerifier
{
    /// <summary>
    /// The keyring a host installs, checked against the root fingerprint it has pinned and against
    /// the keyring it already has (a keyring never goes backwards).
    /// </summary>
    public static MaintenanceKeyring VerifyKeyring(SignedDocument document, string? pinnedRootFingerprint, long haveSerial)
    {
        // The kind is checked first so a policy or order can't be read as a keyring.
        if (document.Kind != "keyring") throw new MaintenanceSignatureException($"A {document.Kind} isn't a keyring.");
        var keyring = document.Read<MaintenanceKeyring>();
        string fingerprint;
        // An unreadable root key surfaces as a signature failure, so callers handle one exception
        // type.
        try { fingerprint = MaintenanceKeys.FingerprintOf(keyring.RootPublicKeyPem); }
        catch (Exception e) when (e is ArgumentException or CryptographicException)
        {
            throw new MaintenanceSignatureException("The keyring names no readable maintenance root.");
        }
        // The pin is checked before the signature: a keyring self-signed by some other root would
        // otherwise verify against its own key.
        if (fingerprint != MaintenanceKeys.Normalize(pinnedRootFingerprint))
            throw new MaintenanceSignatureException($"The keyring is of maintenance root {fingerprint[..16]}..., this host pinned another.");
        // Only after the pin matches does the keyring's own root key count as proof.
        if (!document.IsSignedBy(keyring.RootPublicKeyPem))
            throw new MaintenanceSignatureException("The keyring isn't signed by its maintenance root.");
        // An equal serial passes, so the same keyring may be installed again; only a lower one is
        // refused.
        if (keyring.Serial < haveSerial)
            throw new MaintenanceSignatureException($"Keyring {keyring.Serial} is older than the one this host has ({haveSerial}).");
        // A quorum of 0 or less would let a quorum-needing document pass with any single
        // signature.
        if (keyring.Quorum < 1) throw new MaintenanceSignatureException("A keyring's quorum is 1 at least.");
        return keyring;
    }

    /// <summary>
    /// A policy a keyring's human keys signed, against the profiles this host knows. Signing it is
    /// one thing; installing one with problems is another.
    /// </summary>
    public static VerifiedPolicy VerifyPolicy(SignedDocument document, MaintenanceKeyring keyring, IReadOnlyCollection<int>? knownProfiles, DateTimeOffset now)
    {
        if (document.Kind != "policy") throw new MaintenanceSignatureException($"A {document.Kind} isn't a policy.");
        var policy = document.Read<MaintenancePolicy>();
        // Signers are counted after de-duplication, so two keys of one person count once toward
        // the quorum.
        var signers = Signers(document, keyring);
        if (signers.Count == 0) throw new MaintenanceSignatureException($"Policy {policy.Serial} isn't signed by a key of keyring {keyring.Serial}.");
        // When the policy needs no quorum, one signer passes, already guaranteed by the check
        // above.
        if (signers.Count < Needed(policy, keyring))
            throw new MaintenanceSignatureException($"Policy {policy.Serial} sets hardening: it needs {keyring.Quorum} signatures of different administrators, it has {signers.Count} " +
                $"({string.Join(", ", signers.Select(s => s.Name))}).");
        if (policy.Problems(knownProfiles) is { Count: > 0 } problems)
            throw new MaintenanceSignatureException($"Policy {policy.Serial}: {string.Join("; ", problems)}.");
        // Expiry is exclusive: at exactly ExpiresAt the policy is already refused.
        if (now >= policy.ExpiresAt) throw new MaintenanceSignatureException($"Policy {policy.Serial} expired at {policy.ExpiresAt:yyyy-MM-dd HH:mm} UTC.");
        return new VerifiedPolicy(policy, signers);
    }

    /// <summary>The keyring's own keys that signed the document - each person once, whatever came with them.</summary>
    public static IReadOnlyList<MaintenanceKey> Signers(SignedDocument document, MaintenanceKeyring keyring) =>
        keyring.Keys.Where(document.IsSignedBy)
              .DistinctBy(k => MaintenanceKeys.IdOf(k.PublicKeyPem))
              .DistinctBy(k => k.Person, StringComparer.Ordinal)
              .ToList();

    /// <summary>How many distinct signatures a policy needs: one, or the keyring's <see cref="MaintenanceKeyring.Quorum"/> when the policy needs a quorum.</summary>
    public static int Needed(MaintenancePolicy policy, MaintenanceKeyring keyring) => policy.NeedsQuorum ? keyring.Quorum : 1;

    /// <summary>
    /// How many distinct signatures an order needs - see <see cref="MaintenanceOrder.NeedsQuorumOn"/>
    /// for what turns the quorum on, given whether the host this copy reaches runs Sentinel.
    /// </summary>
    public static int Needed(MaintenanceOrder order, MaintenanceKeyring keyring, bool sentinelHost = false) =>
        order.NeedsQuorumOn(sentinelHost) ? keyring.Quorum : 1;

    /// <summary>
    /// <see cref="Needed"/> over a document whatever it is: a policy or an order; anything else is
    /// signed by the maintenance root.
    /// </summary>
    /// <param name="runsSentinel">Whether a host runs Sentinel.</param>
    public static int Needed(SignedDocument document, MaintenanceKeyring keyring, Func<string, bool>? runsSentinel = null) => document.Kind switch
    {
        "policy" => Needed(document.Read<MaintenancePolicy>(), keyring),
        "order" => NeededForOrder(document.Read<MaintenanceOrder>(), keyring, runsSentinel),
        _ => throw new MaintenanceSignatureException($"A {document.Kind} is signed by the maintenance root, not by keys of the keyring."),
    };

    /// <summary>
    /// Without a runsSentinel lookup no host is taken as running Sentinel, so only the order's own
    /// quorum rule applies.
    /// </summary>
    private static int NeededForOrder(MaintenanceOrder order, MaintenanceKeyring keyring, Func<string, bool>? runsSentinel) =>
        Needed(order, keyring, runsSentinel is not null && order.Hosts.Any(runsSentinel));

    /// <summary>
    /// An order a keyring's human keys signed, addressed to this host, within its window and not run
    /// here before.
    /// </summary>
    public static VerifiedOrder VerifyOrder(SignedDocument document, MaintenanceKeyring keyring, string host, DateTimeOffset now, IReadOnlyCollection<string>? seen = null, bool sentinelHost = false)
    {
        if (document.Kind != "order") throw new MaintenanceSignatureException($"A {document.Kind} isn't an order.");
        var order = document.Read<MaintenanceOrder>();
        var subject = "Order " + OrderOutcome.SafeId(order.Id);
        // Shape problems are reported before signatures are counted, so a malformed order is
        // refused whoever signed it.
        if (order.Problems() is { Count: > 0 } problems)
            throw new MaintenanceSignatureException($"{subject}: {string.Join("; ", problems)}.");
        var signers = Signers(document, keyring);
        if (signers.Count == 0) throw new MaintenanceSignatureException($"{subject} isn't signed by a key of keyring {keyring.Serial}.");
        // The message picks its reason from NeedsQuorum; otherwise the quorum came from the
        // Sentinel host.
        if (signers.Count < Needed(order, keyring, sentinelHost))
            throw new MaintenanceSignatureException($"{subject} {(order.NeedsQuorum ? "rolls hardening back" : $"is a {order.Action} on a host that runs Sentinel")}: it needs {keyring.Quorum} signatures of different administrators, it has {signers.Count} " +
                $"({string.Join(", ", signers.Select(s => s.Name))}).");
        if (now >= order.ExpiresAt) throw new MaintenanceSignatureException($"{subject} expired at {order.ExpiresAt:yyyy-MM-dd HH:mm} UTC.");
        // A small clock skew, IssuedAhead, is tolerated; an order issued further in the future is
        // refused until this host's clock reaches it.
        if (order.IssuedAt > now + MaintenanceOrder.IssuedAhead)
            throw new MaintenanceSignatureException($"{subject} is issued at {order.IssuedAt:yyyy-MM-dd HH:mm} UTC, ahead of this host's clock: not yet.");
        // A null host skips the addressing check, so callers that aren't a host can verify the
        // signatures alone.
        if (host is not null && !order.Names(host)) throw new MaintenanceSignatureException($"{subject} doesn't name {host}.");
        // Replay is refused only when the caller passes the ids it has run; without them an order
        // could verify again.
        if (seen is not null && seen.Contains(order.Id)) throw new MaintenanceSignatureException($"{subject} was run here before: an order runs once.");
        return new VerifiedOrder(order, signers);
    }
}
