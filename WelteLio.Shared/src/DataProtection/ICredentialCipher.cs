namespace WelteLio.Shared.DataProtection;

/// <summary>
/// Per-credential application-layer encryption (DATAPROTECT.md) — the second layer that protects
/// credential blobs on the KEK-less systems. The name is the purpose: two credentials share a key only
/// if they agree on the name. Implementations fail CLOSED — with no key bound, <see cref="Encrypt"/>
/// throws and <see cref="Decrypt"/> returns null. Implementations with key material own
/// zeroisation of transient buffers.
/// </summary>
public interface ICredentialCipher
{
    /// <summary>True once an ecosystem key is bound and the cipher can encrypt and decrypt.</summary>
    bool Available { get; }

    /// <summary>Encrypt <paramref name="plaintext"/> under a key derived from <paramref name="name"/>; throws <see cref="InvalidOperationException"/> when <see cref="Available"/> is false.</summary>
    string Encrypt(string name, string plaintext);

    /// <summary>Decrypt a blob produced by <see cref="Encrypt"/> under the same <paramref name="name"/>; null when unavailable, malformed, or tampered with — a section that cannot open is reported absent, never thrown.</summary>
    string? Decrypt(string name, string ciphertext);
}
