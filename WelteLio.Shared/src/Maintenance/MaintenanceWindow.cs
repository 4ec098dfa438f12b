using System.Globalization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// A slice of the week. Days, or every day (<c>daily</c>), then a From-To
/// time on UTC - the timezone said explicitly, because a window that shifts
/// by daylight saving is wrong exactly when it is trusted. A To before the
/// From runs across midnight.
/// </summary>
public sealed record MaintenanceWindow(IReadOnlySet<DayOfWeek> Days, TimeOnly From, TimeOnly To)
{
    /// <summary>
    /// Three-letter names only, any case; "daily" is handled apart in TryParse.
    /// </summary>
    private static readonly Dictionary<string, DayOfWeek> DayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mon"] = DayOfWeek.Monday, ["tue"] = DayOfWeek.Tuesday, ["wed"] = DayOfWeek.Wednesday,
        ["thu"] = DayOfWeek.Thursday, ["fri"] = DayOfWeek.Friday, ["sat"] = DayOfWeek.Saturday,
        ["sun"] = DayOfWeek.Sunday,
    };

    /// <summary>
    /// Expects exactly two space-separated parts, e.g. "Mon,Fri 22:00-02:00"; any other shape
    /// fails.
    /// </summary>
    public static bool TryParse(string text, out MaintenanceWindow window)
    {
        window = null!;
        var parts = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2) return false;

        HashSet<DayOfWeek> days;
        if (string.Equals(parts[0], "daily", StringComparison.OrdinalIgnoreCase))
        {
            // "daily" means all seven values of DayOfWeek.
            days = [];
            foreach (var d in Enum.GetValues<DayOfWeek>()) days.Add(d);
        }
        else
        {
            days = [];
            // One unknown name fails the whole text; repeated days collapse in the set.
            foreach (var d in parts[0].Split(','))
                if (!DayNames.TryGetValue(d.Trim(), out var name)) return false;
                else days.Add(name);
        }

        var hours = parts[1].Split('-');
        // Times must be two-digit "HH:mm"; equal From and To is refused, since that window would
        // have no length.
        if (hours.Length != 2 ||
            !TimeOnly.TryParseExact(hours[0], "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from) ||
            !TimeOnly.TryParseExact(hours[1], "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to) ||
            from == to)
            return false;

        window = new MaintenanceWindow(days, from, to);
        return true;
    }

    /// <summary>
    /// When the window it is in now began, or null when it is not. A window
    /// crossing midnight belongs to the day it opened: at 02:30 a Friday
    /// overnight window is still Friday's.
    /// </summary>
    public DateTimeOffset? OpenSince(DateTimeOffset now)
    {
        // Day and time comparisons below assume UTC, so the input is converted first whatever its
        // offset.
        now = now.ToUniversalTime();
        // Yesterday's opening is checked too, which catches a window that crossed midnight into
        // today.
        DateTime[] days = [now.Date, now.Date.AddDays(-1)];
        foreach (var day in days.Select(d => new DateTimeOffset(d, TimeSpan.Zero).Add(From.ToTimeSpan())))
        {
            if (!Days.Contains(day.DayOfWeek)) continue;
            // TimeOnly subtraction wraps: 22:00 to 02:00 gives 4 hours, not minus 20.
            var length = To - From;
            if (now >= day && now < day + length) return day;
        }
        return null;
    }

    /// <summary>
    /// The next instant the window is open: now, if it is; a week from now
    /// when no opening is found within the next week.
    /// </summary>
    public DateTimeOffset NextOpen(DateTimeOffset now)
    {
        // Converting to UTC keeps now.Date on the UTC calendar day the window is written in.
        now = now.ToUniversalTime();
        if (OpenSince(now) is not null) return now;
        // Eight days, 0 to 7, so today's opening time, if already past, can be found again a week
        // later.
        for (var offset = 0; offset <= 7; offset++)
        {
            var day = new DateTimeOffset(now.Date.AddDays(offset), TimeSpan.Zero).Add(From.ToTimeSpan());
            // Strictly after now: an opening at exactly now was already caught by OpenSince.
            if (day > now && Days.Contains(day.DayOfWeek)) return day;
        }
        // Reached only if no listed day opens within the range, which a parsed window never has.
        return now.AddDays(7);
    }
}
