using System.Security.Cryptography.X509Certificates;

using StackExchange.Redis;

using Microsoft.Extensions.Logging;

using WelteLio.Shared.Services.Valkey;

using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Connects to the one shared Valkey this installation's sentinel advertises. The configuration is
/// the same section ([valkey]) it's always read from, but the host and port are the advertised ones,
/// there's no user or password, and the connection is always encrypted with a client certificate.
/// </summary>
public static class SharedValkey
{
    /// <summary>
    /// Whether the shared Valkey is configured for this service.
    /// </summary>
    public static bool IsConfigured(TalaryonConfiguration configuration) => configuration.Get<ManagedValkeyConfiguration>().Shared;

    /// <summary>
    /// The connection options for the shared Valkey: TLS against the endpoint's host, the client
    /// certificate selected on every handshake, and the server certificate checked by
    /// <paramref name="validate"/>, which returns null when it accepts one and a reason otherwise.
    /// </summary>
    public static ConfigurationOptions Options(ValkeyConfiguration valkey, SharedValkeyEndpoint endpoint,
        Func<X509Certificate2?> clientCertificate, Func<X509Certificate2, string?> validate, ILogger? logger = null)
        => ValkeyConnectionOptions.From(Connection(valkey, endpoint), options =>
        {
            // No ACL user and no password - the client certificate is what identifies this service.
            options.User = null;
            options.Password = null;
            options.Ssl = true;
            options.SslHost = endpoint.Host;
            // An empty tie-breaker keeps the client from writing its tie-breaker key into the
            // shared store.
            options.TieBreaker = "";
            // CONFIG and CLUSTER are excluded so the client never issues commands a shared server
            // may deny to a service.
            options.CommandMap = CommandMap.Create(new HashSet<string> { "CONFIG", "CLUSTER" }, false);
            // Asked on every handshake, so a renewed certificate is picked up without reconnecting.
            options.CertificateSelection += (_, _, _, _, _) => clientCertificate();
            // Certificate policy is left entirely to the caller; the library's own chain check is
            // replaced by this handler.
            options.CertificateValidation += (_, certificate, _, _) =>
            {
                if (certificate is null)
                {
                    logger?.LogWarning("The shared Valkey at {Host}:{Port} presented no certificate", endpoint.Host, endpoint.Port);
                    return false;
                }

                // A certificate that isn't an X509Certificate2 is reloaded from its raw bytes, so
                // the validator always gets the full type.
                var failure = validate(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
                if (failure is not null)
                {
                    logger?.LogWarning("Refused the shared Valkey at {Host}:{Port}: {Failure}", endpoint.Host, endpoint.Port, failure);
                }

                return failure is null;
            };
        });

    /// <summary>
    /// The configuration a connection to the shared Valkey is given: the database and timeouts of the
    /// `valkey:` section, with the host and port of the endpoint, no user, and always encrypted.
    /// </summary>
    public static ValkeyConfiguration Connection(ValkeyConfiguration valkey, SharedValkeyEndpoint endpoint) => new()
    {
        Host = endpoint.Host,
        Port = endpoint.Port,
        Database = valkey.Database,
        Ssl = true,
        ConnectTimeout = valkey.ConnectTimeout,
        SyncTimeout = valkey.SyncTimeout
    };
}
