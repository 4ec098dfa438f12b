using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace WelteLio.Shared;

/// <summary>
/// Identifies a certificate authority by the SHA-256 fingerprint of its certificate (over the DER),
/// printed as lowercase hex like 3a7b…, without colons.
/// </summary>
public static class CaFingerprint
{
    /// <summary>
    /// The fingerprint covers the DER bytes, so the same certificate read from PEM or DER gives the
    /// same value.
    /// </summary>
    public static string Of(X509Certificate2 certificate) =>
        Convert.ToHexStringLower(SHA256.HashData(certificate.RawData));

    /// <summary>Lowercase, no separators, nothing else.</summary>
    public static string Normalize(string fingerprint) =>
        new string(fingerprint.Where(Uri.IsHexDigit).ToArray())
            .ToLowerInvariant();

    /// <summary>
    /// The self-signed certificate in <paramref name="certificates"/> whose fingerprint is the
    /// given one, or null.
    /// </summary>
    public static X509Certificate2? FindRoot(
        IEnumerable<X509Certificate2> certificates, string fingerprint)
    {
        var wanted = Normalize(fingerprint);
        // A SHA-256 fingerprint is 64 hex digits after normalizing; anything shorter or longer
        // matches nothing rather than a prefix.
        return wanted.Length == 64
            ? certificates.FirstOrDefault(c => Of(c) == wanted
                && CertificateChainValidator.IsSelfSigned(c))
            : null;
    }

    /// <summary>The self-signed certificate in the bundle, or null.</summary>
    public static X509Certificate2? RootOf(string caPem)
    {
        // Every certificate in the bundle is imported; only the first self-signed one is returned.
        var collection = new X509Certificate2Collection();
        collection.ImportFromPem(caPem.AsSpan());
        return collection.FirstOrDefault(CertificateChainValidator.IsSelfSigned);
    }
}
