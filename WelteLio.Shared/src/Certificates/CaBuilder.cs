using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace WelteLio.Shared.Certificates;

/// <summary>
///     Builds the cluster's private CA with System.Security.Cryptography - no openssl, no external tooling: a self-signed
///     root, and intermediates signed by it that carry a Name Constraints extension fencing the names their leaves may
///     hold to the permitted domains and the private address ranges.
/// </summary>
public static class CaBuilder
{
    /// <summary>The root's lifetime: twenty years.</summary>
    public static readonly TimeSpan RootLifetime = TimeSpan.FromDays(365 * 20);

    /// <summary>An intermediate's lifetime: two years, never past the root that signs it.</summary>
    public static readonly TimeSpan IntermediateLifetime = TimeSpan.FromDays(365 * 2);

    /// <summary>The private IP ranges (IPv4 + IPv6: RFC 1918, loopback, ULA) - every intermediate permits these as IP literals, for hosts written as addresses.</summary>
    public static readonly IReadOnlyList<(IPAddress Address, IPAddress Mask)> PrivateNetworks =
    [
        (IPAddress.Parse("10.0.0.0"), IPAddress.Parse("255.0.0.0")),
        (IPAddress.Parse("172.16.0.0"), IPAddress.Parse("255.240.0.0")),
        (IPAddress.Parse("192.168.0.0"), IPAddress.Parse("255.255.0.0")),
        (IPAddress.Parse("127.0.0.0"), IPAddress.Parse("255.0.0.0")),
        (IPAddress.Parse("fc00::"), IPAddress.Parse("fe00::")),
        (IPAddress.Parse("::1"), IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff")),
    ];

    /// <summary>A self-signed, self-CA-flagged certificate - a self-contained root CA. Returns the certificate, and
    /// the key (the caller encrypts it with a passphrase - <see cref="EncryptKey"/> - and saves the PEM next to it).</summary>
    public static (X509Certificate2 Certificate, RSA Key) CreateRoot(string name = "WelteLio Root CA")
    {
        RSA key = RSA.Create(4096);
        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Path length 1 lets the root sign intermediates, and those intermediates may sign only
        // leaves.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 1, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.KeyCertSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // Backdating by a day keeps the certificate valid on machines whose clock runs slightly
        // behind.
        return (request.CreateSelfSigned(now.AddDays(-1), now.Add(RootLifetime)), key);
    }

    /// <summary>
    ///     The first half of a CA rotation: a fresh intermediate key, plus the PEM signing request the root holder signs
    ///     (<see cref="SignIntermediate" />).
    /// </summary>
    public static (RSA Key, string CsrPem) CreateIntermediateRequest(string name)
    {
        RSA key = RSA.Create(4096);
        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return (key, request.CreateSigningRequestPem());
    }

    /// <summary>
    ///     Signs an intermediate from a CSR with Name Constraints (the permitted DNS subtrees + the private IP ranges)
    ///     added: the names of the leaves under it are fenced by the chain itself. Only the CSR's key is taken; the
    ///     intermediate is issued under CN = <paramref name="name" />, whatever the request asked for.
    /// </summary>
    public static X509Certificate2 SignIntermediate(
        X509Certificate2 root,
        RSA rootKey,
        string csrPem,
        string name,
        IReadOnlyList<string> permittedDomains)
    {
        // An empty list would leave no permitted DNS subtree, so the CA could name private
        // addresses only.
        if (permittedDomains.Count == 0)
            throw new ArgumentException("An intermediate needs at least one permitted domain (e.g. internal).",
                nameof(permittedDomains));
        CertificateRequest requested = CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1);
        // A CSR carries its key and nothing else - never its own identity.
        var signed = new CertificateRequest(new X500DistinguishedName("CN=" + name),
            requested.PublicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Path length 0 means this intermediate can issue leaves but no further CAs.
        signed.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
        signed.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.KeyCertSign, true));
        signed.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(signed.PublicKey, false));
        // The key identifier ties this certificate to the root's subject key, so chain builders
        // can find the issuer.
        signed.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(root, true, false));
        // Marked critical, so a verifier that cannot apply the constraints rejects the chain
        // instead of ignoring them.
        signed.CertificateExtensions.Add(NameConstraints(permittedDomains, PrivateNetworks));
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // The lifetime ends with the root that issues it - a chain never extends past its issuer.
        DateTimeOffset notAfter = now.Add(IntermediateLifetime) < root.NotAfter ? now.Add(IntermediateLifetime) : root.NotAfter.ToUniversalTime();
        // Signing needs the root's private key: the certificate's own if it carries one, otherwise the supplied key.
        X509Certificate2 signer = root.HasPrivateKey ? root : root.CopyWithPrivateKey(rootKey);
        try
        {
            // Sixteen random bytes give a serial that is unpredictable and, in practice, never
            // repeats.
            byte[] serialNumber = RandomNumberGenerator.GetBytes(16);
            return signed.Create(signer, now.AddDays(-1), notAfter, serialNumber);
        }
        finally
        {
            // Only a copy made here is disposed; the caller's root certificate is left open.
            if (!ReferenceEquals(signer, root)) signer.Dispose();
        }
    }

    /// <summary>
    /// The Name Constraints extension itself, DER-encoded: permitted DNS subtrees (dNSName [2], the host and everything under it) and permitted IP address ranges (iPAddress [7], address + mask, IPv4 and IPv6).
    /// </summary>
    public static X509Extension NameConstraints(IEnumerable<string> dnsSubtrees,
        IEnumerable<(IPAddress Address, IPAddress Mask)> ipRanges)
    {
        var asn = new AsnWriter(AsnEncodingRules.DER);
        using (asn.PushSequence()) // NameConstraints SEQUENCE { permittedSubtrees [0] }
        using (asn.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0)))
        {
            // Names are normalised the same way PermittedNames reads them back: trimmed,
            // lowercase, without a leading dot, so "Internal" and ".internal" both encode as
            // "internal".
            foreach (string domain in dnsSubtrees)
                using (asn.PushSequence()) // GeneralSubtree { base GeneralName }
                    asn.WriteCharacterString(UniversalTagNumber.IA5String,
                        domain.Trim().TrimStart('.').ToLowerInvariant(), new Asn1Tag(TagClass.ContextSpecific, 2));
            foreach ((IPAddress address, IPAddress mask) in ipRanges)
                using (asn.PushSequence())
                    asn.WriteOctetString([.. address.GetAddressBytes(), .. mask.GetAddressBytes()],
                        new Asn1Tag(TagClass.ContextSpecific, 7));
        }
        return new X509Extension("2.5.29.30", asn.Encode(), true);
    }

    /// <summary>
    ///   A CA's permitted Name Constraints (<see cref="NameConstraints"/>, decoded): the DNS subtrees and the address
    ///   ranges the chain allows it to name. <see langword="null"/> when the certificate carries no Name Constraints
    ///   extension.
    /// </summary>
    public static (List<string> Domains, List<(IPAddress Address, IPAddress Mask)> Ranges)? PermittedNames(X509Certificate2 ca)
    {
        X509Extension? extension = ca.Extensions["2.5.29.30"];
        if (extension == null) return null;
        var domains = new List<string>();
        var ranges = new List<(IPAddress, IPAddress)>();
        var reader = new AsnReader(extension.RawData, AsnEncodingRules.DER).ReadSequence();
        // Only permitted subtrees are read, and an extension that has only excluded subtrees
        // yields empty lists rather than null.
        if (reader.HasData && reader.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
        {
            AsnReader permitted = reader.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));
            while (permitted.HasData)
            {
                AsnReader subtree = permitted.ReadSequence();
                Asn1Tag tag = subtree.PeekTag();
                if (tag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 2)))
                    domains.Add(subtree.ReadCharacterString(UniversalTagNumber.IA5String, tag).TrimStart('.').ToLowerInvariant());
                else if (tag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 7)))
                {
                    // address bytes, the mask bytes - v4-sized (8) or v6-sized (32).
                    byte[] blob = subtree.ReadOctetString(tag);
                    // The address and mask are the same length, so halving the blob splits them; a
                    // 32-byte blob gives two IPv6 addresses.
                    int half = blob.Length / 2;
                    ranges.Add((new IPAddress(blob[..half]), new IPAddress(blob[half..])));
                }
            }
        }
        // Empty lists mean the CA carries constraints that permit nothing this reader recognises,
        // which is not the same as having no constraints.
        return (domains, ranges);
    }


    /// <summary>
    ///   Why some of the hosts are outside what the CA may sign for under its Name Constraints: one sentence phrased
    ///   for the admin, naming the refused hosts and how to sign the intermediate again. <see langword="null"/> when
    ///   every host is within the CA's territory, or the CA has no Name Constraints extension.
    /// </summary>
    public static string? Refuses(X509Certificate2 ca, IEnumerable<string> hosts)
    {
        (List<string> Domains, List<(IPAddress Address, IPAddress Mask)> Ranges)? names = PermittedNames(ca);
        if (names == null) return null;
        (List<string> dns, List<(IPAddress Address, IPAddress Mask)> ips) = names.Value;
        // A host is refused when it is an address outside every range, or a name that is neither a
        // permitted domain nor below one; "db.internal" passes under "internal", but "xinternal"
        // does not.
        List<string> refused = [.. hosts
            .Select(h => h.Trim().TrimEnd('.'))
            .Where(host => IPAddress.TryParse(host.Trim('[', ']'), out IPAddress? address)
                ? !ips.Any(r => InRange(address, r.Address, r.Mask))
                : !dns.Any(d => string.Equals(host, d, StringComparison.OrdinalIgnoreCase)
                                || host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase)))];
        // Everything is within the constraints, so there is nothing to explain.
        if (refused.Count == 0) return null;
        // Each refused host's parent domain, plus the domains already permitted, as --domain arguments.
        string[] domains = [.. refused
            .Where(h => !IPAddress.TryParse(h.Trim('[', ']'), out _))
            .Select(h => { int i = h.IndexOf('.'); return i > 0 && i < h.Length - 1 ? h[(i + 1)..] : h; })
            .Concat(dns).Distinct(StringComparer.OrdinalIgnoreCase)];
        return $"{string.Join(", ", refused)} {(refused.Count == 1 ? "is" : "are")} outside what Sentinel's CA may sign " +
            $"({(dns.Count == 0 ? "no domain" : string.Join(", ", dns))}" +
            $"{(ips.Count > 0 ? ", private addresses" : "")}): sign its " +
            $"intermediate again on the admin machine (`weltelio ca sign sentinel-intermediate.csr " +
            $"{string.Join(" ", domains.Select(d => "--domain " + d))}`) " +
            "and put the new certificate at certs/ca/intermediate.crt on the Sentinel host";
    }

    private static bool InRange(IPAddress address, IPAddress network, IPAddress mask)
    {
        // An IPv4-mapped IPv6 address is compared as IPv4 so that it can match the IPv4 ranges.
        if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
        byte[] value = address.GetAddressBytes(), netBytes = network.GetAddressBytes(), maskBytes = mask.GetAddressBytes();
        // An address is never in a range of the other family.
        if (value.Length != netBytes.Length || netBytes.Length != maskBytes.Length) return false;
        for (int i = 0; i < value.Length; i++)
            if ((value[i] & maskBytes[i]) != (netBytes[i] & maskBytes[i])) return false;
        return true;
    }

    /// <summary>PKCS#8, encrypted with AES-256-CBC + PBKDF2-SHA256.</summary>
    public static string EncryptKey(RSA key, string passphrase) => key.ExportEncryptedPkcs8PrivateKeyPem(
        passphrase, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 600000));

    public static RSA DecryptKey(string encryptedPem, string passphrase)
    {
        // Imports whatever key the PEM holds; a wrong passphrase or a non-RSA key makes the import
        // throw.
        var key = RSA.Create();
        key.ImportFromEncryptedPem(encryptedPem, passphrase);
        return key;
    }
}
