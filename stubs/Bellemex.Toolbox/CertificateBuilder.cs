// Stand-in for the maker's toolbox (Bellemex.Toolbox / Talaryon.Toolbox): loads a PEM
// certificate with its PEM private key through the framework's own loader.
using System.Security.Cryptography.X509Certificates;

namespace Bellemex.Toolbox;

public sealed class CertificateBuilder
{
    private readonly string _certificatePath;
    private string? _keyPath;

    private CertificateBuilder(string certificatePath) => _certificatePath = certificatePath;

    public static CertificateBuilder LoadFrom(string certificatePath) => new(certificatePath);

    public CertificateBuilder WithKey(string keyPath)
    {
        _keyPath = keyPath;
        return this;
    }

    public X509Certificate2? Build() => X509Certificate2.CreateFromPemFile(_certificatePath, _keyPath);
}
