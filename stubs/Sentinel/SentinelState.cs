// Stand-in Sentinel: what it holds - issued tokens, registered services, host reports, published
// maintenance documents and orders, drafts - kept in one owner-only JSON file and reloaded at start.
using System.Text.Json;
using System.Text.Json.Serialization;
using WelteLio.Shared;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Stubs.Sentinel;

/// <summary>A token as the stand-in keeps it: its value, with what it was issued for.</summary>
public sealed class IssuedToken
{
    [JsonPropertyName("value")] public string Value { get; set; } = string.Empty;
    [JsonPropertyName("role")] public string Role { get; set; } = string.Empty;
    [JsonPropertyName("serviceName")] public string? ServiceName { get; set; }
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
    [JsonPropertyName("hosts")] public List<string> Hosts { get; set; } = [];
    [JsonPropertyName("expiresAt")] public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>How a token is named once issued: its first 8 characters.</summary>
    public const int PreviewLength = 8;

    [JsonIgnore] public string Preview => Value[..Math.Min(PreviewLength, Value.Length)];

    [JsonIgnore] public bool IsLive => DateTimeOffset.UtcNow < ExpiresAt;

    [JsonIgnore] public bool IsAdmin => Role == "user:admin";

    /// <summary>The token as the API shows it; the value itself only when it is issued.</summary>
    public AccessToken Show(bool withValue = false) => new()
    {
        TokenValue = withValue ? Value : string.Empty,
        TokenPreview = Preview,
        Role = Role,
        ServiceName = ServiceName,
        ServiceId = ServiceId,
        Hosts = [.. Hosts],
        ExpiresAt = ExpiresAt,
    };
}

public sealed class SentinelState
{
    [JsonPropertyName("tokens")] public List<IssuedToken> Tokens { get; set; } = [];
    [JsonPropertyName("services")] public List<ServiceInfo> Services { get; set; } = [];
    /// <summary>The newest report of each host, by the host's name in lowercase.</summary>
    [JsonPropertyName("reports")] public Dictionary<string, HostReport> Reports { get; set; } = new();
    /// <summary>The published keyring and policy, by kind.</summary>
    [JsonPropertyName("documents")] public Dictionary<string, SignedDocument> Documents { get; set; } = new();
    [JsonPropertyName("orders")] public List<MaintenanceOrderRecord> Orders { get; set; } = [];
    [JsonPropertyName("drafts")] public List<MaintenanceDraft> Drafts { get; set; } = [];

    private string _path = string.Empty;
    private readonly object _lock = new();

    public SentinelState() { }

    /// <summary>The state kept at <paramref name="path"/>, or an empty one.</summary>
    public SentinelState(string path)
    {
        _path = path;
        if (File.Exists(path))
        {
            var kept = JsonSerializer.Deserialize<SentinelState>(File.ReadAllText(path)) ?? new SentinelState();
            (Tokens, Services, Reports, Documents, Orders, Drafts) =
                (kept.Tokens, kept.Services, kept.Reports, kept.Documents, kept.Orders, kept.Drafts);
        }
    }

    /// <summary>Reads the state under the lock.</summary>
    public T Read<T>(Func<SentinelState, T> read)
    {
        lock (_lock) return read(this);
    }

    /// <summary>Changes the state under the lock and writes it out.</summary>
    public T Change<T>(Func<SentinelState, T> change)
    {
        lock (_lock)
        {
            var result = change(this);
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            OwnerOnlyFile.WriteAllText(_path, JsonSerializer.Serialize(this));
            return result;
        }
    }

    public MaintenanceKeyring? Keyring =>
        Documents.TryGetValue(SignedDocument.KeyringKind, out var keyring) ? keyring.Read<MaintenanceKeyring>() : null;
}
