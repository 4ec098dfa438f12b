/*
 * Tests `weltelio cert` and `update certificate` as root against the real store
 * /etc/weltelio/certs, then read the resulting PEM files back. Every host name a test uses goes
 * through Host, which clears any leftover store folder and certbot lineage at once; Dispose clears
 * them again at the end. Tests that need certbot call PebbleFixture.Start first. Start runs a
 * local pebble ACME server, appends its address to certbot's cli.ini and points REQUESTS_CA_BUNDLE
 * at a CA made for it; the fixture's Dispose puts all of this back. A renewal is seen as a change
 * of the certificate's serial number.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace WelteLio.Tests;

/// <summary>
/// The cert jobs as root, against the store /etc/weltelio/certs. Those that need certbot get it
/// pointed at a pebble started here (<see cref="PebbleFixture"/>).
/// </summary>
public sealed class CertificateTests : IClassFixture<PebbleFixture>, IDisposable
{
    /// <summary>
    /// Each host gets its own folder here, holding `&lt;host&gt;.crt` and `&lt;host&gt;.key` as
    /// CertPath and KeyPath build them.
    /// </summary>
    private const string Store = "/etc/weltelio/certs";

    private readonly PebbleFixture _pebble;
    private readonly Cli _cli = new();
    /// <summary>
    /// Every host a test registered, removed again in Dispose even when the test failed halfway.
    /// </summary>
    private readonly List<string> _hosts = [];

    public CertificateTests(PebbleFixture pebble)
    {
        // A failed assertion in the constructor fails each test of the class before it touches
        // /etc.
        Assert.True(Environment.UserName == "root", "The certificate tests write under /etc and need root (CI runs as root).");
        _pebble = pebble;
    }

    [Fact]
    public void CreateSelfSignedWritesTheKeyAndAFiveYearCertificate()
    {
        var host = Host("a.example.test");

        var (code, output, error) = _cli.Run("cert", "create", host, "--self-signed");

        Assert.True(code == 0, output + error);
        // Loading the certificate together with the key file yields a certificate that carries the
        // private key, which HasPrivateKey then confirms.
        using var certificate = X509Certificate2.CreateFromPemFile(CertPath(host), KeyPath(host));
        Assert.True(certificate.HasPrivateKey);
        // The window of a day on either side of five years from now allows for the moment of the
        // run and leap days; NotAfter is local time, like DateTime.Now.
        Assert.InRange(certificate.NotAfter, DateTime.Now.AddYears(5).AddDays(-1), DateTime.Now.AddYears(5).AddDays(1));
    }

    [Fact]
    public void CreateGetsAnEcdsaCertificateThroughCertbotAndAnRsaOneWithRsa()
    {
        // Start returns at once when pebble already runs, because the fixture is shared by all
        // tests of the class.
        _pebble.Start();
        var ecdsa = Host("b.example.test");
        var rsa = Host("c.example.test");

        // Without --self-signed the certificate comes from certbot; --rsa asks for an RSA key in
        // place of the ECDSA default.
        Ok("cert", "create", ecdsa);
        Ok("cert", "create", rsa, "--rsa");

        using var ecdsaCertificate = Leaf(ecdsa);
        using var rsaCertificate = Leaf(rsa);
        // Pebble's name in the issuer shows the certificate came through certbot, not the
        // self-signed path.
        Assert.Contains("Pebble", ecdsaCertificate.Issuer);
        Assert.NotNull(ecdsaCertificate.GetECDsaPublicKey());
        Assert.NotNull(rsaCertificate.GetRSAPublicKey());
    }

    [Fact]
    public void ListShowsEachCertificateWithItsValidity()
    {
        _pebble.Start();
        var selfSigned = Host("d.example.test");
        var certbot = Host("e.example.test");
        var expired = Host("f.example.test");
        Ok("cert", "create", selfSigned, "--self-signed");
        Ok("cert", "create", certbot);
        // Written directly with both dates in the past, so list must report it invalid.
        WriteSelfSigned(expired, DateTimeOffset.Now.AddDays(-30), DateTimeOffset.Now.AddDays(-1));

        var (code, output, error) = _cli.Run("cert", "list");

        Assert.True(code == 0, output + error);
        Assert.Contains($"- {selfSigned} [valid]", output);
        Assert.Contains($"- {certbot} [valid]", output);
        Assert.Contains($"- {expired} [invalid]", output);
        // list also prints the path of each certificate file.
        Assert.Contains(CertPath(certbot), output);
    }

    [Fact]
    public void RenewRenewsACertbotCertificateThatIsDue()
    {
        // pebble issues 40-day certificates: due here (45 days), not yet in certbot's own window.
        _pebble.Start();
        var host = Host("g.example.test");
        Ok("cert", "create", host);
        // The serial identifies the issued certificate; a different serial afterwards means renew
        // replaced it.
        var before = Serial(host);

        var (code, output, error) = _cli.Run("cert", "renew", host);

        Assert.True(code == 0, output + error);
        Assert.NotEqual(before, Serial(host));
    }

    [Fact]
    public void RenewAllRenewsWhatIsDueAndLeavesTheRest()
    {
        _pebble.Start();
        var notDue = Host("h.example.test");
        var certbot = Host("i.example.test");
        var selfSignedDue = Host("j.example.test");
        Ok("cert", "create", notDue, "--self-signed");
        Ok("cert", "create", certbot);
        WriteSelfSigned(selfSignedDue, DateTimeOffset.Now.AddDays(-300), DateTimeOffset.Now.AddDays(10));
        var notDueSerial = Serial(notDue);
        var certbotSerial = Serial(certbot);

        var (code, output, error) = _cli.Run("cert", "renew", "--all");

        Assert.True(code == 0, output + error);
        // The self-signed certificate made just before is not due, so its serial must stay.
        Assert.Equal(notDueSerial, Serial(notDue));
        Assert.NotEqual(certbotSerial, Serial(certbot));
        using var renewed = Leaf(selfSignedDue);
        Assert.True(renewed.NotAfter > DateTime.Now.AddYears(4));
    }

    [Fact]
    public void UpdateCertificateAddsTheCronLineOnceAndRenews()
    {
        _pebble.Start();
        var host = Host("k.example.test");
        Ok("cert", "create", host);
        var before = Serial(host);
        // Saved before any change; the exit code is non-zero when root has no crontab, which the
        // finally block uses to choose between restoring and removing.
        var saved = Sh("crontab -l");
        try
        {
            // A known crontab fed through standard input lets the test check that update keeps
            // lines it didn't write.
            Assert.Equal(0, Sh("crontab -", "# kept by the certificate tests\n").ExitCode);

            var first = _cli.Run("update", "certificate");
            // Running twice checks that the renewal line is added only once.
            var second = _cli.Run("update", "certificate");

            Assert.True(first.ExitCode == 0, first.Output + first.Error);
            Assert.True(second.ExitCode == 0, second.Output + second.Error);
            var lines = Sh("crontab -l").Output.Split('\n');
            Assert.Single(lines, line => line.Contains("cert renew --all"));
            Assert.Contains("# kept by the certificate tests", lines);
            // update certificate also renews, seen by the changed serial.
            Assert.NotEqual(before, Serial(host));
        }
        finally
        {
            // The crontab goes back to what it was, or away when there was none.
            var restore = saved.ExitCode == 0 ? Sh("crontab -", saved.Output) : Sh("crontab -r");
            // A failed restore fails the test even when its body passed.
            Assert.Equal(0, restore.ExitCode);
        }
    }

    [Fact]
    public void DeleteRemovesTheCertificateAndCertbotsLineage()
    {
        _pebble.Start();
        var selfSigned = Host("l.example.test");
        var certbot = Host("m.example.test");
        Ok("cert", "create", selfSigned, "--self-signed");
        Ok("cert", "create", certbot);

        // -y skips the confirmation prompt.
        var first = _cli.Run("cert", "delete", selfSigned, "-y");
        var second = _cli.Run("cert", "delete", certbot, "-y");

        Assert.True(first.ExitCode == 0, first.Output + first.Error);
        Assert.True(second.ExitCode == 0, second.Output + second.Error);
        Assert.False(Directory.Exists(Path.Combine(Store, selfSigned)));
        Assert.False(Directory.Exists(Path.Combine(Store, certbot)));
        // certbot's renewal config being gone shows the lineage was deleted through certbot, not
        // just the store folder.
        Assert.False(File.Exists($"/etc/letsencrypt/renewal/{certbot}.conf"));
        Assert.DoesNotContain(selfSigned, _cli.Run("cert", "list").Output);
    }

    [Fact]
    public void CreateOfANameTheCaRefusesEndsInTheProgramsMessage()
    {
        _pebble.Start();
        // This name is on pebble's domainBlocklist, so the ACME order is refused.
        var host = Host(PebbleFixture.RefusedHost);

        var (code, output, error) = _cli.Run("cert", "create", host);

        Assert.Equal(2, code);
        Assert.Contains("certbot failed (exit code 1)", error);
        // No stack-trace lines may show: the failure must reach the user only as the program's own
        // message.
        Assert.DoesNotContain("   at ", output + error);
        // A failed create leaves no folder behind in the store.
        Assert.False(Directory.Exists(Path.Combine(Store, host)));
    }

    public void Dispose()
    {
        _hosts.ForEach(Remove);
        _cli.Dispose();
    }

    /// <summary>Runs weltelio and fails the test when it fails.</summary>
    private void Ok(params string[] args)
    {
        var (code, output, error) = _cli.Run(args);
        Assert.True(code == 0, $"weltelio {string.Join(' ', args)}: {output}{error}");
    }

    /// <summary>A host of this test: anything left of it in the store or certbot is removed, now and after.</summary>
    private string Host(string name)
    {
        _hosts.Add(name);
        // Removing at registration clears anything left over from an earlier, aborted run.
        Remove(name);
        return name;
    }

    private static void Remove(string host)
    {
        // A renewal config marks a certbot lineage; certbot delete removes the lineage itself.
        if (File.Exists($"/etc/letsencrypt/renewal/{host}.conf"))
        {
            Sh($"certbot delete --cert-name {host} --non-interactive");
        }
        if (Directory.Exists(Path.Combine(Store, host)))
        {
            Directory.Delete(Path.Combine(Store, host), true);
        }
    }

    private static string CertPath(string host) => Path.Combine(Store, host, host + ".crt");

    private static string KeyPath(string host) => Path.Combine(Store, host, host + ".key");

    /// <summary>
    /// CreateFromPem takes the first certificate in the file.
    /// </summary>
    private static X509Certificate2 Leaf(string host) => X509Certificate2.CreateFromPem(File.ReadAllText(CertPath(host)));

    private static string Serial(string host)
    {
        using var certificate = Leaf(host);
        return certificate.SerialNumber;
    }

    /// <summary>Puts a self-signed certificate with the given dates into the store, as the CLI would.</summary>
    private static void WriteSelfSigned(string host, DateTimeOffset notBefore, DateTimeOffset notAfter)
    {
        // Lets tests put an expired or nearly due certificate in the store, with the same
        // `.key`/`.crt` pair list and renew read.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
        using var certificate = request.CreateSelfSigned(notBefore, notAfter);
        Directory.CreateDirectory(Path.Combine(Store, host));
        File.WriteAllText(KeyPath(host), key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(CertPath(host), certificate.ExportCertificatePem());
    }

    /// <summary>Runs a bash command line, with the given standard input.</summary>
    internal static (int ExitCode, string Output) Sh(string command, string input = "")
    {
        // Standard input is redirected so a command such as `crontab -` can be fed; standard error
        // is read but not returned.
        var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        start.ArgumentList.Add("-c");
        start.ArgumentList.Add(command);
        using var process = Process.Start(start)!;
        process.StandardInput.Write(input);
        // Closing standard input ends the input, so commands reading it finish.
        process.StandardInput.Close();
        // Standard error is read asynchronously while standard output is read to its end, so
        // neither pipe fills and blocks bash.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        error.Wait();
        return (process.ExitCode, output);
    }
}

/// <summary>
/// pebble on free ports of 127.0.0.1, accepting every challenge, with a TLS certificate made here;
/// certbot is pointed at it through /etc/letsencrypt/cli.ini and REQUESTS_CA_BUNDLE. Started on
/// first use; everything is put back after the tests.
/// </summary>
public sealed class PebbleFixture : IDisposable
{
    /// <summary>
    /// Put on pebble's domainBlocklist in the configuration Start writes.
    /// </summary>
    public const string RefusedHost = "refused.example.test";
    private const string CliIni = "/etc/letsencrypt/cli.ini";

    /// <summary>
    /// Holds pebble.json and the TLS files; deleted in Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("weltelio-pebble-").FullName;
    private Process? _pebble;
    /// <summary>
    /// pebble's ACME port: used in the server URL in cli.ini and in the certbot account path
    /// Dispose removes.
    /// </summary>
    private int _port;
    /// <summary>
    /// Null when there was no cli.ini before Start, so Dispose deletes the file instead of
    /// restoring it.
    /// </summary>
    private string? _savedCliIni;
    private string? _savedBundle;
    /// <summary>
    /// Files present in certbot's keys and csr folders before Start, so Dispose deletes only those
    /// added since.
    /// </summary>
    private HashSet<string> _scratchBefore = [];

    public void Start()
    {
        if (_pebble != null)
        {
            return;
        }
        foreach (var program in new[] { "certbot", "pebble" })
        {
            // `command -v` exits non-zero when the program is not on PATH.
            Assert.True(CertificateTests.Sh($"command -v {program}").ExitCode == 0,
                $"{program} is not installed: the certificate tests need Debian's certbot and pebble (.ci/run installs them).");
        }

        _port = HostSetup.FreePort();
        var (certPath, keyPath, caPath) = WriteTlsFiles();
        // Each port in the configuration comes from its own FreePort call; the TLS certificate and
        // key are the ones WriteTlsFiles just wrote.
        File.WriteAllText(Path.Combine(_folder, "pebble.json"), $$"""
            {"pebble": {"listenAddress": "127.0.0.1:{{_port}}", "managementListenAddress": "127.0.0.1:{{HostSetup.FreePort()}}",
              "certificate": "{{certPath}}", "privateKey": "{{keyPath}}", "httpPort": {{HostSetup.FreePort()}}, "tlsPort": {{HostSetup.FreePort()}},
              "ocspResponderURL": "", "externalAccountBindingRequired": false,
              "domainBlocklist": ["{{RefusedHost}}"], "certificateValidityPeriod": 3456000}
            }
            """);

        var start = new ProcessStartInfo("pebble") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("-config");
        start.ArgumentList.Add(Path.Combine(_folder, "pebble.json"));
        // Every challenge passes, so the example.test names need no reachable server; the other
        // two variables turn off pebble's validation delay and its random nonce rejection, which
        // would slow certbot or make it fail at random.
        start.Environment["PEBBLE_VA_ALWAYS_VALID"] = "1";
        start.Environment["PEBBLE_VA_NOSLEEP"] = "1";
        start.Environment["PEBBLE_WFE_NONCEREJECT"] = "0";
        _pebble = Process.Start(start)!;
        // The lines are discarded, but reading them keeps pebble's pipes drained so it can't block
        // on a full one.
        _pebble.OutputDataReceived += (_, _) => { };
        _pebble.ErrorDataReceived += (_, _) => { };
        _pebble.BeginOutputReadLine();
        _pebble.BeginErrorReadLine();
        // Fails the test when pebble exits or isn't listening within the default ten seconds.
        HostSetup.WaitForPort(_pebble!, "pebble", _port);

        // Taken before certbot first runs against pebble.
        _scratchBefore = Scratch();
        _savedCliIni = File.Exists(CliIni) ? File.ReadAllText(CliIni) : null;
        Directory.CreateDirectory("/etc/letsencrypt");
        // No random sleep: certbot adds one before a renewal without a terminal.
        File.WriteAllText(CliIni, (_savedCliIni ?? "") + $"""

            server = https://127.0.0.1:{_port}/dir
            http-01-port = {HostSetup.FreePort()}
            no-random-sleep-on-renew = true

            """);
        _savedBundle = Environment.GetEnvironmentVariable("REQUESTS_CA_BUNDLE");
        // Set on this test process, so the CLI and the certbot it runs inherit it and trust the CA
        // from WriteTlsFiles.
        Environment.SetEnvironmentVariable("REQUESTS_CA_BUNDLE", caPath);
    }

    public void Dispose()
    {
        // Only a started fixture has settings to undo; the temporary folder is removed in either
        // case.
        if (_pebble != null)
        {
            Environment.SetEnvironmentVariable("REQUESTS_CA_BUNDLE", _savedBundle);
            if (_savedCliIni != null)
            {
                File.WriteAllText(CliIni, _savedCliIni);
            }
            else
            {
                File.Delete(CliIni);
            }
            // certbot keeps its account with pebble in a folder named after the server's address
            // and port; removing it leaves no account for a server that no longer runs.
            var account = $"/etc/letsencrypt/accounts/127.0.0.1:{_port}";
            if (Directory.Exists(account))
            {
                Directory.Delete(account, true);
            }
            foreach (var file in Scratch().Except(_scratchBefore))
            {
                File.Delete(file);
            }
            // pebble is stopped only after certbot's settings have been restored.
            _pebble.Kill();
            _pebble.WaitForExit();
            _pebble.Dispose();
        }
        Directory.Delete(_folder, true);
    }

    /// <summary>The keys and CSRs certbot leaves in its configuration directory.</summary>
    private static HashSet<string> Scratch() =>
        new[] { "/etc/letsencrypt/keys", "/etc/letsencrypt/csr" }
            .Where(Directory.Exists)
            .SelectMany(Directory.EnumerateFiles)
            .ToHashSet();

    /// <summary>A CA (the bundle certbot trusts) and pebble's server certificate for 127.0.0.1 signed by it.</summary>
    private (string Cert, string Key, string Ca) WriteTlsFiles()
    {
        using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var caRequest = new CertificateRequest("CN=weltelio test pebble CA", caKey, HashAlgorithmName.SHA256);
        // A CA that may sign end certificates only, with a subject key identifier the server
        // certificate's authority key identifier refers to.
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
        var now = DateTimeOffset.UtcNow;
        // Valid from five minutes back, to allow for clock skew, until a day from now.
        using var ca = caRequest.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(1));

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        using var server = request.Create(ca, now.AddMinutes(-5), now.AddDays(1), [1, 2, 3, 4, 5, 6, 7, 8]);

        // Returned in the order certificate, key, CA, the same order Start deconstructs them in.
        var paths = (Path.Combine(_folder, "cert.pem"), Path.Combine(_folder, "key.pem"), Path.Combine(_folder, "ca.pem"));
        File.WriteAllText(paths.Item1, server.ExportCertificatePem());
        File.WriteAllText(paths.Item2, key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(paths.Item3, ca.ExportCertificatePem());
        return paths;
    }

}
