/*
 * Reports the state of the host's shared Valkey. It finds the service record whose module is
 * 'valkey', then loads that service's configuration for the storage path and the valkey:clients
 * map. It checks the socket, reads the admin password, and connects once to read the server status
 * and a per-prefix key sample. The certificate expiry comes separately, from a cert.crt found
 * through an env file. Everything is then written either as one JSON object or as text by the two
 * Print methods.
 */
using System.Security.Cryptography.X509Certificates;
using StackExchange.Redis;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Valkey;

namespace WelteLio.CLI.Commands.Valkey;

/// <summary>
/// What the shared Valkey on this host is now: role, memory, clients, the users in its
/// ACL LOG. Read over the socket as the admin - its password is a root-only file.
/// </summary>
public class ValkeyStatusCommand : BaseCommand
{
    /// <summary>
    /// Matched case-insensitively against each service's Module, and also used as the directory
    /// name for the module's own .env.
    /// </summary>
    private const string Module = "valkey";

    public ValkeyStatusCommand()
        : base("status", "Role, memory, clients, certificate and users of the shared Valkey on this host")
    {
        Add(new OutputOption());
    }

    protected override async Task ExecuteAsync()
    {
        // The host's service record of the shared Valkey: its Config points at its .env.
        var service = (await GetRequiredService<IServiceService>().GetServicesAsync())
                          .FirstOrDefault(s => string.Equals(s.Module, Module, StringComparison.OrdinalIgnoreCase))
                      ?? throw new UserErrorException(
                          $"No shared Valkey on this host: `weltelio module install valkey`, then `weltelio service create valkey --module valkey`.");

        var configuration = new TalaryonConfiguration();

        // Without a readable .env, the configuration falls back to whatever TalaryonConfiguration
        // holds by default.
        if (service.ConfigPath is { } envPath && File.Exists(envPath))
        {
            configuration.AddCommandLineArgs([$"--config={envPath}"]).AddYamlFile();
        }

        var storage = configuration.Get<GlobalConfiguration>().StoragePath;
        // A missing clients section becomes an empty map, which the text output reports as 'none
        // served'.
        var clients = ValkeyServerConfiguration.Read(configuration).Clients ?? [];

        // Checked before the password is read, so a stopped Valkey is reported as such even to a
        // user who can't read the password file.
        if (!File.Exists(ValkeyServer.SocketPath(storage)))
        {
            throw new UserErrorException(
                $"The shared Valkey isn't running ({ValkeyServer.SocketPath(storage)} is missing): " +
                $"`weltelio service start {service.Name}`, and its log: `weltelio service logs {service.Name}`.");
        }

        string admin;
        try
        {
            // Trim drops a trailing newline from the file. Only an access error becomes the 'run
            // as root' message; other read errors pass through.
            admin = (await File.ReadAllTextAsync(ValkeyServer.AdminPasswordPath(storage))).Trim();
        }
        catch (UnauthorizedAccessException)
        {
            throw new UserErrorException(
                $"No access to {ValkeyServer.AdminPasswordPath(storage)}: run this as root.");
        }

        ValkeyServerStatus status;
        ValkeyPrefixSample sample;
        // The connection is disposed as soon as both reads finish; the certificate lookup and the
        // printing need no connection.
        using (var connection = await ConnectionMultiplexer.ConnectAsync(
                   ValkeyServerStatus.AdminOptions(storage, admin)))
        {
            if (!connection.IsConnected)
            {
                throw new SystemErrorException(
                    $"The shared Valkey doesn't answer on {ValkeyServer.SocketPath(storage)}.");
            }

            status = await ValkeyServerStatus.ReadAsync(connection, 50);
            sample = await ValkeyPrefixSample.ReadAsync(connection, 10000);
        }

        // Null whenever the env file, the VALKEY_CERT_DIR line or the certificate can't be found
        // or read; the text output then leaves the certificate line out.
        var certificateExpires = CertificateExpiry(storage);

        if (JsonOutput)
        {
            WriteJson(new { status, sample, certificateExpires, clients });
            return;
        }

        Print(status, certificateExpires, clients);
        Print(sample);
    }

    internal static void Print(ValkeyPrefixSample sample)
    {
        // With 500 keys sampled of 2000 the heading says 'sampled 500 of 2000 keys'; once the
        // sample covers every key it gives only the total.
        LogMessage.AsInfo(sample.Sampled < sample.TotalKeys
            ? $"Memory per prefix (sampled {sample.Sampled} of {sample.TotalKeys} keys)"
            : $"Memory per prefix ({sample.TotalKeys} keys)");

        if (sample.Prefixes.Count == 0)
        {
            LogMessage.AsInfo("  none");
        }

        foreach (var row in sample.Prefixes)
        {
            // Bytes become KB with no decimals, so 3072 bytes prints as 3 KB; prefix and counts
            // are padded into columns.
            var line = $"  {row.Prefix,-12} {row.Keys,8} key(s) {row.Bytes / 1024.0,10:F0} KB";

            if (row.WithoutExpiry > 0)
            {
                LogMessage.AsWarning(line + $" - {row.WithoutExpiry} without an expiry: " +
                                     "they stay until the Valkey is full");
            }
            else
            {
                LogMessage.AsInfo(line);
            }
        }
    }

    /// <summary>
    /// Gets the certificate's expiry in UTC from the first existing env file, checking the service
    /// storage's file before the module directory's. The VALKEY_CERT_DIR value is taken verbatim to
    /// the end of the line, with no quote or whitespace stripping. I/O, access and crypto failures
    /// yield null rather than failing the status command.
    /// </summary>
    private DateTime? CertificateExpiry(string storage)
    {
        var files = GetRequiredService<IStorageService>();

        // The compose.env in the service's storage first, then the module's own .env.
        var envFile = new[]
        {
            ValkeyServer.EnvFilePath(storage),
            Path.Combine(files.GetModuleDirectory().FullName, Module, ".env")
        }.FirstOrDefault(File.Exists);

        if (envFile == null)
        {
            return null;
        }

        try
        {
            var certDir = File.ReadLines(envFile)
                .FirstOrDefault(l => l.StartsWith("VALKEY_CERT_DIR=", StringComparison.Ordinal))
                ?.Substring("VALKEY_CERT_DIR=".Length);

            if (certDir == null || !File.Exists(Path.Combine(certDir, "cert.crt")))
            {
                return null;
            }

            using var cert = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(certDir, "cert.crt")));
            return cert.NotAfter.ToUniversalTime();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or
                                       System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    internal static void Print(ValkeyServerStatus status, DateTime? certificateExpires,
        IReadOnlyDictionary<string, string> clients)
    {
        LogMessage.AsInfo($"Valkey {status.Version}, {status.Role}");

        // Maxmemory-policy noeviction: full is a hard stop, not a slowdown.
        var memory = $"  memory {status.UsedMemory / (1024 * 1024)} MB of {status.MaxMemory / (1024 * 1024)} MB " +
                     $"({status.MemoryShare:P0})";

        // Warns from 90% of maxmemory up: with 900 MB of 1000 MB used, a MemoryShare of 0.9
        // already triggers it. Both figures are whole MB from integer division, so 943718400 bytes
        // shows as 900.
        if (status.MemoryShare >= 0.9)
        {
            LogMessage.AsWarning(memory + " - full, it refuses every service's writes");
        }
        else
        {
            LogMessage.AsInfo(memory);
        }

        LogMessage.AsInfo($"  {status.ConnectedClients} client(s) connected");

        // The certificate is renewed by the module through Sentinel.
        if (certificateExpires is { } expires)
        {
            var message = $"  certificate expires {expires:yyyy-MM-dd HH:mm} UTC";

            // Fewer than three days left gives the warning, and so does an expiry already past,
            // because the difference is then negative.
            if (expires - DateTime.UtcNow < TimeSpan.FromDays(3))
            {
                LogMessage.AsWarning(message + " - renewed by the module through Sentinel; is it registered?");
            }
            else
            {
                LogMessage.AsInfo(message);
            }
        }

        LogMessage.AsInfo($"  refused so far: {status.DeniedTlsCertificates} certificate(s) " +
                          $"without a user, {status.DeniedKeys} key(s), {status.DeniedCommands} command(s)");

        // Only the users with a service id, the ones Sentinel created.
        var serviceUsers = status.Users.Where(u => u.ServiceId != null).ToList();

        // Lining the ACL users up with valkey:clients tells whether a service is actually served.
        LogMessage.AsInfo($"Users ({serviceUsers.Count}; from Sentinel and valkey:clients: " +
                          $"{(clients.Count == 0 ? "none served" : string.Join(", ", clients.Select(c => $"{c.Key} -> {c.Value}")))})");

        foreach (var user in serviceUsers)
        {
            // Looks up the service name by its prefix. With no match, FirstOrDefault returns a
            // default pair whose Key is null, which is shown as '?'.
            var serviceName = clients.FirstOrDefault(c => c.Value == user.Prefix).Key ?? "?";
            LogMessage.AsInfo($"  {serviceName,-10} {user.ServiceId,-34} {user.Prefix}:*" +
                              (user.Enabled ? "" : " (off)"));
        }

        LogMessage.AsInfo("Last refusals (ACL LOG)");

        if (status.Denials.Count == 0)
        {
            LogMessage.AsInfo("  none");
        }

        foreach (var denial in status.Denials)
        {
            // Users that ServiceIdOf maps to no service id are shown by their raw ACL user name.
            var who = ValkeyServer.ServiceIdOf(denial.User) is { } serviceId
                ? "service " + serviceId
                : denial.User;

            // The age prints as days.hours:minutes:seconds, so 90061 seconds shows as 1.01:01:01.
            LogMessage.AsWarning($"  {who}: {denial.Reason} {denial.Object} " +
                                 $"({denial.Count}x, {TimeSpan.FromSeconds(denial.AgeSeconds):d\\.hh\\:mm\\:ss} ago)");
        }
    }
}
