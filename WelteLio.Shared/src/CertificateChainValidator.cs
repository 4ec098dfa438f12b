using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared;

// Whether a peer presented a certificate this mesh's own CA signed: the general-purpose chain builder, set to trust the pinned CA certificate(s) alone.
public static class CertificateChainValidator
{
    // The URI-SAN scheme a certificate naming the service behind its endpoint carries; `weltelio setup` writes it into every service certificate.
    public const string ServiceIdUriPrefix = "urn:weltelio:service:";

    // id-kp-clientAuth, 1.3.6.1.5.5.7.3.2.
    private const string ClientAuthOid = "1.3.6.1.5.5.7.3.2";

    // Whether the certificate chains to the pinned CA at all - the chain only.
    public static bool ValidateAgainstCa(X509Certificate2 certificate, string caCertificatePath)
        => ValidateAgainstCa(certificate, caCertificatePath, out _);

    public static bool ValidateAgainstCa(X509Certificate2 certificate, X509Certificate2 caCertificate)
        => ValidateAgainstCa(certificate, caCertificate, out _);

    // As ValidateAgainstCa, but saying why it declined - a chain error, or the revoked certificate the chain ran into - for the caller's diagnostic log.
    public static bool ValidateAgainstCa(X509Certificate2 certificate, string caCertificatePath, out string? failure)
        => ValidateAgainstCa(certificate, caCertificatePath, null, out failure);

    // As that, and besides the chain, what the certificate on offer names: when `expected` says a host, that host must be one of the certificate's subject
    // alternative names (an IP address compared by value, any other host name case-insensitively); when it says a service id, that id must be among its URI SANs.
    public static bool ValidateAgainstCa(X509Certificate2 certificate, string caCertificatePath, PeerExpectation? expected, out string? failure)
    {
        failure = null;

        if (certificate is null)
        {
            failure = "the peer sent no certificate";
            return false;
        }

        // This check gives a clearer message than the import error would for a missing path.
        if (!File.Exists(caCertificatePath))
        {
            failure = $"the pinned CA file {caCertificatePath} does not exist";
            return false;
        }

        // The certificates read from the pin file are owned here and disposed once validation has finished.
        X509Certificate2Collection ca = new();
        try
        {
            ca.ImportFromPemFile(caCertificatePath);
        }
        catch (Exception exception)
        {
            failure = $"the pinned CA file {caCertificatePath} can't be read: {exception.Message}";
            return false;
        }

        try
        {
            return ValidateAgainstCa(certificate, ca, expected, out failure);
        }
        finally
        {
            // These certificates were created here, so they are disposed here. The overload taking
            // a caller's CA object leaves that object to the caller.
            foreach (X509Certificate2 member in ca)
                member.Dispose();
        }
    }

    // As ValidateAgainstCa, but for a caller that already holds the CA certificate object rather than its path.
    public static bool ValidateAgainstCa(X509Certificate2 certificate, X509Certificate2 caCertificate, out string? failure)
        => ValidateAgainstCa(certificate, new X509Certificate2Collection(caCertificate), null, out failure);

    // The primitive every other overload delegates to - the set of certificates the chain builder may trust is given directly.
    public static bool ValidateAgainstCa(X509Certificate2 certificate, X509Certificate2Collection ca, PeerExpectation? expected, out string? failure)
    {
        failure = null;

        if (certificate is null)
        {
            failure = "the peer sent no certificate";
            return false;
        }

        // Only the self-signed members of the pin are trusted as roots; any other member is only offered to the chain builder as building material.
        List<X509Certificate2> roots = ca.Where(IsSelfSigned).ToList();
        // A pin that is empty, or that holds only intermediates, can anchor nothing.
        if (roots.Count == 0)
        {
            failure = "the pinned CA holds no root certificate";
            return false;
        }

        using X509Chain chain = new();
        // Custom root trust keeps the machine's root store out of it, so only the self-signed
        // members of the pin can anchor a chain.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        foreach (X509Certificate2 root in roots)
            chain.ChainPolicy.CustomTrustStore.Add(root);

        // The whole pin, roots included, goes in as building material, so a peer that sends only
        // its leaf still chains through an intermediate held in the pin.
        chain.ChainPolicy.ExtraStore.AddRange(ca);

        // Revocation is checked below against the mesh's own revocation list, after the chain has built.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        if (!chain.Build(certificate))
        {
            // Several chain elements can report the same flag, so each is listed once.
            List<X509ChainStatusFlags> statuses = chain.ChainStatus.Select(s => s.Status).Distinct().ToList();
            string detail = string.Join(", ", statuses);

            // A signature failure, or an untrusted/partial chain whose issuer name is one of the pinned certificates, points at a regenerated CA.
            bool issuedByHeldCa = statuses.Contains(X509ChainStatusFlags.NotSignatureValid) ||
                                  statuses.Any(f => f is X509ChainStatusFlags.UntrustedRoot or X509ChainStatusFlags.PartialChain) &&
                                  ca.Any(c => c.SubjectName.RawData.AsSpan().SequenceEqual(certificate.IssuerName.RawData));

            // Only one hint is given, in this order of precedence: name constraint, then
            // regenerated CA, then validity period. The regenerated-CA test passes on
            // NotSignatureValid alone, because && binds tighter than ||; an untrusted or partial
            // chain also needs the issuer name to equal a pinned subject byte for byte.
            string nameHint = statuses.Contains(X509ChainStatusFlags.HasNotPermittedNameConstraint)
                ? " - it carries a name outside the domains Sentinel's intermediate may sign (`weltelio ca sign ... --domain`)"
                : issuedByHeldCa
                    ? " - the certificate names this CA as its issuer but was not signed by its key: the CA behind it has been regenerated"
                    : statuses.Contains(X509ChainStatusFlags.NotTimeValid)
                        ? " - a certificate in the chain has expired (or is not yet valid)"
                        : string.Empty;
            // Only the first root is named, even when the pin holds several.
            failure = $"peer certificate [{Describe(certificate)}] does not chain to the pinned CA [{Describe(roots[0])}]: {(detail.Length > 0 ? detail : "unknown chain error")}{nameHint}";
            return false;
        }

        // A certificate in the chain that has been revoked may not be trusted.
        X509Certificate2? revoked = RevokedCertificates.FirstRevoked(chain);
        // Revocation is looked at only once the chain has built, so an unchainable certificate is
        // reported as a chain failure even if it is revoked.
        if (revoked is not null)
        {
            failure = $"certificate [{Describe(revoked)}] in the peer's chain is revoked (serial {revoked.SerialNumber})";
            return false;
        }

        // A null expectation leaves the result to the chain and revocation checks alone.
        if (expected is not null)
        {
            if (!Names(certificate, expected, out failure))
                return false;
        }

        return true;
    }

    // Whether a client certificate is a mesh client's - `ValidateAgainstCa` against the pinned CA, then the Client Authentication usage (when the certificate
    // carries the Enhanced Key Usage extension at all) and a service id among its SANs.
    public static bool ValidateClient(X509Certificate2 certificate, string caCertificatePath, out string? failure)
    {
        // No expectation is passed, so any mesh service is accepted here; the only service rule is
        // that the certificate names one.
        if (!ValidateAgainstCa(certificate, caCertificatePath, null, out failure))
            return false;

        X509EnhancedKeyUsageExtension? eku = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
        // A certificate without the EKU extension passes for any use; one that carries it must
        // list clientAuth.
        if (eku?.EnhancedKeyUsages is { } usages && !usages.Cast<Oid>().Any(o => o.Value == ClientAuthOid))
        {
            failure = $"client certificate [{Describe(certificate)}] is not for client authentication";
            return false;
        }

        // A client certificate must name the service it belongs to.
        if (ServiceIdOf(certificate) is null)
        {
            failure = $"client certificate [{Describe(certificate)}] names no service";
            return false;
        }

        return true;
    }

    // Whether a certificate is the expected peer: a host expectation compares IP addresses by value and other host names case-insensitively against the
    // subject alternative names; a service-id expectation compares the URI SAN (ServiceIdUriPrefix + the escaped id) ordinally.
    public static bool Names(X509Certificate2 certificate, PeerExpectation expected, out string? failure)
    {
        failure = null;
        var (names, addresses, serviceIds) = SubjectAlternativeNames(certificate);

        // Host and service id are checked independently. When both are set, both must match, and
        // an empty value skips its check.
        if (!string.IsNullOrEmpty(expected.Host))
        {
            // SANs carry no square brackets and no trailing dot, so the dialed host is compared without them.
            string expectedHost = expected.Host.Trim('[', ']').TrimEnd('.');
            bool matches = IPAddress.TryParse(expectedHost, out IPAddress? expectedAddress)
                ? addresses.Any(a => a.Equals(expectedAddress))
                : names.Any(n => string.Equals(n, expectedHost, StringComparison.OrdinalIgnoreCase));
            if (!matches)
            {
                failure = $"peer certificate [{Describe(certificate)}] is not for '{expectedHost}' (it names {string.Join(", ", names.Concat(addresses.Select(a => a.ToString())))})";
                return false;
            }
        }

        if (!string.IsNullOrEmpty(expected.ServiceId))
        {
            // For example, id "a b" gives "urn:weltelio:service:a%20b". The comparison is ordinal,
            // so the certificate must carry exactly this escaping.
            string expectedUri = ServiceIdUriPrefix + Uri.EscapeDataString(expected.ServiceId);
            if (!serviceIds.Contains(expectedUri, StringComparer.Ordinal))
            {
                failure = $"peer certificate [{Describe(certificate)}] is not service {expected.ServiceId}'s (it carries {(serviceIds.Count == 0 ? "no service id" : string.Join(", ", serviceIds))})";
                return false;
            }
        }

        return true;
    }

    // The service id a certificate names in its URI SANs, or null when it names none.
    public static string? ServiceIdOf(X509Certificate2 certificate)
        => SubjectAlternativeNames(certificate).Item3
            .Where(u => u.StartsWith(ServiceIdUriPrefix, StringComparison.Ordinal))
            .Select(u => Uri.UnescapeDataString(u[ServiceIdUriPrefix.Length..]))
            .FirstOrDefault();

    // The subject alternative names of a certificate - dNSNames, iPAddress entries, and uniformResourceIdentifier URIs. A certificate without the extension
    // names nothing.
    public static (List<string> Names, List<IPAddress> Addresses, List<string> Uris) SubjectAlternativeNames(X509Certificate2 certificate)
    {
        List<string> names = [];
        List<IPAddress> addresses = [];
        List<string> uris = [];

        X509Extension? san = certificate.Extensions["2.5.29.17"];
        if (san is null)
            return (names, addresses, uris);

        try
        {
            AsnReader reader = new(san.RawData, AsnEncodingRules.DER);
            AsnReader sans = reader.ReadSequence();
            while (sans.HasData)
            {
                Asn1Tag tag = sans.PeekTag();
                // Any universal or application tag is stepped over rather than failing the whole
                // read.
                if (tag.TagClass != TagClass.ContextSpecific)
                {
                    sans.ReadEncodedValue();
                    continue;
                }

                // These are the implicit GeneralName tags. Other choices, such as otherName or
                // directoryName, are skipped whole.
                switch (tag.TagValue)
                {
                    case 2: // dNSName
                        names.Add(sans.ReadCharacterString(UniversalTagNumber.IA5String, new Asn1Tag(TagClass.ContextSpecific, 2)));
                        break;
                    case 6: // uniformResourceIdentifier
                        uris.Add(sans.ReadCharacterString(UniversalTagNumber.IA5String, new Asn1Tag(TagClass.ContextSpecific, 6)));
                        break;
                    case 7: // iPAddress
                        // Four octets give an IPv4 address and sixteen an IPv6 address.
                        addresses.Add(new IPAddress(sans.ReadOctetString(new Asn1Tag(TagClass.ContextSpecific, 7))));
                        break;
                    default:
                        sans.ReadEncodedValue();
                        break;
                }
            }
        }
        catch (AsnContentException)
        {
            // Malformed extension content: only the names read before it are returned.
        }

        return (names, addresses, uris);
    }

    // A CA certificate - subject equal to issuer, and a chain that builds with it as the sole trust anchor.
    public static bool IsSelfSigned(X509Certificate2 certificate)
    {
        // The DER names are compared byte for byte first, so most certificates are rejected
        // without building a chain.
        if (!certificate.SubjectName.RawData.AsSpan().SequenceEqual(certificate.IssuerName.RawData))
            return false;

        using X509Chain chain = new();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(certificate);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        // Validity is ignored here, so an expired root still counts as a root; the main chain
        // build then reports NotTimeValid rather than "holds no root".
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
        // This succeeds only if the certificate verifies under its own key, so a certificate whose
        // subject merely equals its issuer is not taken as a root.
        return chain.Build(certificate);
    }

    private static string Describe(X509Certificate2 certificate)
        => $"subject {certificate.Subject}, issuer {certificate.Issuer}, sha1 {certificate.Thumbprint}, valid {certificate.NotBefore:yyyy-MM-dd}..{certificate.NotAfter:yyyy-MM-dd}";
}
