using System.CommandLine;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;

namespace WelteLio.CLI.Commands.Ca;

/// <summary>
/// `ca sign` - signs Sentinel's intermediate CA with the offline root, after
/// `sentinel init` (on the Sentinel host) wrote the CSR. The result is a small
/// public bundle - the intermediate with its path, the root certificate, and the
/// two fingerprints - for `sentinel activate`; the root private key is the only
/// secret involved and stays encrypted in its bundle.
/// </summary>
public class CaSignCommand : BaseCommand
{
    private readonly Argument<string> _csr;
    private readonly Option<string> _bundle;
    private readonly Option<string[]> _domains;
    private readonly Option<string> _name;
    private readonly Option<string> _out;

    public CaSignCommand() : base("sign", "Sign Sentinel's intermediate CA with the root (on the admin machine)")
    {
        _csr = new Argument<string>("csr")
        {
            Description = "The CSR file `sentinel init` wrote on the Sentinel host"
        };
        _bundle = new Option<string>("--bundle")
        {
            Description = "The root bundle of `ca init`",
            DefaultValueFactory = _ => "root-bundle.json"
        };
        // --domain must be repeated once per domain, because AllowMultipleArgumentsPerToken is
        // false; a single token such as "a b" is not split.
        _domains = new Option<string[]>("--domain")
        {
            Description = "A domain the intermediate may sign names under (repeat it: internal names and external ones)",
            Arity = ArgumentArity.OneOrMore,
            AllowMultipleArgumentsPerToken = false
        };
        _name = new Option<string>("--name")
        {
            Description = "The intermediate's name",
            DefaultValueFactory = _ => "WelteLio Sentinel CA"
        };
        _out = new Option<string>("--out")
        {
            Description = "Where to write the signed intermediate",
            DefaultValueFactory = _ => "intermediate-bundle.json"
        };

        Add(_csr);
        Add(_bundle);
        Add(_domains);
        Add(_name);
        Add(_out);
    }

    protected override Task ExecuteAsync()
    {
        var csrPath = ParseResult.GetValue(_csr)!;
        var bundle = RootBundle.Read(ParseResult.GetValue(_bundle)!);
        // A missing --domain yields null, which becomes an empty array so that one check covers
        // both cases.
        var domains = ParseResult.GetValue(_domains) ?? Array.Empty<string>();
        if (domains.Length == 0)
        {
            throw new UserErrorException("At least one --domain is needed (e.g. --domain internal).");
        }

        // The passphrase is asked for only after the bundle has been read and --domain checked, so
        // a bad bundle path or a missing domain fails before any prompt.
        var passphrase = Passphrase.Read("Passphrase of the root key", confirm: false);

        // The root certificate is taken from the bundle, so the issuer matches the key decrypted
        // from the same bundle.
        using var root = X509Certificate2.CreateFromPem(bundle.RootCertificatePem);
        using var rootKey = DecryptOrFail(bundle, passphrase);

        using var intermediate = CaBuilder.SignIntermediate(
            root,
            rootKey,
            File.ReadAllText(csrPath),
            ParseResult.GetValue(_name)!,
            domains);

        // Only public material goes into the output: the intermediate, the root certificate, the
        // fingerprint and a hash of the break-glass token, never the token itself.
        var output = new IntermediateBundle
        {
            IntermediateCertificatePem = intermediate.ExportCertificatePem(),
            RootCertificatePem = bundle.RootCertificatePem,
            RootFingerprint = bundle.Fingerprint,
            BreakGlassTokenHash = IntermediateBundle.HashToken(bundle.BreakGlassToken)
        };

        var outPath = Path.GetFullPath(ParseResult.GetValue(_out)!);
        output.Write(outPath);

        LogMessage.AsSuccess($"Signed the intermediate for {string.Join(", ", domains)}, valid until {intermediate.NotAfter:yyyy-MM-dd}");
        LogMessage.AsInfo($"  Written to {outPath} - public material only; copy it to the Sentinel host and run");
        LogMessage.AsInfo($"  `weltelio sentinel activate {Path.GetFileName(outPath)}` there.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Decrypts the root key, turning a wrong passphrase into a plain "wrong
    /// passphrase" rather than a stack trace - forgetting it is the recovery's
    /// worst moment, not the time for cryptography terms.
    /// </summary>
    internal static RSA DecryptOrFail(RootBundle bundle, string passphrase)
    {
        try
        {
            return CaBuilder.DecryptKey(bundle.EncryptedRootKeyPem, passphrase);
        }
        catch (CryptographicException)
        {
            throw new UserErrorException("Wrong passphrase for the root key.");
        }
    }
}
