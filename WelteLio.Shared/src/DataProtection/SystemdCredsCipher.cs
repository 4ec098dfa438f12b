/*
 * Keeps the ASP.NET Core data-protection key ring sealed at rest through an ICredentialCipher, by
 * default one that hands its work to ProtectedKeyFile. The encryptor writes the key's XML as a
 * single line and seals it under a fixed credential name. It stores the result as the text of a
 * lone element and records the decryptor type. The decryptor checks that element's name and opens
 * its text with the same credential name. Both sides read CredentialName and ElementName, so the
 * two constants hold for writing and reading alike.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;

namespace WelteLio.Shared.DataProtection;

public sealed class SystemdCredsCipher : ICredentialCipher
{
    /// <summary>
    /// A shared instance, used when a decryptor is built with no services or finds no cipher
    /// registered.
    /// </summary>
    public static readonly SystemdCredsCipher Instance = new();

    public bool Available => ProtectedKeyFile.Available;
    public string Encrypt(string name, string plaintext) => ProtectedKeyFile.EncryptText(name, plaintext);
    public string Decrypt(string name, string ciphertext) => ProtectedKeyFile.DecryptText(name, ciphertext);
}

/// <summary>
/// Encrypts the ASP.NET data-protection key ring at rest with systemd-creds.
/// </summary>
public sealed class SystemdCredsXmlEncryptor(ICredentialCipher cipher) : IXmlEncryptor
{
    public const string CredentialName = "weltelio-dataprotection-key";
    public const string ElementName = "systemdCreds";

    public EncryptedXmlInfo Encrypt(System.Xml.Linq.XElement plaintextElement)
    {
        ArgumentNullException.ThrowIfNull(plaintextElement);
        // DisableFormatting writes the element with no added whitespace before it is sealed.
        var sealed_ = cipher.Encrypt(CredentialName, plaintextElement.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        // The decryptor type is stored with the key, so the data-protection system knows what to
        // create when it reads the key back.
        return new EncryptedXmlInfo(new System.Xml.Linq.XElement(ElementName, sealed_), typeof(SystemdCredsXmlDecryptor));
    }
}

public sealed class SystemdCredsXmlDecryptor : IXmlDecryptor
{
    private readonly ICredentialCipher _cipher;

    // Parameterless for activators that pass no services.
    public SystemdCredsXmlDecryptor() : this(SystemdCredsCipher.Instance) { }
    /// <summary>
    /// Falls back to the shared systemd-creds cipher when the container holds no ICredentialCipher.
    /// </summary>
    public SystemdCredsXmlDecryptor(IServiceProvider services) : this(services.GetService<ICredentialCipher>() ?? SystemdCredsCipher.Instance) { }
    internal SystemdCredsXmlDecryptor(ICredentialCipher cipher) => _cipher = cipher;

    public System.Xml.Linq.XElement Decrypt(System.Xml.Linq.XElement encryptedElement)
    {
        ArgumentNullException.ThrowIfNull(encryptedElement);
        // Only an element with the name the encryptor writes is accepted.
        if (encryptedElement.Name.LocalName != SystemdCredsXmlEncryptor.ElementName)
            throw new InvalidOperationException("Not a key secret encrypted with systemd-creds.");
        var xml = _cipher.Decrypt(SystemdCredsXmlEncryptor.CredentialName, encryptedElement.Value);
        // The opened text must parse as XML, or Parse throws.
        return System.Xml.Linq.XElement.Parse(xml);
    }
}
