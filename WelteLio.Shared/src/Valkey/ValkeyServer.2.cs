using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Valkey;

/// <summary>One denied access from the access list's log: the account that tried, the kind
/// of violation, the command, key or channel it hit, how often and how long ago.</summary>
public sealed record ValkeyAclDenial(string User, string Reason, string Object, long Count, double AgeSeconds);

/// <summary>One account of the access list: its name, which service owns it, the key prefix
/// of that service, and whether the line switches it on.</summary>
public sealed record ValkeyServerUser(string Name, string? ServiceId, string? Prefix, bool Enabled)
{
    public static ValkeyServerUser? Parse(string line)
    {
        // Repeated spaces are skipped when splitting the line into words.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only "user" lines describe accounts; anything else gives null.
        if (words.Length < 2 || words[0] != "user")
            return null;

        // A trailing space is added so a key rule at the very end of the line still matches.
        var key = KeyPattern.Match(line + " ");
        return new(words[1], ValkeyServer.ServiceIdOf(words[1]), key.Success ? key.Groups[1].Value : null,
                   words.Contains("on"));
    }

    /// <summary>
    /// Takes only a "~prefix:*" rule; "%R~*" and "~*" have no colon and are not matched.
    /// </summary>
    private static readonly Regex KeyPattern = new(@" ~([^ :*]+):\* ");
}
