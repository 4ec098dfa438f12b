using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;

using StackExchange.Redis;

using WelteLio.Shared.Services.Valkey;

using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Sentinel;
using WelteLio.Shared.Tasks;

namespace WelteLio.Shared.Valkey;

/// <summary>A client of the shared Valkey, the copy of Valkey that the platform's services reach over their own accounts.</summary>
/// <remarks>
/// The address is the configured host when there is one, and otherwise comes from Sentinel once this service is registered there. The connection is made in the background; each
/// call waits for it for a limited time and then fails, while the search for the address goes on.
/// </remarks>
public sealed class SharedValkeyService : IValkeyService, IDisposable, IValkeyKeyExpiry
{
    /// <summary>Starts looking for the shared Valkey and connecting to it in the background.</summary>
    /// <remarks>Calls wait for the connection as long as the configured connect timeout, but at least one second.</remarks>
    public SharedValkeyService(
        TalaryonConfiguration configuration, string storagePath,
        ISentinelClient sentinel, ISentinelRegistrationService registration,
        ILogger<SharedValkeyService>? logger = null)
    {
        // The wait is never under one second: a configured timeout of 250 gives 1000 ms, one of
        // 5000 gives 5000 ms.
        var valkey = configuration.Get<ValkeyConfiguration>();
        var configuredHost = configuration.Get<ManagedValkeyConfiguration>().ConfiguredHost;
        _waitForConnection = TimeSpan.FromMilliseconds(Math.Max(valkey.ConnectTimeout, 1000));

        // Started without awaiting so the constructor returns at once; the result reaches callers
        // only through _inner.
        _ = Task.Run(() => ConnectAsync(valkey, configuredHost, storagePath, sentinel, registration, logger, _stopping.Token));
    }

    /// <summary>With the inner service already given, so no connection is made.</summary>
    internal SharedValkeyService(IValkeyService inner, TimeSpan waitForConnection)
    {
        // The inner service is set before any call can read _inner, so calls never wait here.
        _waitForConnection = waitForConnection;
        _inner.SetResult(inner);
    }

    /// <summary>Without any connection, so every call fails once <paramref name="waitForConnection"/> has passed.</summary>
    internal SharedValkeyService(TimeSpan waitForConnection) { _waitForConnection = waitForConnection; }

    private async Task ConnectAsync(ValkeyConfiguration valkey, string? configuredHost, string storagePath,
        ISentinelClient sentinel, ISentinelRegistrationService registration, ILogger? logger, CancellationToken cancellationToken)
    {
        try
        {
            var endpoint = await FindAsync(valkey, configuredHost, sentinel, registration, logger, cancellationToken);

            // The connection is kept in the field before the client exists, so Dispose can still
            // close it if what follows fails.
            _connection = await ConnectionMultiplexer.ConnectAsync(
                SharedValkey.Options(valkey, endpoint,
                    () => OwnCertificate.Get(storagePath, registration, null),
                    certificate => Validate(certificate, storagePath, registration, endpoint),
                    logger));

            // TrySetResult, since Dispose and a failure can race with this; only the first outcome
            // counts.
            _inner.TrySetResult(new ExpiringValkeyService(_connection, SharedValkey.Connection(valkey, endpoint)));
            logger?.LogInformation("Using the shared Valkey at {Host}:{Port}{Service}",
                endpoint.Host, endpoint.Port, endpoint.ServiceId is null ? "" : $" (service {endpoint.ServiceId})");
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // A failure here ends the search: every later call rethrows this exception instead of
            // waiting.
            logger?.LogError(exception, "Could not set up the connection to the shared Valkey");
            _inner.TrySetException(exception);
        }
    }

    /// <summary>Where the copy can be reached — the config's host with no Sentinel in between, or its own address from Sentinel, which waits out the registration that isn't there yet.</summary>
    private static async Task<SharedValkeyEndpoint> FindAsync(ValkeyConfiguration valkey, string? configuredHost, ISentinelClient sentinel,
        ISentinelRegistrationService registration, ILogger? logger, CancellationToken cancellationToken)
    {
        // A configured host skips Sentinel and its registration entirely, and such an endpoint has
        // no service id.
        if (!string.IsNullOrWhiteSpace(configuredHost))
        {
            return new SharedValkeyEndpoint(configuredHost, valkey.Port, null);
        }

        // The retry delay doubles from one second up to MaxRetryDelay: 1, 2, 4, 8, 16, 30, 30…
        // seconds.
        var delay = TimeSpan.FromSeconds(1);
        var warned = false;
        while (true)
        {
            // Sentinel is asked only once this service has been registered with it.
            var servers = !string.IsNullOrEmpty(registration.ServiceId)
                ? await sentinel.GetValkeyServicesAsync(cancellationToken) : null;

            // A list from Sentinel that holds no usable shared copy counts the same as no list,
            // and the loop goes on.
            if (servers is not null && SharedValkeyEndpoint.From(servers) is { } endpoint)
            {
                return endpoint;
            }

            // Warned about once; the search goes on, since a shared Valkey can be installed later.
            if (!warned && !string.IsNullOrEmpty(registration.ServiceId))
            {
                logger?.LogWarning("No shared Valkey is registered with Sentinel yet (valkey:shared): the service runs without Valkey until one is - "
                    + "install it with `weltelio module install valkey`, or set valkey:host");
                warned = true;
            }

            // Cancelled on Dispose; the OperationCanceledException it throws is swallowed in
            // ConnectAsync, leaving _inner unset.
            await Task.Delay(delay, cancellationToken);
            // Math.Min keeps the ticks from growing without bound across a long wait.
            delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, MaxRetryDelay.Ticks));
        }
    }

    /// <summary>Checks the copy's certificate against this service's certificate authority from Sentinel and against the endpoint's host and service.</summary>
    /// <returns><c>null</c> when the certificate passes, otherwise why it doesn't.</returns>
    private static string? Validate(X509Certificate2 certificate, string storagePath, ISentinelRegistrationService registration, SharedValkeyEndpoint endpoint)
    {
        // Without the directory there is no CA to check against, so the certificate is refused
        // rather than accepted unchecked.
        if (ServiceCertificateDirectory.Resolve(registration, null) is not { } directory)
        {
            return "this service has no certificate of Sentinel's yet";
        }

        // The CA is read from disk on each check, so a CA renewed by Sentinel is used on the next
        // connection.
        var anchored = Path.Combine(storagePath, "certs", directory, "ca.crt");

        return (CertificateChainValidator.ValidateAgainstCa(
                certificate, anchored, new PeerExpectation(endpoint.Host, endpoint.ServiceId), out var reason))
            ? null : reason;
    }

    /// <summary>The connected service, waited for no longer than the connection wait.</summary>
    private async Task<IValkeyService> Inner()
    {
        // Read once so the completed check and the final await see the same task.
        var inner = _inner.Task;

        // Calls fail after the wait rather than hang while the connection is still being looked for.
        if (!inner.IsCompleted && ReferenceEquals(await Task.WhenAny(inner, Task.Delay(_waitForConnection)), inner) is false)
        {
            // Thrown as the library's own connection exception, so callers can handle it like a
            // lost connection.
            throw new RedisConnectionException(ConnectionFailureType.UnableToConnect,
                "The shared Valkey isn't connected yet (its address comes from Sentinel once this service is registered).");
        }

        // Also rethrows the exception set by a failed ConnectAsync.
        return await inner;
    }

    /// <summary>With its expiry — or forever, when that isn't given.</summary>
    public async Task<bool> SetStringAsync(string key, string value, TimeSpan? expiry = null) =>
        await (await Inner()).SetStringAsync(key, value, expiry);

    public async Task<bool> SetStringIfNotExistsAsync(string key, string value, TimeSpan? expiry = null) =>
        await (await Inner()).SetStringIfNotExistsAsync(key, value, expiry);

    public async Task<string?> AcquireLockAsync(string resource, TimeSpan expiry) =>
        await (await Inner()).AcquireLockAsync(resource, expiry);

    public async Task<bool> ReleaseLockAsync(string resource, string lockToken) =>
        await (await Inner()).ReleaseLockAsync(resource, lockToken);

    public async Task<bool> ExtendLockAsync(string resource, string lockToken, TimeSpan expiry) =>
        await (await Inner()).ExtendLockAsync(resource, lockToken, expiry);

    public async Task<string?> GetStringAsync(string key) =>
        await (await Inner()).GetStringAsync(key);

    public async Task<bool> DeleteAsync(string key) =>
        await (await Inner()).DeleteAsync(key);

    public async Task<bool> KeyExistsAsync(string key) =>
        await (await Inner()).KeyExistsAsync(key);

    public async Task<TimeSpan?> GetKeyExpiryAsync(string key) =>
        await (await Inner()).GetKeyExpiryAsync(key);

    public async Task<List<string>> GetKeysByPatternAsync(string pattern) =>
        await (await Inner()).GetKeysByPatternAsync(pattern);

    public async Task<long> ListRightPushAsync(string key, string value) =>
        await (await Inner()).ListRightPushAsync(key, value);

    public async Task<List<string>> ListRangeAsync(string key) =>
        await (await Inner()).ListRangeAsync(key);

    public async Task<List<string>> ListRangeAsync(string key, long start, long stop) =>
        await (await Inner()).ListRangeAsync(key, start, stop);

    public async Task<long> ListLengthAsync(string key) =>
        await (await Inner()).ListLengthAsync(key);

    public async Task<bool> ListClearAsync(string key) =>
        await (await Inner()).ListClearAsync(key);

    public async Task<bool> ListTrimAsync(string key, long start, long stop) =>
        await (await Inner()).ListTrimAsync(key, start, stop);

    public async Task<bool> ExpireAsync(string key, TimeSpan expiry) =>
        await (await Inner()).ExpireAsync(key, expiry);

    public void Dispose()
    {
        // Cancelled first so a search still in progress stops before anything is disposed.
        _stopping.Cancel();

        // A completed client owns the connection, so disposing it closes both; the connection is
        // not disposed twice.
        if (_inner.Task.IsCompletedSuccessfully)
        {
            _inner.Task.Result.Dispose();
        }
        else
        {
            // No client was made yet, so the connection, if there is one, is disposed on its own.
            _connection?.Dispose();
        }
    }

    /// <summary>The longest wait between two attempts to find the shared Valkey.</summary>
    private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(30);

    private readonly TimeSpan _waitForConnection;

    private IConnectionMultiplexer? _connection;
    private readonly TaskCompletionSource<IValkeyService> _inner = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CancellationTokenSource _stopping = new();
}
