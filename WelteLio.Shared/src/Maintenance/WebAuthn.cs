using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// A passkey's key request: the file the Admin UI writes when an administrator registers a passkey
/// for maintenance signing. It carries the WebAuthn registration response (no attestation).
/// </summary>
/// <remarks>
/// The Admin UI calls <c>navigator.credentials.create()</c> with the challenge
/// <see cref="WebAuthn.RegistrationChallenge"/> names, for P-256 (alg -7), then writes the
/// response's <c>getPublicKey()</c> as PEM, its <c>clientDataJSON</c> and
/// <c>getAuthenticatorData()</c>.
/// </remarks>
public sealed class MaintenanceKeyRequest
{
    /// <summary>The key's name in the keyring.</summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>Whose passkey it is; absent, the name stands in for it.</summary>
    [JsonPropertyName("owner")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Owner { get; set; }

    /// <summary>When the passkey was registered. Part of the registration challenge.</summary>
    [JsonPropertyName("requestedAt")]
    public DateTimeOffset RequestedAt { get; set; }

    /// <summary>The credential's public key: its SubjectPublicKeyInfo (<c>getPublicKey()</c>), as PEM.</summary>
    [JsonPropertyName("publicKeyPem")]
    public string PublicKeyPem { get; set; } = string.Empty;

    /// <summary>The credential id (<c>rawId</c>), base64url; optional, as the authenticator data carries it.</summary>
    [JsonPropertyName("credentialId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CredentialId { get; set; }

    /// <summary>The <c>clientDataJSON</c> of the <c>create()</c> call, base64url (or base64).</summary>
    [JsonPropertyName("clientDataJson")]
    public string ClientDataJson { get; set; } = string.Empty;

    /// <summary>The <c>getAuthenticatorData()</c> of the <c>create()</c> call, base64url (or base64).</summary>
    [JsonPropertyName("authenticatorData")]
    public string AuthenticatorData { get; set; } = string.Empty;

    /// <summary>The browser origin the ceremony ran under (e.g. https://keeper.example.org).</summary>
    [JsonPropertyName("origin")]
    public string Origin { get; set; } = string.Empty;

    /// <summary>The relying party id the passkey was made under (e.g. keeper.example.org).</summary>
    [JsonPropertyName("rpId")]
    public string RpId { get; set; } = string.Empty;
}

/// <summary>
/// Passkeys (WebAuthn, ES256 on P-256): their registration, and their assertions over documents.
/// </summary>
public static class WebAuthn
{
    /// <summary>The OID of P-256 (secp256r1, prime256v1).</summary>
    private const string P256Oid = "1.2.840.10045.3.1.7";

    private const byte UserPresent = 0x01;

    private const byte AttestedCredentialData = 0x40;

    /// <summary>rpIdHash (32), flags (1), signCount (4).</summary>
    private const int AuthenticatorDataLength = 37;

    /// <summary>The challenge a passkey signs for these bytes: their SHA-256.</summary>
    public static byte[] ChallengeFor(byte[] data) => SHA256.HashData(data);

    /// <summary>The P-256 public key in this SubjectPublicKeyInfo PEM, or null when it is no
    /// such key. The caller disposes of it.</summary>
    public static ECDsa? ImportP256(string pem)
    {
        // Exactly one PEM block, a PUBLIC KEY: a private key or a certificate is refused, not read.
        if (string.IsNullOrEmpty(pem)
            || !PemEncoding.TryFind(pem, out var fields)
            || pem[fields.Label] != "PUBLIC KEY"
            || PemEncoding.TryFind(pem.AsSpan(fields.Location.End.Value), out _))
        {
            return null;
        }

        var key = ECDsa.Create();
        try
        {
            var der = Convert.FromBase64String(pem[fields.Base64Data]);
            key.ImportSubjectPublicKeyInfo(der, out int read);
            var curve = key.ExportParameters(false).Curve;
            if (read == der.Length && curve.IsNamed && curve.Oid.Value == P256Oid)
            {
                return key;
            }
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
        }
        key.Dispose();
        return null;
    }

    /// <summary>
    /// The challenge the Admin UI gives <c>create()</c> for a key request: the SHA-256 of the
    /// UTF-8 of "weltelio-maintenance-key\n" + rpId + "\n" + requestedAt in Unix milliseconds
    /// (JavaScript's <c>Date.getTime()</c>).
    /// </summary>
    /// <remarks>
    /// The public key doesn't exist before <c>create()</c>, so it can't be in the challenge; the
    /// name and owner aren't either, as <c>keyring add</c> may override them. The key is tied to
    /// its owner by the fingerprint the Admin UI shows them.
    /// </remarks>
    private static byte[] RegistrationChallenge(MaintenanceKeyRequest request) => ChallengeFor(
        Encoding.UTF8.GetBytes("weltelio-maintenance-key\n" + request.RpId + "\n" + request.RequestedAt.ToUnixTimeMilliseconds()));

    /// <summary>
    /// Checks a key request as WebAuthn §7.1 does without attestation, and gives the passkey's
    /// keyring record. Throws <see cref="MaintenanceSignatureException"/> when it doesn't hold.
    /// </summary>
    public static MaintenanceKey VerifyRegistration(MaintenanceKeyRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            throw new MaintenanceSignatureException("The key request names no key (name).");
        }
        if (request.RequestedAt == default)
        {
            throw new MaintenanceSignatureException("The key request has no requestedAt.");
        }
        if (MaintenanceKey.OriginProblem(request.Origin, request.RpId) is { } originProblem)
        {
            throw new MaintenanceSignatureException(originProblem);
        }

        using var publicKey = ImportP256(request.PublicKeyPem)
            ?? throw new MaintenanceSignatureException("The key request's publicKeyPem is no P-256 public key.");

        byte[] clientDataJson = Decode(request.ClientDataJson, "clientDataJson");
        byte[] authenticatorData = Decode(request.AuthenticatorData, "authenticatorData");

        var clientData = ClientData.Parse(clientDataJson)
            ?? throw new MaintenanceSignatureException("The key request's clientDataJson isn't client data.");
        if (clientData.Type != "webauthn.create")
        {
            throw new MaintenanceSignatureException($"The client data is of type '{clientData.Type}', not webauthn.create.");
        }
        if (clientData.Challenge != Base64Url.EncodeToString(RegistrationChallenge(request)))
        {
            throw new MaintenanceSignatureException("The client data's challenge isn't the one for this request (its rpId and requestedAt).");
        }
        if (clientData.Origin != request.Origin)
        {
            throw new MaintenanceSignatureException($"The passkey was made on {clientData.Origin}, not {request.Origin}.");
        }
        if (clientData.CrossOrigin)
        {
            throw new MaintenanceSignatureException("The passkey was made in a cross-origin frame.");
        }

        if (AuthenticatorProblem(authenticatorData, request.RpId) is { } problem)
        {
            throw new MaintenanceSignatureException($"The registration fails: {problem}.");
        }
        if ((authenticatorData[32] & AttestedCredentialData) == 0)
        {
            throw new MaintenanceSignatureException("The authenticator data carries no credential (no AT flag).");
        }

        // The attested credential data: aaguid (16), credentialIdLength (2, big-endian),
        // credentialId, then the credential public key as a COSE key.
        int at = AuthenticatorDataLength + 16;
        if (authenticatorData.Length < at + 2)
        {
            throw new MaintenanceSignatureException("The authenticator data's credential is cut short.");
        }
        int idLength = authenticatorData[at] << 8 | authenticatorData[at + 1];
        at += 2;
        if (idLength == 0 || authenticatorData.Length < at + idLength)
        {
            throw new MaintenanceSignatureException("The authenticator data's credential id is cut short.");
        }
        string credentialId = Base64Url.EncodeToString(authenticatorData.AsSpan(at, idLength));
        at += idLength;

        if (request.CredentialId is { Length: > 0 } given
            && !Base64Url.EncodeToString(Decode(given, "credentialId")).Equals(credentialId, StringComparison.Ordinal))
        {
            throw new MaintenanceSignatureException("The key request's credentialId isn't the authenticator's.");
        }

        // The COSE key must be ES256 on P-256 and the very key of publicKeyPem.
        var q = publicKey.ExportParameters(false).Q;
        if (!TryReadCoseKey(authenticatorData.AsSpan(at), out var cose)
            || !cose.TryGetValue(1, out var kty) || kty is not 2L
            || !cose.TryGetValue(3, out var alg) || alg is not -7L
            || !cose.TryGetValue(-1, out var crv) || crv is not 1L)
        {
            throw new MaintenanceSignatureException("The authenticator's credential key isn't an ES256 (P-256) key.");
        }
        if (!cose.TryGetValue(-2, out var x) || x is not byte[] xBytes || !xBytes.AsSpan().SequenceEqual(q.X)
            || !cose.TryGetValue(-3, out var y) || y is not byte[] yBytes || !yBytes.AsSpan().SequenceEqual(q.Y))
        {
            throw new MaintenanceSignatureException("The key request's publicKeyPem isn't the authenticator's credential key.");
        }

        string pem = request.PublicKeyPem.Trim() + "\n";
        return new MaintenanceKey
        {
            Id = MaintenanceKeys.IdOf(pem),
            Kind = MaintenanceKey.WebAuthnKind,
            Name = request.Name.Trim(),
            Owner = request.Owner?.Trim() is { Length: > 0 } owner ? owner : null,
            PublicKeyPem = pem,
            CredentialId = credentialId,
            Origin = request.Origin,
            RpId = request.RpId,
        };
    }

    /// <summary>
    /// Why a passkey signature isn't a good assertion (WebAuthn §7.2) of these bytes by this key, in
    /// a few lower-case words; null when it is.
    /// </summary>
    public static string? AssertionProblem(MaintenanceKey key, byte[] signedBytes, DocumentSignature signature)
    {
        if (key.Kind != MaintenanceKey.WebAuthnKind)
        {
            return "the key isn't a passkey";
        }
        if (string.IsNullOrWhiteSpace(key.Origin) || string.IsNullOrWhiteSpace(key.RpId))
        {
            return "the passkey names no origin or rp id";
        }
        if (signature.ClientDataJson is null || signature.AuthenticatorData is null)
        {
            return "no client data or authenticator data";
        }

        byte[] clientDataJson, authenticatorData, derSignature;
        try
        {
            clientDataJson = FromBase64(signature.ClientDataJson);
            authenticatorData = FromBase64(signature.AuthenticatorData);
            derSignature = FromBase64(signature.Signature);
        }
        catch (FormatException)
        {
            return "not base64";
        }

        if (ClientData.Parse(clientDataJson) is not { } clientData)
        {
            return "the client data isn't readable";
        }
        if (clientData.Type != "webauthn.get")
        {
            return "the client data isn't of type webauthn.get";
        }
        // The challenge is what binds the assertion to this document.
        if (clientData.Challenge != Base64Url.EncodeToString(ChallengeFor(signedBytes)))
        {
            return "it signs another document";
        }
        if (clientData.Origin != key.Origin)
        {
            return $"made on {clientData.Origin}, not {key.Origin}";
        }
        if (clientData.CrossOrigin)
        {
            return "made in a cross-origin frame";
        }
        if (AuthenticatorProblem(authenticatorData, key.RpId) is { } problem)
        {
            return problem;
        }

        using var publicKey = ImportP256(key.PublicKeyPem);
        if (publicKey is null)
        {
            return "the key isn't a p-256 public key";
        }

        // The authenticator signs authenticatorData || SHA-256(clientDataJSON), DER-encoded.
        var signed = new byte[authenticatorData.Length + SHA256.HashSizeInBytes];
        authenticatorData.CopyTo(signed, 0);
        SHA256.HashData(clientDataJson, signed.AsSpan(authenticatorData.Length));
        try
        {
            return publicKey.VerifyData(signed, derSignature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence)
                ? null
                : "the signature doesn't verify";
        }
        catch (CryptographicException)
        {
            return "the signature isn't readable";
        }
    }

    /// <summary>What's wrong with authenticator data for this rp id (its hash, the user-present
    /// flag), or null.</summary>
    private static string? AuthenticatorProblem(byte[] authenticatorData, string rpId)
    {
        if (authenticatorData.Length < AuthenticatorDataLength)
        {
            return "the authenticator data is cut short";
        }
        if (!authenticatorData.AsSpan(0, 32).SequenceEqual(SHA256.HashData(Encoding.UTF8.GetBytes(rpId))))
        {
            return $"made for another rp id than {rpId}";
        }
        if ((authenticatorData[32] & UserPresent) == 0)
        {
            return "the user wasn't present";
        }
        return null;
    }

    /// <summary>The bytes of a request field, base64url or base64.</summary>
    private static byte[] Decode(string? text, string field)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new MaintenanceSignatureException($"The key request has no {field}.");
        }
        try
        {
            return FromBase64(text);
        }
        catch (FormatException)
        {
            throw new MaintenanceSignatureException($"The key request's {field} isn't base64url.");
        }
    }

    /// <summary>Base64url or base64, padded or not.</summary>
    private static byte[] FromBase64(string text)
    {
        var base64 = new StringBuilder(text.Length + 3);
        foreach (char c in text)
        {
            if (!char.IsWhiteSpace(c))
            {
                base64.Append(c switch { '-' => '+', '_' => '/', _ => c });
            }
        }
        if (base64.Length % 4 != 0 && !base64.ToString().Contains('='))
        {
            base64.Append('=', 4 - base64.Length % 4);
        }
        return Convert.FromBase64String(base64.ToString());
    }

    /// <summary>
    /// A COSE key: a CBOR map of integer labels to integers, byte strings or text strings (all an
    /// EC2 key holds). False for anything else.
    /// </summary>
    private static bool TryReadCoseKey(ReadOnlySpan<byte> data, out Dictionary<long, object> key)
    {
        key = [];
        int at = 0;
        if (!TryReadHead(data, ref at, out int major, out ulong count) || major != 5 || count > 16)
        {
            return false;
        }
        for (ulong i = 0; i < count; i++)
        {
            if (!TryReadInteger(data, ref at, out long label) || !TryReadHead(data, ref at, out major, out ulong value))
            {
                return false;
            }
            object entry;
            switch (major)
            {
                case 0 when value <= long.MaxValue:
                    entry = (long)value;
                    break;
                case 1 when value <= long.MaxValue:
                    entry = -1L - (long)value;
                    break;
                case 2 or 3 when value <= (ulong)(data.Length - at):
                    var bytes = data.Slice(at, (int)value);
                    at += (int)value;
                    entry = major == 2 ? bytes.ToArray() : Encoding.UTF8.GetString(bytes);
                    break;
                default:
                    return false;
            }
            if (!key.TryAdd(label, entry))
            {
                return false;
            }
        }
        return true;
    }

    private static bool TryReadInteger(ReadOnlySpan<byte> data, ref int at, out long integer)
    {
        integer = 0;
        if (!TryReadHead(data, ref at, out int major, out ulong value) || value > long.MaxValue)
        {
            return false;
        }
        integer = major switch { 0 => (long)value, 1 => -1L - (long)value, _ => 0 };
        return major is 0 or 1;
    }

    /// <summary>A CBOR item's head: its major type and its argument (definite lengths only).</summary>
    private static bool TryReadHead(ReadOnlySpan<byte> data, ref int at, out int major, out ulong value)
    {
        major = 0;
        value = 0;
        if (at >= data.Length)
        {
            return false;
        }
        byte initial = data[at++];
        major = initial >> 5;
        int info = initial & 0x1f;
        if (info < 24)
        {
            value = (ulong)info;
            return true;
        }
        int length = info switch { 24 => 1, 25 => 2, 26 => 4, 27 => 8, _ => 0 };
        if (length == 0 || data.Length - at < length)
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            value = value << 8 | data[at++];
        }
        return true;
    }

    /// <summary>The members of clientDataJSON a ceremony is checked by.</summary>
    private sealed record ClientData(string? Type, string? Challenge, string? Origin, bool CrossOrigin)
    {
        private static readonly JsonDocumentOptions Strict = new() { AllowDuplicateProperties = false };

        /// <summary>The client data, or null when it isn't a JSON object.</summary>
        public static ClientData? Parse(byte[] json)
        {
            try
            {
                using var document = JsonDocument.Parse(json, Strict);
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }
                return new ClientData(
                    Text(root, "type"),
                    Text(root, "challenge"),
                    Text(root, "origin"),
                    root.TryGetProperty("crossOrigin", out var crossOrigin) && crossOrigin.ValueKind == JsonValueKind.True);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string? Text(JsonElement root, string name) =>
            root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
