using WelteLio.CLI.Models;
using WelteLio.Shared.Releases;

namespace WelteLio.CLI.Services;

/// <summary>The trust decisions a release is checked against - the keys install accepts,
/// and whether an unsigned release is installed at all.</summary>
/// <param name="Keys">The keys install accepts as release signers.</param>
/// <param name="AllowUnsigned">Install a release that carries no manifest signature.</param>
public sealed record ReleaseTrust(IReadOnlyList<string> Keys, bool AllowUnsigned)
{
    /// <summary>
    /// The keys shipped with the CLI. A release signed with any of them installs.
    /// </summary>
    public static ReleaseTrust BuiltIn { get; } = new(ReleaseKeys.BuiltIn, AllowUnsigned: false);

    /// <summary>The trust decisions for this configuration: the built-ins plus anything in
    /// the config's TrustedReleaseKeys, and whichever way the unsigned opt-out is set.</summary>
    public static ReleaseTrust From(CliConfig config) => new(
        ReleaseKeys.With(config.TrustedReleaseKeys),
        config.AllowUnsignedModules
        || Environment.GetEnvironmentVariable(AllowUnsignedVariable) == "1");

    /// <summary>Environment override for the unsigned opt-out, without editing the config.</summary>
    public const string AllowUnsignedVariable = "WELTELIO_ALLOW_UNSIGNED";
}
