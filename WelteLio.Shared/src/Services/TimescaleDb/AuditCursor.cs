using System.Globalization;
using System.Text;

namespace WelteLio.Shared.Services.TimescaleDb
{
    /// <summary>
    /// Opaque keyset cursor over audit events: the event's timestamp (in UTC ticks) and its id, base64url-encoded.
    /// </summary>
    public static class AuditCursor
    {
        public static string Encode(DateTime timestamp, string id)
        {
            // The format is ticks, then '|', then the id, for example "638000000000000000|a1".
            // Ticks are digits only, so the first '|' always separates the two parts and the id
            // may itself contain '|'.
            var raw = $"{timestamp.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)}|{id}";
            // Base64url without padding keeps the cursor usable in a query string.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(raw))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Decodes a cursor from Encode; false for anything malformed (a bad cursor is client input, not a fault).</summary>
        public static bool TryDecode(string? cursor, out DateTime timestamp, out string id)
        {
            timestamp = default;
            id = string.Empty;
            if (string.IsNullOrEmpty(cursor))
            {
                return false;
            }

            try
            {
                var base64 = cursor.Replace('-', '+').Replace('_', '/');
                // This restores the stripped padding. A length of 7 gets one '=' to reach 8. A
                // length of 5 gets three, and decoding then throws FormatException, which returns
                // false.
                base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
                var raw = Encoding.UTF8.GetString(Convert.FromBase64String(base64));

                var separator = raw.IndexOf('|');
                // A separator at 0 means empty ticks, and one at the end means an empty id.
                // NumberStyles.None refuses signs and whitespace, so negative ticks fail to parse.
                if (separator <= 0 || separator == raw.Length - 1 ||
                    !long.TryParse(raw.AsSpan(0, separator), NumberStyles.None, CultureInfo.InvariantCulture, out var ticks) ||
                    // MaxValue keeps new DateTime from throwing on an implausibly large tick count (a malformed cursor must not error).
                    ticks > DateTime.MaxValue.Ticks)
                {
                    return false;
                }

                // Encode converted the timestamp to UTC, so the decoded ticks are marked Utc.
                timestamp = new DateTime(ticks, DateTimeKind.Utc);
                id = raw[(separator + 1)..];
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
