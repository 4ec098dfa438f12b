/*
 * Two JSON records carry PEM certificate material for a root CA and for an intermediate that it
 * signed. Each type reads itself from a path and writes itself as indented JSON: the root through
 * OwnerOnlyFile, the intermediate through plain File.WriteAllText. The intermediate copies the
 * root certificate and fingerprint but keeps only HashToken's digest of the root's break-glass
 * token, which is the lowercase hex of the SHA-256 of the token's UTF-8 bytes (64 characters).
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Certificates;

/// <summary>
/// Root CA bundle, written as a single owner-only JSON file.
/// </summary>
public sealed class RootBundle
{
    [JsonPropertyName("rootCertificatePem")]
    public required string RootCertificatePem { get; init; }

    [JsonPropertyName("encryptedRootKeyPem")]
    public required string EncryptedRootKeyPem { get; init; }

    [JsonPropertyName("fingerprint")]
    public required string Fingerprint { get; init; }

    /// <summary>
    /// Unlike the certificate fields this has a setter, so a loaded bundle can take a new token and
    /// be written back.
    /// </summary>
    [JsonPropertyName("breakGlassToken")]
    public required string BreakGlassToken { get; set; }

    [JsonPropertyName("maintenanceRootKeyPem")]
    public string? MaintenanceRootKeyPem { get; set; }

    [JsonPropertyName("maintenanceRootPublicKeyPem")]
    public string? MaintenanceRootPublicKeyPem { get; set; }

    /// <summary>
    /// The default is set at construction, so a file without createdAt reads back with the time it
    /// was loaded.
    /// </summary>
    [JsonPropertyName("createdAt")]
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;

    public static RootBundle Read(string path)
    {
        var json = File.ReadAllText(path);
        // Deserialize returns null only for a JSON null, turned here into InvalidDataException;
        // malformed JSON or a missing required property throws from the serializer instead.
        return System.Text.Json.JsonSerializer.Deserialize<RootBundle>(json)
            ?? throw new InvalidDataException(path + " is no root bundle.");
    }

    public void Write(string path)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(this, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        OwnerOnlyFile.WriteAllText(path, json);
    }
}

/// <summary>
/// Intermediate bundle for the certificate source: carries the root
/// certificate that signed it.
/// </summary>
public sealed class IntermediateBundle
{
    [JsonPropertyName("intermediateCertificatePem")]
    public required string IntermediateCertificatePem { get; init; }

    [JsonPropertyName("rootCertificatePem")]
    public required string RootCertificatePem { get; init; }

    [JsonPropertyName("rootFingerprint")]
    public required string RootFingerprint { get; init; }

    /// <summary>SHA-256 hex of the break-glass token.</summary>
    [JsonPropertyName("breakGlassTokenHash")]
    public required string BreakGlassTokenHash { get; init; }

    public static IntermediateBundle Read(string path)
    {
        var json = File.ReadAllText(path);
        return System.Text.Json.JsonSerializer.Deserialize<IntermediateBundle>(json)
            ?? throw new InvalidDataException(path + " is no intermediate bundle.");
    }

    public void Write(string path)
    {
        // Unlike RootBundle.Write, this uses default file permissions.
        File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(this, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>SHA-256 hex of a token string.</summary>
    public static string HashToken(string token) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
}
