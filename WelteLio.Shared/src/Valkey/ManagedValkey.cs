using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// The Valkey instances a managed service owns - one per data store, each for the service that needs
/// it. Where each lives on the host, what it's reachable as and which port it uses by default are
/// written down here exactly once.
///
/// An instance is a record, so two of these are the same value once they describe the same Valkey.
/// `Sentinel`, `Identity` and `Memory` are the ones that are everywhere.
/// </summary>
public sealed record ManagedValkey(string Owner, string DisplayName, int DefaultPort)
{
    /// <summary>
    /// The Valkey the sentinel keeps.
    /// </summary>
    public static readonly ManagedValkey Sentinel = new("sentinel", "Sentinel", 6385);

    /// <summary>
    /// The Valkey the identity service keeps to itself.
    /// </summary>
    public static readonly ManagedValkey Identity = new("identity", "Identity", 6386);

    /// <summary>
    /// The Valkey the memory service keeps to itself.
    /// </summary>
    public static readonly ManagedValkey Memory = new("memory", "Memory", 6387);

    /// <summary>
    /// Always loopback, because a managed Valkey isn't meant to be reachable from anywhere else.
    /// </summary>
    public const string LoopbackHost = "127.0.0.1";

    /// <summary>
    /// The compose project this Valkey's containers run under - named exactly as the owning service,
    /// so that `docker compose up` and `down` operate on one Valkey's containers and never on another's.
    /// </summary>
    public string ComposeProjectName => Owner;

    /// <summary>The directory the service's Valkey keeps under a storage root.</summary>
    public string BaseDirectory(string storagePath) => Path.Combine(storagePath, Owner, "valkey");

    /// <summary>The directory the service's Valkey keeps its data in.</summary>
    public string DataDirectory(string storagePath) => Path.Combine(BaseDirectory(storagePath), "data");

    /// <summary>The file the service's Valkey's password is kept in under a storage root.</summary>
    public string PasswordPath(string storagePath) => Path.Combine(BaseDirectory(storagePath), "password");

    /// <summary>
    /// The environment file handed to `docker compose`.
    /// </summary>
    public string EnvFilePath(string storagePath) => Path.Combine(BaseDirectory(storagePath), "compose.env");

    /// <summary>
    /// The port this service's own Valkey listens on - the configured one, or the default.
    /// </summary>
    public int PortOf(ManagedValkeyConfiguration managed) => managed.ManagedPort ?? DefaultPort;

    /// <summary>
    /// The password this service's own Valkey requires - the one it already has if there is one,
    /// otherwise a new random one, which is then kept for every later start.
    /// </summary>
    public string GetOrCreatePassword(string storagePath)
    {
        // Only the first start creates a password; every later start reads it back, so the
        // container and every client agree on one value as long as the file is kept.
        var path = PasswordPath(storagePath);

        if (File.Exists(path))
        {
            // Surrounding whitespace is dropped so a trailing newline added by hand doesn't end up
            // in the password; a file that is empty after trimming counts as missing and is
            // overwritten.
            var existing = File.ReadAllText(path).Trim();
            if (existing.Length > 0)
            {
                return existing;
            }
        }

        // The folder is created before the write, since on a first start neither the service's
        // folder nor its valkey folder exists yet.
        OwnerOnlyFile.CreateDirectory(BaseDirectory(storagePath));

        // Base64url without padding.
        var password = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // Written owner-only because the file holds the secret the container is started with.
        OwnerOnlyFile.WriteAllText(path, password);

        // 32 random bytes give 44 Base64 characters, 43 once the single '=' is trimmed, using only
        // URL-safe characters that need no quoting in the env file.
        return password;
    }

    /// <summary>
    /// Pins the connection configuration to this service's own Valkey: loopback, no user, the managed
    /// port, the given password and plain TCP.
    /// </summary>
    public void ApplyTo(ValkeyConfiguration valkey, ManagedValkeyConfiguration managed, string password)
    {
        // Every field is overwritten, so a host, user or TLS setting in the section can never send
        // a managed service to a Valkey other than its own.
        valkey.Host = LoopbackHost;
        valkey.User = null;
        valkey.Port = PortOf(managed);
        valkey.Password = password;
        valkey.Ssl = false;
    }

    /// <summary>
    /// This service's Valkey connection as its `valkey:` configuration section says it to be, with
    /// this service's own Valkey folded into it whenever it is managed - host and port pinned to the
    /// managed Valkey on loopback, with the stored password. An unmanaged service's is what the
    /// section says.
    /// </summary>
    public ValkeyConfiguration Connection(TalaryonConfiguration configuration, string storagePath)
    {
        var valkey = configuration.Get<ValkeyConfiguration>();
        var managed = configuration.Get<ManagedValkeyConfiguration>();
        if (managed.IsManaged)
        {
            // The password is read or created here as well, so a client built before the task has
            // run still gets the one the container will use.
            ApplyTo(valkey, managed, GetOrCreatePassword(storagePath));
        }

        return valkey;
    }

    /// <summary>
    /// Writes the environment file `docker compose` is handed - the password, the port and the data
    /// directory of this service's own Valkey.
    /// </summary>
    public void WriteEnvFile(string envFilePath, ManagedValkeyConfiguration managed, string storagePath, string password)
    {
        // Each value is written unquoted, one per line; the password can hold neither a newline
        // nor an '=' because of how it is generated.
        OwnerOnlyFile.WriteAllText(envFilePath,
            $"MANAGED_VALKEY_PASSWORD={password}\n" +
            $"MANAGED_VALKEY_PORT={PortOf(managed)}\n" +
            $"MANAGED_VALKEY_DATA_DIR={DataDirectory(storagePath)}\n");
    }
}
