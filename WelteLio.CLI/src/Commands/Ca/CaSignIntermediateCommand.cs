/*
 * Turns the intermediate CA's signing request into a signed certificate bundle, using the root key
 * from the root bundle. It checks the inputs, asks for the root key's passphrase, decrypts the key
 * and has CaBuilder sign the CSR for the given domains. It then writes an IntermediateBundle
 * holding the intermediate and root certificate PEMs, the root fingerprint and a hash of the
 * break-glass token. The decrypted key and the certificates are disposed when ExecuteAsync
 * returns, and the key itself is never written out. DecryptOrFail maps decryption failures to a
 * user error.
 */
using System.CommandLine;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Certificates;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Ca;

/// <summary>
/// #134: Sign the intermediate CA - the one step on the admin machine (the
/// only one where the root key exists). The resulting bundle is all
/// Sentinel needs: public chain material, fingerprint, and the hash of the
/// break-glass token. Copy that file to the Sentinel host and run
/// `weltelio bootstrap --intermediate <file>` there.
/// </summary>
public class CaSignIntermediateCommand : BaseCommand
{
    private readonly Argument<string> _csr;
    private readonly Option<string> _bundle;
    private readonly Option<string[]> _domains;
    private readonly Option<string> _name;
    private readonly Option<string> _out;

    public CaSignIntermediateCommand() : base("sign-intermediate", "Sign Sentinel's intermediate CA with the root (on the admin machine)")
    {
        _csr = new Argument<string>("csr") { Description = "The CSR file `bootstrap` wrote on the Sentinel host" };
        _bundle = new Option<string>("--bundle") { Description = "The root bundle of `ca init`", DefaultValueFactory = _ => "root-bundle.json" };
        // AllowMultipleArgumentsPerToken = false makes each --domain take exactly one value, so
        // several domains need the flag repeated, e.g. --domain internal --domain example.org.
        _domains = new Option<string[]>("--domain")
        {
            Description = "A domain the intermediate may sign names under (repeat it: internal names and external ones)",
            Arity = ArgumentArity.OneOrMore,
            AllowMultipleArgumentsPerToken = false
        };
        _name = new Option<string>("--name") { Description = "The intermediate's name", DefaultValueFactory = _ => "WelteLio Sentinel CA" };
        _out = new Option<string>("--out") { Description = "Where to write the signed intermediate", DefaultValueFactory = _ => "intermediate-bundle.json" };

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
        // When --domain is absent, GetValue can yield null. Coalescing to an empty array leaves
        // the Length check below as the one place that reports it, as a user error.
        var domains = ParseResult.GetValue(_domains) ?? [];
        if (domains.Length == 0)
        {
            throw new UserErrorException("At least one --domain is needed (e.g. --domain internal).");
        }

        // The prompt comes after the domain check, so a missing --domain fails before the user is
        // asked for the passphrase.
        var passphrase = Passphrase.Read("Passphrase of the root key", false);

        // These using declarations keep the root certificate, root key and signed intermediate
        // alive to the end of the method. The intermediate is still needed below for
        // ExportCertificatePem and NotAfter.
        using var root = X509Certificate2.CreateFromPem(bundle.RootCertificatePem);
        using var rootKey = DecryptOrFail(bundle, passphrase);
        using var intermediate = CaBuilder.SignIntermediate(
            root,
            rootKey,
            File.ReadAllText(csrPath),
            ParseResult.GetValue(_name)!,
            domains);

        var intermediateBundle = new IntermediateBundle
        {
            IntermediateCertificatePem = intermediate.ExportCertificatePem(),
            RootCertificatePem = bundle.RootCertificatePem,
            RootFingerprint = bundle.Fingerprint,
            BreakGlassTokenHash = IntermediateBundle.HashToken(bundle.BreakGlassToken),
        };
        // The full path is resolved so the success message shows exactly where the file landed.
        // The bootstrap hint below uses just its file name.
        var outPath = Path.GetFullPath(ParseResult.GetValue(_out)!);
        intermediateBundle.Write(outPath);

        LogMessage.AsSuccess($"Signed the intermediate for {string.Join(", ", domains)}, valid until {intermediate.NotAfter:yyyy-MM-dd}");
        LogMessage.AsInfo($"  Written to {outPath} - public material only; copy it to the Sentinel host and run");
        LogMessage.AsInfo($"  `weltelio bootstrap --intermediate {Path.GetFileName(outPath)}` there.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// A wrong passphrase is a user error, not a crash.
    /// </summary>
    internal static RSA DecryptOrFail(RootBundle bundle, string passphrase)
    {
        // Only a CryptographicException from DecryptKey becomes a UserErrorException. Any other
        // exception passes through unchanged.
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
