/*
 * Keeps the sentinel setup's settings (bind address, host names, and an optional Valkey host and
 * port) as indented JSON in the CA directory under the data directory. StageOf works out progress
 * only from which intermediate files exist in that directory, independent of the saved settings.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelteLio.CLI.Services;
using WelteLio.Shared;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>
/// Where `sentinel start ... --enable` has got, counted from disk.
/// </summary>
public sealed class SentinelSetup
{
    public enum Stage
    {
        NotStarted,             // no intermediate key on record
        AwaitingIntermediate,   // intermediate key on record, but no signed intermediate yet
        Active                  // the signed intermediate is on record
    }

    public const string ServiceName = "sentinel";
    public const string ModuleName = "sentinel";

    public const string CsrFile = "sentinel-intermediate.csr";

    public const string PublicKeyFile = "intermediate.pub";

    private const string SettingsFile = "sentinel-setup.json";

    /// <summary>
    /// Settings, key, CSR and certificate paths all resolve under the data directory's certs/ca
    /// folder.
    /// </summary>
    public static string CaDirectory(IStorageService storage) => Path.Combine(storage.GetDataDirectory().FullName, "certs", "ca");

    /// <summary>
    /// Used whenever the JSON lacks "bind", since deserialization keeps property initialisers.
    /// </summary>
    [JsonPropertyName("bind")]
    public string Bind { get; set; } = "127.0.0.1:5385";

    [JsonPropertyName("hosts")]
    public List<string> Hosts { get; set; } = new();

    [JsonPropertyName("valkeyHost")]
    public string? ValkeyHost { get; set; }

    [JsonPropertyName("valkeyPort")]
    public int? ValkeyPort { get; set; }

    /// <summary>
    /// Returns null when nothing has been saved yet. A file containing the JSON null also yields
    /// null.
    /// </summary>
    public static SentinelSetup? Load(IStorageService storage)
    {
        string file = Path.Combine(CaDirectory(storage), SettingsFile);

        if (!File.Exists(file))
            return null;

        return JsonSerializer.Deserialize<SentinelSetup>(File.ReadAllText(file));
    }

    public void Save(IStorageService storage)
    {
        // Does not create the CA directory, so writing throws if that directory does not exist
        // yet.
        File.WriteAllText(Path.Combine(CaDirectory(storage), SettingsFile), JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static Stage StageOf(IStorageService storage)
    {
        string ca = CaDirectory(storage);

        // Checked first, so a signed intermediate makes the stage Active even while the key files
        // are still present.
        if (File.Exists(Path.Combine(ca, "intermediate.crt")))
            return Stage.Active;

        // The key counts whether it is a plain file or one that ProtectedKeyFile reports as
        // protected.
        if (File.Exists(Path.Combine(ca, "intermediate.key")) || ProtectedKeyFile.IsProtected(Path.Combine(ca, "intermediate.key")))
            return Stage.AwaitingIntermediate;

        return Stage.NotStarted;
    }
}
