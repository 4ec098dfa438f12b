namespace WelteLio.Shared.Hosts;

/// <summary>
/// What else on a machine wants to be the firewall: findings for <c>bellemex host status</c>.
/// </summary>
/// <remarks>
/// What is checked is whether such a firewall is there, because on such a machine it - not the table inet weltelio -
/// decides what gets in, and can drop the table with it. Pure functions over the configurations' text; the service reads
/// the files and the service manager.
/// </remarks>
public static class OtherFirewalls
{
    /// <summary>The configuration of ufw.</summary>
    public const string UfwConf = "/etc/ufw/ufw.conf";

    /// <summary>The configuration script of the nftables service.</summary>
    public const string NftablesConf = "/etc/nftables.conf";

    /// <summary>Findings about firewalls that filter alongside the table or can drop it.</summary>
    /// <param name="ufwConf"><see cref="UfwConf"/>'s content, or null when there's none.</param>
    /// <param name="firewalldActive">Whether firewalld runs.</param>
    /// <param name="nftablesServiceEnabled">Whether the nftables service is enabled at boot (<c>systemctl is-enabled</c>).</param>
    /// <param name="nftablesConf"><see cref="NftablesConf"/>'s content, or null when there's none.</param>
    /// <returns>Every finding, why and how to look at it; none means nothing else asks to decide the firewall today.</returns>
    public static IReadOnlyList<string> Detect(
        string? ufwConf, bool firewalldActive, bool nftablesServiceEnabled, string? nftablesConf)
    {
        var findings = new List<string>();
        // Spaces are removed before comparing, so "ENABLED = yes" matches too; anything other than
        // yes, quoted or unquoted, such as "no", yields no finding.
        if (ufwConf != null && Lines(ufwConf).Any(line => line.Replace(" ", "") is "ENABLED=yes" or "ENABLED=\"yes\""))
            findings.Add("ufw is enabled: both firewalls filter every packet, only what both allow gets through (ufw disable)");
        if (firewalldActive)
            findings.Add("firewalld is running: it rewrites the rule set and can drop the table inet weltelio with it (systemctl disable --now firewalld)");
        // The config only matters when the service will run it at boot. An indented "flush
        // ruleset" also counts, because Lines trims every line first.
        if (nftablesServiceEnabled && nftablesConf != null && Lines(nftablesConf).Any(line => line.StartsWith("flush ruleset")))
            findings.Add("nftables.service is enabled and /etc/nftables.conf flushes the rule set: when it starts, the table inet weltelio is gone (systemctl disable nftables)");
        return findings;
    }

    /// <summary>The trimmed, non-empty, non-comment lines of a configuration's text.</summary>
    private static IEnumerable<string> Lines(string text) =>
        text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith('#'));
}
