using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Sender-constrained bearer tokens (RFC 8705): a token carrying this claim is ACCEPTED ONLY on a
/// connection whose client certificate matches the thumbprint inside it.
///
/// <para>
/// <b>Why it exists.</b> Bearer-only tokens give the fabric two identity architectures: between
/// services it is certificate identity plus an attested role, on user traffic the gateway's
/// forwarded user contract. A stolen service token is therefore replayable from ANY host until it
/// expires. Binding makes that impossible: the token is useless without the private key of the
/// certificate it was issued against, which never leaves its pod.
/// </para>
///
/// <para>
/// <b>What is deliberately NOT bound</b> is forwarded USER tokens, for the same reason the plain
/// contract's wire shape never changes: the gateway replays them on routed services' connections,
/// which would by definition present a cert the user's token never named. The user leg is
/// protected by the per-route ASSURANCE floor and the gateway's signing key; the service leg by
/// binding. Two different defences for two different actors, named here once.
/// </para>
///
/// <para>
/// <b>Enforcement is opt-in and CONFIGURATION-driven</b>, not flag-driven: a process refuses an
/// unbound service token only when it is told which certificate it serves
/// (<see cref="OwnCertificate.Get"/> non-null). Clusters without certificates — the existing test
/// fabric — are byte-for-byte unchanged, so the rollout needs no coordinated flip day.
/// </para>
/// </summary>
public static class CertificateBinding
{
    /// <summary>The JWT confirmation claim. Value is a compact JSON object:
    /// <c>{"x5t#S256":"&lt;base64url SHA-256 of the certificate DER&gt;"}</c>.</summary>
    public const string ConfirmationClaim = "cnf";

    /// <summary>The confirmation member (RFC 8705 §4.2).</summary>
    public const string ThumbprintMember = "x5t#S256";

    /// <summary>The <c>cnf</c> claim object for a certificate — the single place the member name
    /// is assembled, so minting and verification cannot diverge.</summary>
    public static string ConfirmationFor(X509Certificate2 certificate) =>
        System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
        {
            [ThumbprintMember] = OwnCertificate.Thumbprint(certificate),
        });

    /// <summary>The certificate thumbprint a principal is bound to (null = unbound token).</summary>
    public static string? BoundThumbprint(ClaimsPrincipal principal)
    {
        // The first "cnf" claim is the one read; any later ones are ignored.
        var cnf = principal.FindFirst(ConfirmationClaim)?.Value;
        // No claim, or an empty one, means the token is unbound, and null carries that meaning to
        // Accepts.
        if (string.IsNullOrEmpty(cnf)) return null;
        try
        {
            // The document holds pooled buffers, so it is disposed once the member has been read.
            using var doc = System.Text.Json.JsonDocument.Parse(cnf);
            // Valid JSON that has no x5t#S256 member also yields null, so it is treated the same
            // as an unbound token.
            return doc.RootElement.TryGetProperty(ThumbprintMember, out var t)
                ? t.GetString()
                : null;
        }
        catch (System.Text.Json.JsonException)
        {
            // An empty string is not null, so Accepts treats the token as bound. No real
            // thumbprint is ever empty, so the token can never match a certificate.
            return string.Empty;                      // malformed binding matches nothing
        }
    }

    /// <summary>
    /// Whether a principal may be accepted on a connection presenting <paramref name="clientCertificate"/>.
    /// A bound token requires the exact certificate; whenever a certificate is presented, it must
    /// name the token's owner. An unbound token on a connection without a certificate is acceptable
    /// (legacy clusters, forwarded user tokens).
    /// </summary>
    public static bool Accepts(ClaimsPrincipal principal, X509Certificate2? clientCertificate, out string? failure)
    {
        failure = null;
        // Null here means unbound. Any other value, including an empty string, makes the
        // certificate check below mandatory.
        var bound = BoundThumbprint(principal);

        // A bound token needs a certificate, and exactly the one it names: an unauthenticated
        // connection replaying a leaked service token is what binding exists to prevent.
        if (bound is not null)
        {
            // Both sides are compared as base64url SHA-256 of the DER, computed by the same
            // Thumbprint method, so a plain ordinal string comparison is enough.
            if (clientCertificate is null || OwnCertificate.Thumbprint(clientCertificate) != bound)
            {
                // The two messages distinguish a missing certificate from a mismatched one, so
                // logs show which case rejected the request.
                failure = clientCertificate is null
                    ? "the token is bound to a certificate, and the connection presented none"
                    : "the token is bound to another certificate than the connection's";
                return false;
            }
        }

        // THE TOKEN'S IDENTITY MUST BE THE CERTIFICATE'S. Two service certs from the same CA are
        // otherwise mutually usable: the cert authenticates "who am I", and this check ties it to
        // "whose token is this", so `owner == certificate subject` admits exactly the tokens that
        // party holds.
        if (clientCertificate is not null)
        {
            // This check runs even for unbound tokens whenever a certificate is presented, so an
            // unbound token on an mTLS connection must still belong to the certificate's owner.
            var serviceId = CertificateChainValidator.ServiceIdOf(clientCertificate);
            // The owner is taken from "sub", falling back to the NameIdentifier claim type, which
            // covers handlers that map "sub" on inbound tokens.
            var owner = principal.FindFirst("sub")?.Value
                        ?? principal.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            // If the certificate carries no service id, the request is rejected even when the
            // token has no owner; a null never matches a null here.
            if (serviceId is null || !string.Equals(serviceId, owner, StringComparison.Ordinal))
            {
                // Each side falls back to placeholder wording when it is null, so the message
                // never prints an empty name.
                failure = $"the connection's certificate is {serviceId ?? "no service's"}, the token {owner ?? "nobody's"}";
                return false;
            }
        }
        // This is reached for an unbound token on a connection without a certificate, or once both
        // checks above have passed.
        return true;
    }
}
