namespace WelteLio.Shared.Models.Registry;

/// <summary>
/// Orders module versions by which is newer. Alphabetical order would name "2.10.0" as older
/// than "2.9.1" and "0.9.0" as newer than "0.10.0"; this comparer compares them as version
/// numbers.
///
/// <para>A release outranks the prerelease sharing its core (<c>2.5.0</c> > <c>2.5.0-dev.3</c>);
/// two prereleases of the one core compare identifier by identifier, numeric identifiers
/// numerically and below alphanumeric ones, as SemVer 2.0 does. Core components missing from a
/// version read as zero (<c>2.4</c> is <c>2.4.0</c>). Build metadata is ignored.</para>
/// </summary>
public sealed class ModuleVersionComparer : IComparer<string>
{
    /// <summary>The shared instance.</summary>
    public static readonly ModuleVersionComparer Instance = new();

    /// <summary><c>-1</c> when <paramref name="x"/> is the older version, as a sort or
    /// <c>OrderByDescending</c> reads it. Build metadata is ignored: it names a build, not an
    /// ordering.</summary>
    public int Compare(string? x, string? y)
    {
        // The same reference, or two nulls, is equal without parsing.
        if (ReferenceEquals(x, y))
            return 0;
        // A null version sorts below every non-null one, so it comes last in a newest-first order.
        if (x is null)
            return -1;
        if (y is null)
            return 1;

        // A release outranks the prerelease sharing its core; within one core, the prerelease
        // identifiers compare.
        var (coreX, preX) = Split(x);
        var (coreY, preY) = Split(y);
        var core = CompareCore(coreX, coreY);
        if (core != 0)
            return core;

        // Here the cores are equal; a missing prerelease means a release, which ranks above the
        // prerelease.
        if (preX is null || preY is null)
            return preX is null ? (preY is null ? 0 : 1) : -1;

        return ComparePrerelease(preX, preY);
    }

    /// <summary>The version a line's updates converge on: its newest release row when one
    /// exists, else its newest row of any stage.</summary>
    public static ModuleVersionInfo? Latest(IEnumerable<ModuleVersionInfo> versions)
    {
        // Materialized once, since the sequence is walked twice and may be single-pass.
        var all = versions.ToList();
        // Falls back to prereleases only when no release row exists; an empty input yields null.
        return Newest(all.Where(v => !v.IsPrerelease)) ?? Newest(all);
    }

    /// <summary>The newest row of a set, by <see cref="Instance"/>.</summary>
    public static ModuleVersionInfo? Newest(IEnumerable<ModuleVersionInfo> versions)
    {
        // Ties keep input order, so among equal versions the first listed row wins.
        return versions.OrderByDescending(v => v.Version, Instance).FirstOrDefault();
    }

    /// <summary>Core and prerelease, with any build metadata dropped.</summary>
    private static (string Core, string? Pre) Split(string version)
    {
        var build = version.IndexOf('+');
        if (build >= 0)
            version = version[..build];

        var pre = version.IndexOf('-');
        // Only the first hyphen splits, so "1.0-rc-2" has prerelease "rc-2".
        return pre >= 0 ? (version[..pre], version[(pre + 1)..]) : (version, null);
    }

    private static int CompareCore(string x, string y)
    {
        var partsX = x.Split('.');
        var partsY = y.Split('.');
        for (var i = 0; i < Math.Max(partsX.Length, partsY.Length); i++)
        {
            // A missing part reads as zero: "2.4" against "2.4.0" compares 0 with 0.
            var a = i < partsX.Length ? NumberOf(partsX[i]) : 0;
            var b = i < partsY.Length ? NumberOf(partsY[i]) : 0;
            if (a != b)
                return a.CompareTo(b);
        }

        return 0;
    }

    private static int ComparePrerelease(string x, string y)
    {
        var partsX = x.Split('.');
        var partsY = y.Split('.');
        for (var i = 0; i < Math.Min(partsX.Length, partsY.Length); i++)
        {
            // A negative or non-numeric identifier counts as alphanumeric.
            var valueX = long.TryParse(partsX[i], out var numberX) && numberX >= 0;
            var valueY = long.TryParse(partsY[i], out var numberY) && numberY >= 0;

            // SemVer 2.0: a numeric identifier is the lesser; equal identifiers move on.
            var relation = valueX && valueY
                ? numberX.CompareTo(numberY)
                : valueX ? -1 : valueY ? 1 : string.CompareOrdinal(partsX[i], partsY[i]);
            if (relation != 0)
                return Math.Sign(relation);
        }

        // The longer run of identifiers is the greater when every shared one is equal.
        return partsX.Length.CompareTo(partsY.Length);
    }

    /// <summary>
    /// A non-numeric or negative part reads as -1, below zero, so "2.x" sorts before "2.0".
    /// </summary>
    private static long NumberOf(string part) =>
        long.TryParse(part, out var number) && number >= 0 ? number : -1;
}
