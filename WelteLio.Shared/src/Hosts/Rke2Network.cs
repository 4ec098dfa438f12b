using System.ComponentModel;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>One forwarded port found in a host's iptables nat rules.</summary>
/// <param name="Protocol">tcp, udp or sctp.</param>
/// <param name="Port">The destination port.</param>
/// <param name="Kind"><see cref="HostPort"/> or <see cref="NodePort"/>.</param>
public sealed record ForwardedPort(string Protocol, int Port, string Kind)
{
    /// <summary>A port forwarded by a CNI host port chain.</summary>
    public const string HostPort = "hostPort";

    /// <summary>A port forwarded by kube-proxy's NodePort service chain.</summary>
    public const string NodePort = "NodePort";
}

/// <summary>The host's own state: the rke2/kube markers just installed, the cluster network, NodePort-class forwards.</summary>
public static partial class KubernetesNode
{
    /// <summary>RKE2's configuration directory.</summary>
    public const string Rke2ConfigDirectory = "/etc/rancher/rke2";

    /// <summary>RKE2's main configuration file.</summary>
    public const string Rke2Config = "/etc/rancher/rke2/config.yaml";

    /// <summary>RKE2's configuration drop-in directory.</summary>
    public const string Rke2ConfigDropIns = "/etc/rancher/rke2/config.yaml.d";

    /// <summary>The generic Kubernetes configuration directory.</summary>
    public const string KubernetesConfigDirectory = "/etc/kubernetes";

    /// <summary>The admin kubeconfig RKE2 writes on a server.</summary>
    public const string Rke2AdminKubeconfig = "/etc/rancher/rke2/rke2.yaml";

    /// <summary>The kubelet and RKE2's units, in the order <see cref="Detect(string, bool, bool)"/> reads their states.</summary>
    public static readonly IReadOnlyList<string> Units = ["kubelet.service", "rke2-server.service", "rke2-agent.service"];

    /// <summary>RKE2's own TCP firewall requirements, as single ports or port ranges.</summary>
    public static readonly IReadOnlyList<string> Rke2TcpPorts = ["9345", "6443", "10250", "2379-2381", "9099"];

    /// <summary>RKE2's UDP requirements: 8472 VXLAN, the Canal/Flannel default.</summary>
    public static readonly IReadOnlyList<string> Rke2UdpPorts = ["8472"];

    /// <summary>Local ports the pinned load balancer binds - RKE2's join and API ports, where its supervisor listens out of the box.</summary>
    public static readonly IReadOnlyList<string> LoadBalancedPorts = ["9345", "6443"];

    /// <summary>The HTTP and HTTPS ingress ports.</summary>
    public static readonly IReadOnlyList<string> IngressPorts = ["80", "443"];

    /// <summary>The default cluster CIDR, kept until a config says otherwise.</summary>
    public const string DefaultPodNetwork = "10.42.0.0/16";

    /// <summary>Why this host already looks like an RKE2 node, or null - the read-only default of `host rke2 apply --mode=external`.</summary>
    public static string? Detect(string isActiveOutput, bool rke2ConfigExists, bool kubernetesConfigExists)
    {
        // Line i of the output is the state of Units[i]; the order of Units must match the order
        // passed to systemctl.
        var states = isActiveOutput.Split('\n').Select(line => line.Trim()).ToList();
        for (var i = 0; i < Units.Count && i < states.Count; i++)
        {
            // Transitional states count as active, so a unit that is starting or reloading is
            // still reported.
            if (states[i] is "active" or "activating" or "reloading")
            {
                return $"{Units[i]} is active";
            }
        }

        // An active unit takes priority over a config directory as the reported reason.
        if (rke2ConfigExists)
        {
            return $"{Rke2ConfigDirectory} exists";
        }

        return kubernetesConfigExists ? $"{KubernetesConfigDirectory} exists" : null;
    }

    /// <summary><see cref="Detect(string, bool, bool)"/> against the live host; the unit probe exits 3 and writes its states to stdout for inactive and unknown units alike.</summary>
    public static async Task<string?> DetectAsync()
        => Detect((await HostProcess.RunAsync("systemctl", "is-active " + string.Join(' ', Units))).StandardOutput,
            Directory.Exists(Rke2ConfigDirectory), Directory.Exists(KubernetesConfigDirectory));

    /// <summary>
    /// The pod CIDR the cluster is configured for: <c>cluster-cidr</c> from the listed config
    /// documents in order, the RKE2 default when none names a usable one. Pure in its inputs -
    /// `host rke2 diagnose` reads the real files, tests assert the fallback rule.
    /// </summary>
    public static IReadOnlyList<string> PodNetworks(IEnumerable<string> configs)
    {
        // The default stands until some declaration yields at least one normalizable CIDR. A value
        // where every entry fails normalization leaves the previous result in place.
        IReadOnlyList<string> networks = [DefaultPodNetwork];
        foreach (var config in configs)
        {
            // Later matches overwrite earlier ones, so the last usable cluster-cidr across all
            // files in order wins, drop-ins over the main config.
            foreach (Match declaration in ClusterCidr().Matches(config))
            {
                // Each comma-separated entry is normalized on its own. Entries that fail to
                // normalize are dropped, so a dual-stack value keeps whatever parses.
                var parsed = declaration.Groups[1].Value.Split(',').Select(HostNetwork.NormalizeCidr).OfType<string>().ToList();
                if (parsed.Count > 0)
                {
                    networks = parsed;
                }
            }
        }

        return networks;
    }

    /// <summary>The live config files in <see cref="PodNetworks(IEnumerable{string})"/> order: the main config, then drop-ins sorted by name.</summary>
    public static IReadOnlyList<string> PodNetworks()
    {
        List<string> files = [];
        if (File.Exists(Rke2Config))
        {
            files.Add(Rke2Config);
        }

        if (Directory.Exists(Rke2ConfigDropIns))
        {
            // Ordinal name order makes the last drop-in by name win in PodNetworks.
            files.AddRange(Directory.GetFiles(Rke2ConfigDropIns, "*.yaml").Order(StringComparer.Ordinal));
        }

        return PodNetworks(files.Select(File.ReadAllText));
    }

    /// <summary>
    /// The host ports currently forwarded by kube-proxy's NodePort service chain and CNI's host
    /// port chains in iptables' nat table: ports redirected to a pod through a node port or a
    /// hostPort. Anything outside those chains - ssh, dashboards, the API - is untouched
    /// machinery. Stable order: kind, then port, then protocol.
    /// </summary>
    public static IReadOnlyList<ForwardedPort> ForwardedPorts(string iptablesSave)
    {
        List<ForwardedPort> found = [];
        foreach (var line in iptablesSave.Split('\n'))
        {
            var chain = Chain().Match(line);
            // Rules outside the matched chains, and loopback-destined DNAT, never produce a port.
            if (!chain.Success || line.Contains(" -d 127.0.0.0/8 ", StringComparison.Ordinal))
            {
                continue; // loopback DNAT is for same-host dials, not a cross-host forward
            }

            var kind = chain.Groups[1].Value == "KUBE-NODEPORTS" ? ForwardedPort.NodePort : ForwardedPort.HostPort;
            // A rule with no -p is recorded as tcp.
            var protocol = Protocol().Match(line) is { Success: true } p ? p.Groups[1].Value : "tcp";
            foreach (Match ports in DestinationPorts().Matches(line))
            {
                foreach (var candidate in ports.Groups[1].Value.Split(','))
                {
                    // Only comma lists are split. A range such as 30000:32767 contains ':' and
                    // fails TryParse, so it is skipped rather than expanded.
                    if (int.TryParse(candidate, out var port))
                    {
                        found.Add(new ForwardedPort(protocol, port, kind));
                    }
                }
            }
        }

        // Distinct removes the same rule seen in both the nft and legacy outputs.
        return found.Distinct().OrderBy(p => p.Kind, StringComparer.Ordinal).ThenBy(p => p.Port).ThenBy(p => p.Protocol, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Runs <c>iptables-save -t nat</c> and its legacy variant and reads both outputs together;
    /// null when neither ran or the host has no iptables at all - `host rke2 apply` then
    /// classifies nothing from this host rather than calling its firewall empty.
    /// </summary>
    public static async Task<IReadOnlyList<ForwardedPort>?> ForwardedPortsAsync()
    {
        var found = false;
        var text = new System.Text.StringBuilder();
        // Both tools are tried, because rules may live in either backend; their outputs are
        // merged.
        foreach (var tool in new[] { "iptables-save", "iptables-legacy-save" })
        {
            HostProcessResult result;
            try
            {
                result = await HostProcess.RunAsync(tool, "-t nat");
            }
            catch (Win32Exception)
            {
                continue; // the first missing candidate must not mask a present fallback
            }

            // A tool that runs but fails counts the same as a missing one. Only a successful run
            // sets found, so one working backend with no rules still yields an empty list, not
            // null.
            if (!result.Success)
            {
                continue;
            }

            found = true;
            text.AppendLine(result.StandardOutput);
        }

        return found ? ForwardedPorts(text.ToString()) : null;
    }

    // The chains NodePort-class forwards name: kube-proxy's NodePort service chain and CNI's
    // host port chains (one DNAT jump per hostPort, then the shared forward chain).
    [GeneratedRegex("^-A (KUBE-NODEPORTS|CNI-HOSTPORT-DNAT|CNI-DN-[0-9a-f]+) ")]
    private static partial Regex Chain();

    [GeneratedRegex(" -p (tcp|udp|sctp) ")]
    private static partial Regex Protocol();

    /// <summary>
    /// --dport and --dports both match; the multiport list form is split later.
    /// </summary>
    [GeneratedRegex(" --dports? ([0-9,]+)")]
    private static partial Regex DestinationPorts();

    // cluster-cidr from an RKE2 config line; tolerant of inline comments, quoting and the
    // comma-separated dual-stack value.
    [GeneratedRegex("^cluster-cidr:\\s*[\"']?([^\"'#\\r\\n]+?)[\"']?\\s*(?:#.*)?$", RegexOptions.Multiline)]
    private static partial Regex ClusterCidr();
}
