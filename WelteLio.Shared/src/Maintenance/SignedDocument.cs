using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CaFingerprint = WelteLio.Shared.CaFingerprint;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// A keyring, a rollout policy or an order: a signed JSON document. The payload is raw JSON,
/// base64-encoded, so that what is signed is exactly what is read back.
/// </summary>
public sealed class SignedDocument
{
    public const string KeyringKind = "keyring";

    public const string PolicyKind = "policy";

    public const string OrderKind = "order";

    [JsonPropertyName("kind")]
    public string Kind { get; set; } = string.Empty;

    /// <summary>The payload JSON, base64-encoded.</summary>
    [JsonPropertyName("payload")]
    public string Payload { get; set; } = string.Empty;

    [JsonPropertyName("signatures")]
    public List<DocumentSignature> Signatures { get; set; } = [];

    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    /// <summary>What is signed: a prefix naming the kind, so a signature of one kind can't stand
    /// for another, and the payload.</summary>
    public byte[] SignedBytes() => SignedBytes(Kind, PayloadBytes());

    /// <summary>The document's hash, in lower-case hex.</summary>
    public string Hash() => Convert.ToHexStringLower(
        WebAuthn.ChallengeFor(SignedBytes()));

    public byte[] PayloadBytes() => Convert.FromBase64String(Payload);

    public static SignedDocument Of<T>(string kind, T document) => new()
    {
        Kind = kind,
        Payload = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(document, Indented)),
    };

    public T Read<T>() => JsonSerializer.Deserialize<T>(PayloadBytes())
        ?? throw new MaintenanceSignatureException($"The {Kind} is empty.");

    /// <summary>Signs (or re-signs, for the same key), with an ECDSA key.</summary>
    public void Sign(ECDsa key)
    {
        string keyId = MaintenanceKeys.IdOf(key);
        // Only the signature of this key is replaced; the signatures of other keys stay, so a
        // document can carry several.
        Signatures.RemoveAll(s => s.KeyId == keyId);
        Signatures.Add(new()
        {
            KeyId = keyId,
            Signature = Convert.ToBase64String(key.SignData(SignedBytes(), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence)),
            SignedAt = DateTimeOffset.UtcNow,
        });
    }

    /// <summary>Adds a signature of any kind, replacing one of the same key.</summary>
    public void Add(DocumentSignature signature)
    {
        // Signatures match their key by the 16-character id, so a document keeps at most one
        // signature per id.
        Signatures.RemoveAll(s => s.KeyId == signature.KeyId);
        Signatures.Add(signature);
    }

    /// <summary>Whether this document carries a signature of this key, of whatever kind it is.</summary>
    public bool IsSignedBy(MaintenanceKey key) => SignatureProblem(key) is null;

    /// <summary>Why this key's signature isn't good, or null when it is. A plain signature is
    /// checked against the key directly; a passkey signature is checked as a passkey assertion
    /// over the document's bytes.</summary>
    public string? SignatureProblem(MaintenanceKey key)
    {
        try
        {
            switch (key.Kind)
            {
                case "ecdsa-p256":
                    // Only a plain signature counts here; a passkey signature under the same id
                    // fails this check.
                    return IsSignedBy(key.PublicKeyPem) ? null : "no valid signature of " + key.Name;
                case "webauthn":
                {
                    // A passkey is named by the id of its public key, like an ECDSA key.
                    string keyId = MaintenanceKeys.IdOf(key.PublicKeyPem);
                    if (Signatures.FirstOrDefault(s => s.KeyId == keyId) is not { } signature)
                    {
                        return "no signature of " + key.Name;
                    }
                    // The passkey signs the document's bytes, so AssertionProblem gets the same
                    // bytes that a plain key signs.
                    return WebAuthn.AssertionProblem(key, SignedBytes(), signature) is { } problem
                        ? key.Name + "'s passkey signature: " + problem
                        : null;
                }
                // An unknown kind is reported as a problem, never taken as a good signature.
                default:
                    return $"key {key.Name} is of kind '{key.Kind}', which this build doesn't know";
            }
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException or FormatException)
        {
            return "key " + key.Name + " isn't readable";
        }
    }

    /// <summary>Whether this document is signed by the key with this SubjectPublicKeyInfo, for a
    /// genuine ECDSA one. A passkey signature carries authenticator data and needs <see cref="SignatureProblem"/>.</summary>
    public bool IsSignedBy(string publicKeyPem)
    {
        using var key = ECDsa.Create();
        key.ImportFromPem(publicKeyPem);
        string keyId = MaintenanceKeys.IdOf(key);
        // Only a signature without authenticator data and client data is checked here; a passkey
        // signature under this id gives false.
        if (Signatures.FirstOrDefault(s => s.KeyId == keyId) is not { AuthenticatorData: null, ClientDataJson: null } signature)
        {
            return false;
        }

        try
        {
            // A changed Kind changes the signed bytes too, so a signature of one kind fails as
            // another.
            return key.VerifyData(SignedBytes(), Convert.FromBase64String(signature.Signature), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public static SignedDocument Parse(string json) => JsonSerializer.Deserialize<SignedDocument>(json)
        ?? throw new MaintenanceSignatureException("That is no signed document.");

    public string ToJson() => JsonSerializer.Serialize(this, Indented);

    /// <summary>The document's signed bytes: the kind's prefix, then the payload.</summary>
    /// <remarks>The prefix names the kind, so a signature of one kind can't be passed off for another.</remarks>
    private static byte[] SignedBytes(string kind, byte[] payload)
    {
        // The newline ends the kind, so no kind is the start of another and two kinds never give
        // the same prefix.
        byte[] prefix = Encoding.UTF8.GetBytes("weltelio-" + kind + "\n");
        var bytes = new byte[prefix.Length + payload.Length];
        prefix.CopyTo(bytes, 0);
        payload.CopyTo(bytes, prefix.Length);
        return bytes;
    }
}

/// <summary>
/// A signature. A plain one is the ECDSA signature of the document's bytes. A passkey one is an
/// assertion: <see cref="KeyId"/> names the passkey and <see cref="Signature"/> is its signature,
/// carried with <see cref="AuthenticatorData"/> and <see cref="ClientDataJson"/>.
/// </summary>
public sealed class DocumentSignature
{
    [JsonPropertyName("keyId")]
    public string KeyId { get; set; } = string.Empty;

    [JsonPropertyName("signature")]
    public string Signature { get; set; } = string.Empty;

    [JsonPropertyName("authenticatorData")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AuthenticatorData { get; set; }

    [JsonPropertyName("clientDataJson")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientDataJson { get; set; }

    [JsonPropertyName("signedAt")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? SignedAt { get; set; }

    /// <summary>
    /// A signature with either field set is treated as a passkey one, as in IsSignedBy.
    /// </summary>
    [JsonIgnore]
    public bool IsPasskey => AuthenticatorData != null || ClientDataJson != null;
}

/// <summary>A bad document or signature.</summary>
public sealed class MaintenanceSignatureException(string message) : Exception(message);

/// <summary>Keys for signing maintenance documents, and their identities.</summary>
/// <remarks>
/// The keys are P-256 keys, kept on disk as PKCS#8 encrypted with a passphrase.
/// </remarks>
public static class MaintenanceKeys
{
    /// <summary>Protection for a key that is on disk: AES-256-CBC, with PBKDF2-SHA256 over 600,000 iterations.</summary>
    private static readonly PbeParameters Pbe =
        new(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, iterationCount: 600_000);

    /// <summary>The fingerprint of a key: the lower-case hex of the SHA-256 of its
    /// SubjectPublicKeyInfo.</summary>
    public static string FingerprintOf(ECDsa key) =>
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(key.ExportSubjectPublicKeyInfo()));

    /// <summary>The fingerprint of a public key, from its PEM.</summary>
    public static string FingerprintOf(string publicKeyPem)
    {
        using var key = ECDsa.Create();
        key.ImportFromPem(publicKeyPem);
        return FingerprintOf(key);
    }

    /// <summary>The short form a signature names its key by: the first 16 hex characters of the
    /// fingerprint.</summary>
    public static string IdOf(ECDsa key) => FingerprintOf(key)[..16];

    /// <summary>The short form, of a public key.</summary>
    public static string IdOf(string publicKeyPem) => FingerprintOf(publicKeyPem)[..16];

    /// <summary>The canonical form of a fingerprint an operator typed, normalised as certificate
    /// fingerprints are.</summary>
    public static string? Normalize(string fingerprint) => CaFingerprint.Normalize(fingerprint);

    /// <summary>
    /// Keys created here are always P-256, the curve the "ecdsa-p256" kind names.
    /// </summary>
    public static ECDsa Create() => ECDsa.Create(ECCurve.NamedCurves.nistP256);

    /// <summary>PKCS#8 PEM, encrypted with the passphrase.</summary>
    public static string Encrypt(ECDsa key, string passphrase) =>
        key.ExportEncryptedPkcs8PrivateKeyPem(passphrase, Pbe);

    public static ECDsa Decrypt(string encryptedPem, string passphrase)
    {
        // The curve comes from the PEM. The caller owns the returned key and disposes of it; a
        // wrong passphrase throws CryptographicException.
        var key = ECDsa.Create();
        key.ImportFromEncryptedPem(encryptedPem, passphrase);
        return key;
    }
}
