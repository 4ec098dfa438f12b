/*
 * Checks that the host is Debian with systemd and that the process runs as root. Then it either
 * removes the hardening profile, or gathers host facts from the options, renders the profile's
 * files and prints a report: SSH, sshguard exemptions, the firewall (its own or rules for an
 * existing one), ownership and storage deviations, and each file as new, unchanged or changed.
 * Only with --apply does it refuse a clashing firewall, ask for confirmation, lay out storage,
 * apply the profile and refresh the Warden executor units. A node role and --keep-firewall both
 * leave the profile's firewall out.
 */
using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Hosts.Hardening;

namespace WelteLio.CLI.Commands.Host;

/// <summary>Hardens this host: SSH, kernel, firewall, security updates, audit, service sandboxes.</summary>
public class HardenCommand : BaseCommand
{
  /// <summary>
  /// Without this flag ExecuteAsync stops after the report, so every run without it changes nothing
  /// on the host.
  /// </summary>
  private readonly Option<bool> _apply;
  private readonly Option<bool> _remove;
  /// <summary>
  /// The list options below take one value per flag occurrence, because
  /// AllowMultipleArgumentsPerToken is false; two users need --ssh-user twice.
  /// </summary>
  private readonly Option<string[]> _sshUsers;
  private readonly Option<int[]> _allowPorts;
  private readonly Option<bool> _keepFirewall;
  private readonly Option<string[]> _sshguardAllow;
  private readonly Option<string[]> _privateNetworks;
  private readonly Option<bool> _noSessionAllow;
  private readonly Option<bool> _restartServices;
  /// <summary>
  /// Nullable so that leaving --role out passes null to GatherFactsAsync; facts.RoleDetectedBy is
  /// printed later when it is set.
  /// </summary>
  private readonly Option<HostRole?> _role;
  private readonly Option<string[]> _peers;
  private readonly Option<string[]> _loadBalancers;

  public HardenCommand() : base("harden",
      "Harden this host: SSH, kernel, firewall, security updates, audit, service sandboxes")
  {
    _apply = new Option<bool>("--apply")
      { Description = "Change the host (without it: show what would change)" };
    _remove = new Option<bool>("--remove")
      { Description = "Take the profile back: remove its files and its firewall table" };
    _sshUsers = new Option<string[]>("--ssh-user")
      { Description = "The only users that may log in over SSH (repeat it); without it, every user with a key", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    _allowPorts = new Option<int[]>("--allow-port")
      { Description = "A further TCP port to open inbound (repeat it), e.g. 443 for Gateway", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    _keepFirewall = new Option<bool>("--keep-firewall")
      { Description = "Leave the firewall to the one there is (ufw, firewalld, the cloud provider's): everything else of the profile, but no table inet weltelio - and the profile's own taken off, if it was on" };
    _sshguardAllow = new Option<string[]>("--sshguard-allow")
      { Description = "An address or network (CIDR) sshguard never blocks (repeat it), e.g. an office network; the address of this SSH session is spared anyway", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    _privateNetworks = new Option<string[]>("--private-network")
      { Description = "A private network (CIDR) the private ports - the shared Valkey's, Sentinel's DNS - are open to (repeat it), e.g. 10.0.0.0/16; without it, the private networks this host is on", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    _noSessionAllow = new Option<bool>("--no-sshguard-allow-session")
      { Description = "Don't spare the address of this SSH session from sshguard" };
    _restartServices = new Option<bool>("--restart-services")
      { Description = "Restart WelteLio's services, so their sandbox takes effect now (otherwise: on their next restart)" };
    _role = new Option<HostRole?>("--role")
      { Description = "What this host is: ecosystem (WelteLio's own, the whole profile) or node (a Kubernetes node: the cluster's firewall, no rp_filter, needrestart lists only); without it, a node is detected (kubelet or rke2-server/-agent active, /etc/rancher/rke2 or /etc/kubernetes there)" };
    _peers = new Option<string[]>("--peer")
      { Description = "Another node's address (repeat it): RKE2's ports are open between the nodes only, in the rules printed for a node", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    _loadBalancers = new Option<string[]>("--load-balancer")
      { Description = "The address of the load balancer in front of the servers (repeat it): the supervisor (9345) and the API server (6443) open to it, in the rules printed for a node", Arity = ArgumentArity.ZeroOrMore, AllowMultipleArgumentsPerToken = false };
    Add(_apply);
    Add(_remove);
    Add(_sshUsers);
    Add(_allowPorts);
    Add(_restartServices);
    Add(_keepFirewall);
    Add(_sshguardAllow);
    Add(_privateNetworks);
    Add(_noSessionAllow);
    Add(_role);
    Add(_peers);
    Add(_loadBalancers);
    Add(new YesOption());
  }

  protected override async Task ExecuteAsync()
  {
    // apt-get's presence serves as the Debian test, and /run/systemd/system exists only while
    // systemd is the running init.
    if (!OperatingSystem.IsLinux() || !File.Exists("/usr/bin/apt-get")
      || !Directory.Exists("/run/systemd/system"))
      throw new UserErrorException("harden supports Debian hosts with systemd only.");
    if (!Environment.IsPrivilegedProcess)
      throw new UserErrorException("harden must be run as root.");

    // --remove is checked before any fact gathering, so it wins over every other option and
    // ignores them.
    if (ParseResult.GetValue(_remove))
    {
      Confirm("Take the hardening profile off this host (its files, its firewall; files it "
        + "replaced come back)?");
      await Applier.RemoveAsync();
      return;
    }

    // session is null either when the flag suppresses it or when SessionAddressAsync finds none;
    // the warning further down tells these two cases apart.
    var session = ParseResult.GetValue(_noSessionAllow) ? null : await HardeningApplier.SessionAddressAsync();
    HostFacts facts;
    try
    {
      // The session address, if known, goes first in the sshguard allow list, ahead of the
      // --sshguard-allow entries. The first three lists fall back to empty arrays, while private
      // networks, role, peers and load balancers are passed as they come, possibly null.
      facts = await Applier.GatherFactsAsync(
        ParseResult.GetValue(_sshUsers) ?? Array.Empty<string>(),
        ParseResult.GetValue(_allowPorts) ?? Array.Empty<int>(),
        [.. session == null ? Array.Empty<string>() : new[] { session }, .. ParseResult.GetValue(_sshguardAllow) ?? Array.Empty<string>()],
        ParseResult.GetValue(_privateNetworks),
        ParseResult.GetValue(_role),
        ParseResult.GetValue(_peers),
        ParseResult.GetValue(_loadBalancers));
    }
    catch (HardeningException ex)
    {
      // A HardeningException while gathering facts is reported as a user error, because it comes
      // from what was asked; the same exception during apply becomes a system error.
      throw new UserErrorException(ex.Message);
    }

    // A node never gets the profile's firewall, even without --keep-firewall, because the
    // cluster's firewall rules there.
    var noFirewall = ParseResult.GetValue(_keepFirewall) || facts.Role == HostRole.Node;
    // The rendered files already reflect the firewall choice, and they are only compared with the
    // disk until --apply.
    var files = HardeningProfile.Render(facts, firewall: !noFirewall);
    // Both probes run before the report because the report prints them and the apply gate further
    // down reuses otherFirewalls.
    var otherFirewalls = await HardeningApplier.OtherFirewallsAsync();
    var dockerRootful = await HardeningApplier.RootfulDockerAsync();

    LogMessage.AsInfo("Hardening profile v2"
      + (facts.Role == HostRole.Node
        ? $", role node" + (facts.RoleDetectedBy != null ? $" ({facts.RoleDetectedBy}; --role ecosystem for the whole profile)" : "")
        : "") + ":");
    if (facts.Role == HostRole.Node)
    {
      // The one firewall on a node is the cluster's: WelteLio's table's input hook would
      // drop the traffic the cluster needs.
      LogMessage.AsInfo("  Left out on a node - the cluster's, not the profile's:");
      LogMessage.AsInfo("    the firewall (table inet weltelio): its input hook would drop the kubelet, the CNI's tunnels and the pods' traffic to the host");
      LogMessage.AsInfo("    rp_filter: all = 1 would override what the CNI sets on its interfaces, and drop asymmetric routes");
      LogMessage.AsInfo("    needrestart's restarts: it lists services on old libraries only - a restart of containerd or the kubelet hits every pod, so it waits for a drain");
    }
    // KeyLoginSetUp false keeps password login, so a host with no keys is not locked out; the user
    // list is shown only when --ssh-user restricted it.
    LogMessage.AsInfo($"  SSH on port {string.Join(", ", facts.SshPorts)}, "
      + (facts.KeyLoginSetUp ? "keys only" : "passwords stay allowed: no SSH key is set up for any account")
      + (facts.SshUsers.Count > 0 ? $", only {string.Join(", ", facts.SshUsers)}" : ""));
    if (facts.KeyLoginSetUp)
    {
      LogMessage.AsInfo("  SSH tries 6 keys per connection: an agent that holds more needs `IdentitiesOnly yes` and the host's key (IdentityFile) in ~/.ssh/config - every key it offers counts, and sshguard blocks an address that keeps failing");
    }
    // Entries equal to the session address are marked "(this session)", and loopback is always
    // listed first.
    LogMessage.AsInfo("  sshguard never blocks: loopback"
      + string.Concat(facts.SshguardAllow.Select(a => a == session ? $", {a} (this session)" : $", {a}")));
    // Warns only when the address was wanted but not found, not when --no-sshguard-allow-session
    // dropped it.
    if (session == null && !ParseResult.GetValue(_noSessionAllow))
      LogMessage.AsWarning("  The address of this session isn't known (no SSH session, or sudo dropped it): give yours with --sshguard-allow");
    if (noFirewall)
    {
      LogMessage.AsInfo("  Firewall: left to the one there is"
        + (File.Exists("/etc/systemd/system/weltelio-firewall.service")
          ? " - the profile's own (table inet weltelio) is taken off" : ""));
      if (otherFirewalls.Count == 0)
        LogMessage.AsWarning("  No other firewall runs on this host: that is fine only behind one in the network (e.g. the cloud provider's)");
      if (facts.ExtraPorts.Count > 0)
        LogMessage.AsWarning("  --allow-port opens nothing with --keep-firewall: open the port in the firewall that is there");
      if (facts.PrivatePorts.Count > 0)
      {
        LogMessage.AsWarning($"  Private port {PrivatePortsText(facts)}: the firewall that is there has to open it to the private network only:");
        foreach (var rule in HardeningProfile.PrivatePortRules(facts))
          LogMessage.AsWarning($"    {rule}");
        if (facts.PrivateNetworks.Count == 0)
          LogMessage.AsWarning("    No private network known on this host: name it with --private-network <cidr>");
      }
      // A node gets the full ufw/nft rule set; otherwise the allowFrom rules are printed only when
      // the list is non-empty.
      if (facts.Role == HostRole.Node)
      {
        PrintNodeRules(facts);
      }
      else if (HardeningProfile.RestrictedPortRules(facts) is { Count: > 0 } restrictedRules)
      {
        LogMessage.AsWarning("  Ports with grpc:allowFrom / http:allowFrom: the firewall that is there has to open them to those networks only:");
        foreach (var rule in restrictedRules)
          LogMessage.AsWarning($"    {rule}");
      }
    }
    else
    {
      // Private ports are not open to everyone, so they are taken out before --allow-port ports
      // are added back; Distinct removes a port named both ways, e.g. 443 in WelteLioPorts and in
      // --allow-port shows once.
      var bellemexOpen = facts.WelteLioPorts.Except(facts.PrivatePorts).Concat(facts.ExtraPorts)
        .Order().Distinct().ToList();
      LogMessage.AsInfo($"  Inbound open: SSH, ICMP, DHCP"
        + (bellemexOpen.Count > 0 ? ", " : "") + string.Join(", ", bellemexOpen));
      // Private ports are opened only when at least one private network is known; with none they
      // stay closed and a warning says so.
      if (facts.PrivatePorts.Count > 0 && facts.PrivateNetworks.Count > 0)
      {
        LogMessage.AsInfo($"  Inbound from {string.Join(", ", facts.PrivateNetworks)} only: {PrivatePortsText(facts)}");
      }
      else if (facts.PrivatePorts.Count > 0)
      {
        LogMessage.AsWarning($"  Private port {PrivatePortsText(facts)} stays closed: no private network is known on this host - name it with --private-network <cidr>");
      }
      foreach (var (name, nets, ports) in HardeningProfile.RestrictedRules(facts))
        LogMessage.AsInfo($"  Inbound from {string.Join(", ", nets)} only: {string.Join(", ", ports)} (grpc:allowFrom / http:allowFrom)");
      // Whatever listens but is not opened by a rule above will be unreachable from outside.
      // Private ports count as opened only when a network is known, matching the branch above.
      // Example: listening {22, 5432, 443} with SSH 22 and WelteLio 443 leaves 5432.
      var listening = HostNetwork.ListeningPorts()
        .Except(facts.SshPorts)
        .Except(facts.WelteLioPorts)
        .Except(facts.ExtraPorts)
        .Except(facts.PrivateNetworks.Count > 0 ? facts.PrivatePorts : [])
        .Except(facts.RestrictedPorts.Select(r => r.Port))
        .Order().ToList();
      if (listening.Count > 0)
        LogMessage.AsWarning($"  Listening now and closed from outside by the firewall: {string.Join(", ", listening)} (open one with --allow-port <port>)");
      foreach (var other in otherFirewalls)
        LogMessage.AsWarning($"  Another firewall: {other}");
      // One hint after the list of firewalls, so it shows once however many were found.
      if (otherFirewalls.Count > 0)
        LogMessage.AsWarning($"  Turn it off, or leave the firewall to it: --keep-firewall");
    }
    if (dockerRootful)
      LogMessage.AsWarning($"  {"rootful Docker is running: its published ports pass the firewall by, and WelteLio hosts run rootless Docker only (systemctl disable --now docker.service docker.socket)".First().ToString().ToUpper()}{"rootful Docker is running: its published ports pass the firewall by, and WelteLio hosts run rootless Docker only (systemctl disable --now docker.service docker.socket)"[1..]}");
    // A non-null result is a sentence, printed with its first letter capitalized.
    if (await HostOwnership.WritableModulesAsync("/var/lib/weltelio/modules") is { } writable)
      LogMessage.AsWarning($"  {char.ToUpper(writable[0])}{writable[1..]} - made root's with --apply");
    var root = await StorageLayout.RootDeviationAsync("/var/lib/weltelio");
    // OfType<string> drops a null root deviation, so only a found one is printed, ahead of the
    // systemd path deviations.
    var rootDeviations = new[] { root }.OfType<string>();
    foreach (var d in rootDeviations.Concat(await RootPathChain.HostDeviationsAsync("/etc/systemd/system")))
      LogMessage.AsWarning($"  {d}");
    // The state compares the whole file text exactly, so any difference, including whitespace,
    // shows as "changed".
    foreach (var f in files)
    {
      var state = !File.Exists(f.Path) ? "new"
        : await File.ReadAllTextAsync(f.Path) == f.Content ? "unchanged"
        : "changed";
      LogMessage.AsInfo($"  {state,-9} {f.Path}");
    }
    if (!ParseResult.GetValue(_apply))
    {
      LogMessage.AsInfo("Nothing changed. Run again with --apply to change the host.");
      return;
    }
    // Checked only after the full report, so the user has already seen which firewall clashes;
    // with noFirewall the profile installs none and no clash exists.
    if (!noFirewall && otherFirewalls.Count > 0)
      throw new UserErrorException("Another firewall is on (see above): turn it off, or run with --keep-firewall to leave the firewall to it.");

    // Nothing is changed before this confirmation. Storage is laid out before the applier runs.
    Confirm("Apply this to the host (SSH, the firewall and the kernel settings change at once)?");
    LogMessage.AsInfo("Storage and what root runs (plan/Plan-root-owned-data.md):");
    await StorageLayout.ApplyAsync(LogMessage.AsInfo, LogMessage.AsWarning);
    try
    {
      await Applier.ApplyAsync(facts, noFirewall, ParseResult.GetValue(_restartServices));
    }
    catch (HardeningException ex)
    {
      throw new SystemErrorException(ex.Message);
    }
    // The pattern binds only for a non-empty list, so nothing is printed when no unit was
    // reinstalled.
    if (await WardenExecutorUnits.RefreshAllAsync(LogMessage.AsWarning, "/var/lib/weltelio/modules") is { Count: > 0 } reinstalled)
    {
      LogMessage.AsSuccess($"  Warden's executor runs from its copy in /usr/local/libexec/weltelio: {string.Join(", ", reinstalled)}");
    }
  }

  /// <summary>What a firewall on the node has to take, ready for ufw and nft.</summary>
  private static void PrintNodeRules(HostFacts facts)
  {
    // The same rules are printed twice, once as ufw commands and once as nft lines, so either
    // firewall can take them.
    var rules = HardeningProfile.NodeRules(facts);
    LogMessage.AsWarning("  The firewall that is there needs these rules on a node (ufw):");
    foreach (var command in rules.SelectMany(HardeningProfile.UfwCommands))
      LogMessage.AsWarning($"    {command}");
    LogMessage.AsWarning("  The same in an nftables input chain:");
    foreach (var line in rules.SelectMany(HardeningProfile.NftLines))
      LogMessage.AsWarning($"    {line}");
    // Rules tagged with the comment "WelteLio" are the ones open to everyone, which is why they
    // trigger the allowFrom hint.
    if (rules.Any(r => r.Comment == "WelteLio"))
      LogMessage.AsWarning("  WelteLio's ports above are open to everyone: a Runner's belongs to MCP's and Code's public addresses only (grpc:allowFrom in its configuration, then run this again)");
    // Without --peer the rules keep a placeholder for the other nodes' addresses, so this tells
    // the user how to fill it in.
    if (facts.Peers.Count == 0)
      LogMessage.AsWarning("  <node-ip> stands for each other node's address: name them with --peer <ip> (repeat it)");
    foreach (var note in HardeningProfile.ForwardedPortsNotes(facts))
      LogMessage.AsWarning($"  {note}");
    // 9345 and 6443 are open to a load balancer only when one is named, hence the reminder when
    // the list is empty.
    if (facts.LoadBalancers.Count == 0)
      LogMessage.AsWarning("  A load balancer in front of the servers (joins, kubectl): name it with --load-balancer <ip> - 9345 and 6443 open to it");
    LogMessage.AsWarning("  6443 (the API server) from where kubectl runs too, if not on a node, through the load balancer or Rancher: add those addresses the same way");
  }

  /// <summary>The private ports' list in the db network's words - the shared Valkey's, and
  /// Sentinel's DNS when a monitored Valkey is in it (see PrivatePortRules).</summary>
  public static string PrivatePortsText(HostFacts facts)
  {
    // TCP ports are those in PrivatePorts but not in PrivateUdpPorts, and they mean the shared
    // Valkey. Example: PrivatePorts {6379}, PrivateUdpPorts {53} gives "6379, UDP 53 (the shared
    // Valkey, Sentinel's DNS)".
    List<string> what = [];
    if (facts.PrivatePorts.Except(facts.PrivateUdpPorts).Any()) what.Add("the shared Valkey");
    if (facts.PrivateUdpPorts.Count > 0) what.Add("Sentinel's DNS");
    return $"{string.Join(", ", facts.PrivatePorts.Order())}"
      + (facts.PrivateUdpPorts.Count > 0 ? $", UDP {string.Join(", ", facts.PrivateUdpPorts.Order())}" : "")
      + $" ({string.Join(", ", what)})";
  }

  /// <summary>
  /// Every access builds a new HardeningApplier that sends Success and Warning to their LogMessage
  /// methods and every other level to info. The cast gives the switch arms a common delegate type.
  /// </summary>
  private static HardeningApplier Applier => new((level, message) => (level switch
  {
    HardeningLog.Success => (Action<string>)LogMessage.AsSuccess,
    HardeningLog.Warning => LogMessage.AsWarning,
    _ => LogMessage.AsInfo,
  })(message));
}
