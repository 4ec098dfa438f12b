namespace WelteLio.CLI.Models;

public class Token
{
    public string Name { get; set; }
    public TokenType Type { get; set; }
    public TimeSpan Ttl { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset ExpiresAt => CreatedAt.Add(Ttl);
    /// <summary>
    /// Recomputed from the current clock on each read, so a token turns invalid exactly at
    /// ExpiresAt, and Remaining becomes negative after that.
    /// </summary>
    public bool IsValid => DateTimeOffset.UtcNow < ExpiresAt;
    public TimeSpan Remaining => ExpiresAt - DateTimeOffset.UtcNow;

    public static string GenerateName(TokenType type)
    {
        // The suffix is the first eight hex digits of a hyphen-free GUID, giving names like
        // "mcp-3f2a9c1b".
        var suffix = Guid.NewGuid().ToString("N")[..8];
        return $"{type.ToString().ToLower()}-{suffix}";
    }

    public static (TokenType? Type, string? KeyId) ParseName(string name)
    {
        // Splits only at the first hyphen, so "mcp-3f2a9c1b" yields "mcp" and "3f2a9c1b".
        var parts = name.Split('-', 2);
        if (parts.Length == 2 && Enum.TryParse<TokenType>(parts[0], ignoreCase: true, out var type))
            return (type, parts[1]);
        return (null, null);
    }
}

public enum TokenType
{
    Generic = 0,
    Mcp = 1,
    Mal = 2,
    Memory = 3,
    Identity = 4,
    User = 5,
    Admin = 6
}
