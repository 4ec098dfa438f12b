using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared;

namespace WelteLio.CLI.Services;

/// <summary>
/// Certificates in the store <c>/etc/weltelio/certs/&lt;host&gt;/&lt;host&gt;.{crt,key}</c>: Let's Encrypt
/// ones through certbot (its live files are copied into the store) and self-signed ones made
/// locally.
/// </summary>
public class CertificateService : ICertificateService
{
    private const string StoreRoot = "/etc/weltelio/certs";
    private const string LetsEncryptRoot = "/etc/letsencrypt";
    private const int RenewalDays = 45;

    /// <summary>
    /// Any crontab line containing this text counts as the renewal job.
    /// </summary>
    private const string CronMarker = "cert renew --all";

    // A DNS name: dot-separated labels of letters, digits and inner hyphens, at most 253 characters.
    private static readonly Regex HostnamePattern = new(
        @"^(?=.{1,253}$)[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?(\.[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?)*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // Only such a path goes into the crontab line unquoted.
    private static readonly Regex PlainPathPattern = new(@"^[A-Za-z0-9/._-]+$", RegexOptions.CultureInvariant);

    public async Task<Models.Certificate> CreateCertificateAsync(string hostname, bool useRsa = false)
    {
        hostname = ValidateHostname(hostname);

        LogMessage.AsInfo($"Requesting a Let's Encrypt certificate ({(useRsa ? "RSA" : "ECDSA")}) for '{hostname}' via certbot...");
        await RunCertbotAsync(
            "certonly --standalone --non-interactive --agree-tos --register-unsafely-without-email " +
            $"--key-type {(useRsa ? "rsa" : "ecdsa")} -d {hostname} --cert-name {hostname}");

        return await CopyFromLineageAsync(hostname);
    }

    public async Task<Models.Certificate> CreateSelfSignedCertificateAsync(string hostname, int validYears = 5)
    {
        hostname = ValidateHostname(hostname);

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

        var subject = new X500DistinguishedNameBuilder();
        subject.AddCommonName(hostname);
        var request = new CertificateRequest(subject.Build(), key, HashAlgorithmName.SHA256);

        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName(hostname);
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1", "Server Authentication") }, false));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

        // Backdated a little so a clock slightly behind on the client still accepts it.
        var now = DateTimeOffset.UtcNow;
        using var certificate = request.CreateSelfSigned(now.AddMinutes(-5), now.AddYears(validYears));

        await WriteStoreAsync(hostname, certificate.ExportCertificatePem() + "\n", key.ExportPkcs8PrivateKeyPem() + "\n");
        return await ReadCertificateAsync(hostname);
    }

    public async Task<IReadOnlyList<Models.Certificate>> GetCertificatesAsync()
    {
        if (!Directory.Exists(StoreRoot))
        {
            return [];
        }

        var certificates = new List<Models.Certificate>();
        foreach (var directory in Directory.EnumerateDirectories(StoreRoot))
        {
            // Only <dir>/<dir>.crt counts; other directories in the store are skipped.
            var hostname = Path.GetFileName(directory);
            if (File.Exists(CertPath(hostname)))
            {
                certificates.Add(await ReadCertificateAsync(hostname));
            }
        }

        return certificates.OrderBy(c => c.Hostname, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public async Task DeleteCertificateAsync(string hostname)
    {
        hostname = ValidateHostname(hostname);
        var hostDirectory = HostDirectory(hostname);
        if (!Directory.Exists(hostDirectory))
        {
            throw new UserErrorException($"No certificate for '{hostname}' in {StoreRoot}.");
        }

        Directory.Delete(hostDirectory, recursive: true);

        if (!File.Exists(RenewalConfPath(hostname)))
        {
            return;
        }

        // The lineage goes too, so certbot stops renewing a certificate nobody uses. The store is
        // already gone, so a failure here only warns.
        ProcessResult result;
        try
        {
            result = await ProcessRunner.RunAsync("certbot", $"delete --cert-name {hostname} --non-interactive");
        }
        catch (Win32Exception)
        {
            LogMessage.AsWarning($"certbot could not be run, so its lineage for '{hostname}' in {LetsEncryptRoot} was left in place.");
            return;
        }

        if (!result.Success)
        {
            LogMessage.AsWarning($"certbot could not delete its lineage for '{hostname}': {ErrorText(result)}");
        }
    }

    public async Task<Models.Certificate> RenewCertificateAsync(string hostname)
    {
        hostname = ValidateHostname(hostname);
        if (!Directory.Exists(HostDirectory(hostname)))
        {
            throw new UserErrorException($"No certificate for '{hostname}' in {StoreRoot}.");
        }

        if (!await ShouldRenewCertificateAsync(CertPath(hostname), RenewalDays))
        {
            LogMessage.AsInfo($"The certificate for '{hostname}' is valid for at least {RenewalDays} more days; not renewed.");
            return await ReadCertificateAsync(hostname);
        }

        return await RenewDueAsync(hostname);
    }

    public async Task<IReadOnlyList<Models.Certificate>> RenewAllCertificatesAsync()
    {
        var renewed = new List<Models.Certificate>();
        var failed = new List<string>();

        foreach (var certificate in await GetCertificatesAsync())
        {
            if (!await ShouldRenewCertificateAsync(certificate.CertPath!, RenewalDays))
            {
                continue;
            }

            // One failing host doesn't stop the others; the failures are reported at the end.
            try
            {
                renewed.Add(await RenewDueAsync(ValidateHostname(certificate.Hostname)));
            }
            catch (Exception ex)
            {
                LogMessage.AsError($"Could not renew '{certificate.Hostname}': {ex.Message}");
                failed.Add(certificate.Hostname!);
            }
        }

        if (failed.Count > 0)
        {
            throw new SystemErrorException(
                $"Renewed {renewed.Count} certificate(s), but {failed.Count} failed: {string.Join(", ", failed)}");
        }

        return renewed;
    }

    public async Task<bool> ShouldRenewCertificateAsync(string certPath, int minDaysValid = 45)
    {
        try
        {
            using var certificate = X509Certificate2.CreateFromPem(await File.ReadAllTextAsync(certPath));
            return (certificate.NotAfter - DateTime.Now).TotalDays < minDaysValid;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or ArgumentException)
        {
            // Missing or unreadable: a new certificate is due.
            return true;
        }
    }

    public async Task EnsureRenewalCronJobExistsAsync()
    {
        ProcessResult current;
        try
        {
            current = await ProcessRunner.RunAsync("crontab", "-l");
        }
        catch (Win32Exception)
        {
            throw new SystemErrorException("crontab could not be run - install cron to renew certificates automatically.");
        }

        // "no crontab for <user>" is an empty crontab; any other failure stops here, so the
        // rewrite below can't replace a crontab that couldn't be read.
        if (!current.Success && !current.StandardError.Contains("no crontab", StringComparison.OrdinalIgnoreCase))
        {
            throw new SystemErrorException($"Could not read the crontab: {ErrorText(current)}");
        }

        if (current.Success && current.StandardOutput.Split('\n').Any(line => line.Contains(CronMarker)))
        {
            return;
        }

        var line = $"0 3 * * * {WeltelioExecutable()} {CronMarker} >/dev/null 2>&1";
        var result = await ProcessRunner.RunAsync(
            "/bin/bash",
            $"-c \"(crontab -l 2>/dev/null; echo '{line}') | crontab -\"");
        if (!result.Success)
        {
            throw new SystemErrorException($"Could not add the certificate renewal job to the crontab: {ErrorText(result)}");
        }

        LogMessage.AsSuccess($"Added the daily certificate renewal job to the crontab: {line}");
    }

    /// <summary>
    /// Renews a certificate already found due: through certbot when it has a lineage (forced, as
    /// certbot's own window is shorter than the 45 days used here), else as a new self-signed one.
    /// </summary>
    private async Task<Models.Certificate> RenewDueAsync(string hostname)
    {
        if (File.Exists(RenewalConfPath(hostname)))
        {
            LogMessage.AsInfo($"Renewing the Let's Encrypt certificate for '{hostname}' via certbot...");
            await RunCertbotAsync($"renew --cert-name {hostname} --non-interactive --force-renewal");
            return await CopyFromLineageAsync(hostname);
        }

        LogMessage.AsInfo($"Replacing the self-signed certificate for '{hostname}'...");
        return await CreateSelfSignedCertificateAsync(hostname);
    }

    /// <summary>
    /// Runs certbot; a missing certbot or a failing run becomes a SystemErrorException.
    /// </summary>
    private async Task RunCertbotAsync(string arguments)
    {
        ProcessResult result;
        try
        {
            result = await ProcessRunner.RunAsync("certbot", arguments);
        }
        catch (Win32Exception)
        {
            throw new SystemErrorException(
                "certbot could not be run - install certbot (e.g. 'apt-get install certbot'), or use --self-signed.");
        }

        if (!result.Success)
        {
            throw new SystemErrorException($"certbot failed (exit code {result.ExitCode}): {ErrorText(result)}");
        }
    }

    /// <summary>
    /// Copies certbot's fullchain.pem and privkey.pem for the host into the store.
    /// </summary>
    private async Task<Models.Certificate> CopyFromLineageAsync(string hostname)
    {
        var liveDirectory = Path.Combine(LetsEncryptRoot, "live", hostname);
        var fullchain = Path.Combine(liveDirectory, "fullchain.pem");
        var privkey = Path.Combine(liveDirectory, "privkey.pem");

        if (!File.Exists(fullchain) || !File.Exists(privkey))
        {
            throw new SystemErrorException($"certbot finished, but {fullchain} or {privkey} is missing.");
        }

        await WriteStoreAsync(hostname, await File.ReadAllTextAsync(fullchain), await File.ReadAllTextAsync(privkey));
        return await ReadCertificateAsync(hostname);
    }

    /// <summary>
    /// Writes the key (owner-only) and then the certificate in place, so files that already exist
    /// keep their owner.
    /// </summary>
    private async Task WriteStoreAsync(string hostname, string certificatePem, string keyPem)
    {
        Directory.CreateDirectory(HostDirectory(hostname));
        OwnerOnlyFile.WriteAllText(KeyPath(hostname), keyPem);
        await File.WriteAllTextAsync(CertPath(hostname), certificatePem);
    }

    /// <summary>
    /// The first certificate of the host's .crt (the leaf of a full chain); an unreadable one is
    /// listed without dates and as not valid.
    /// </summary>
    private async Task<Models.Certificate> ReadCertificateAsync(string hostname)
    {
        var result = new Models.Certificate
        {
            Hostname = hostname,
            CertPath = CertPath(hostname),
            KeyPath = KeyPath(hostname)
        };

        try
        {
            using var certificate = X509Certificate2.CreateFromPem(await File.ReadAllTextAsync(result.CertPath));
            var now = DateTime.Now;
            result.CreatedDate = certificate.NotBefore;
            result.ExpiryDate = certificate.NotAfter;
            result.IsValid = now >= certificate.NotBefore && now <= certificate.NotAfter;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or ArgumentException)
        {
            result.IsValid = false;
        }

        return result;
    }

    /// <summary>
    /// Trimmed and lower-cased, so the store and certbot's lineage use one spelling of the name.
    /// </summary>
    private static string ValidateHostname(string? hostname)
    {
        var trimmed = hostname?.Trim() ?? "";
        if (!HostnamePattern.IsMatch(trimmed))
        {
            throw new UserErrorException(
                $"'{hostname}' is not a valid hostname - use a DNS name of letters, digits, hyphens and dots.");
        }

        return trimmed.ToLowerInvariant();
    }

    /// <summary>
    /// The running program when it is the weltelio executable with a plain path, else "weltelio"
    /// from cron's PATH.
    /// </summary>
    private static string WeltelioExecutable()
    {
        var processPath = Environment.ProcessPath;
        return processPath != null
               && Path.GetFileName(processPath) == "weltelio"
               && PlainPathPattern.IsMatch(processPath)
            ? processPath
            : "weltelio";
    }

    private static string ErrorText(ProcessResult result) =>
        string.IsNullOrWhiteSpace(result.StandardError) ? result.StandardOutput.Trim() : result.StandardError.Trim();

    private static string HostDirectory(string hostname) => Path.Combine(StoreRoot, hostname);

    private static string CertPath(string hostname) => Path.Combine(StoreRoot, hostname, $"{hostname}.crt");

    private static string KeyPath(string hostname) => Path.Combine(StoreRoot, hostname, $"{hostname}.key");

    private static string RenewalConfPath(string hostname) => Path.Combine(LetsEncryptRoot, "renewal", $"{hostname}.conf");
}
