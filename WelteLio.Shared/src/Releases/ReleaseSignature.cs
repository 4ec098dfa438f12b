using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Releases;

/// <summary>What a release signer vouches for: one version of one module, and the hash of each archive it built.</summary>
public sealed class ReleaseManifest
{
    [JsonPropertyName("module")]
    public string Module { get; set; } = string.Empty;

    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("artifacts")]
    public List<ReleaseArtifact> Artifacts { get; set; } = [];
}

/// <summary>One archive of a release: its runtime identifier (none for a generic one) and its SHA-256.</summary>
public sealed class ReleaseArtifact
{
    [JsonPropertyName("architecture")]
    public string? Architecture { get; set; }

    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = string.Empty;
}

/// <summary>
/// A release manifest as the Registry serves it beside the archives: the manifest's JSON,
/// base64-encoded so that what is signed is exactly what is read back, and the signer's ECDSA
/// P-256 signature (DER) over those bytes.
/// </summary>
public sealed class SignedReleaseManifest
{
    [JsonPropertyName("manifest")]
    public string Manifest { get; set; } = string.Empty;

    [JsonPropertyName("signature")]
    public string Signature { get; set; } = string.Empty;
}

/// <summary>A release signature that is missing, broken, from no trusted key, or for another release.</summary>
public sealed class ReleaseSignatureException(string message) : Exception(message);

/// <summary>Checks a release manifest's signature and what it names.</summary>
public static class ReleaseSignature
{
    /// <summary>
    /// The manifest, once its signature verifies with one of <paramref name="trustedKeys"/>
    /// (public key PEMs) and it names this module and version; else <see cref="ReleaseSignatureException"/>.
    /// </summary>
    public static ReleaseManifest Verify(SignedReleaseManifest signed, IReadOnlyList<string> trustedKeys,
        string module, string version)
    {
        byte[] payload, signature;
        try
        {
            payload = Convert.FromBase64String(signed.Manifest);
            signature = Convert.FromBase64String(signed.Signature);
        }
        catch (FormatException)
        {
            throw new ReleaseSignatureException($"The release signature of {module} {version} is not readable.");
        }

        if (!trustedKeys.Any(key => VerifiesWith(key, payload, signature)))
        {
            throw new ReleaseSignatureException($"The release of {module} {version} is signed by no trusted key.");
        }

        ReleaseManifest manifest;
        try
        {
            manifest = JsonSerializer.Deserialize<ReleaseManifest>(payload)
                ?? throw new ReleaseSignatureException($"The release manifest of {module} {version} is empty.");
        }
        catch (JsonException)
        {
            throw new ReleaseSignatureException($"The release manifest of {module} {version} is not readable.");
        }

        // A good signature of another release must not pass for this one.
        if (!string.Equals(manifest.Module, module, StringComparison.OrdinalIgnoreCase) || manifest.Version != version)
        {
            throw new ReleaseSignatureException(
                $"The release signature is for {manifest.Module} {manifest.Version}, not {module} {version}.");
        }

        return manifest;
    }

    /// <summary>Whether the release names this archive: the same architecture (none for a generic one) with this hash.</summary>
    public static bool Names(ReleaseManifest manifest, string? architecture, string sha256) =>
        manifest.Artifacts.Any(a =>
            string.Equals(a.Architecture ?? "", architecture ?? "", StringComparison.Ordinal)
            && string.Equals(a.Sha256, sha256, StringComparison.OrdinalIgnoreCase));

    private static bool VerifiesWith(string publicKeyPem, byte[] payload, byte[] signature)
    {
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKeyPem);
            return key.VerifyData(payload, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            // A key that isn't readable vouches for nothing.
            return false;
        }
    }
}

/// <summary>The public keys release signatures are checked against.</summary>
public static class ReleaseKeys
{
    /// <summary>The keys shipped with the CLI: none in this build, so a release needs a configured key.</summary>
    public static IReadOnlyList<string> BuiltIn { get; } = [];

    /// <summary>The built-in keys and the given ones, each once.</summary>
    public static IReadOnlyList<string> With(IEnumerable<string> keys) =>
        BuiltIn.Concat(keys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()))
            .Distinct(StringComparer.Ordinal)
            .ToList();
}
