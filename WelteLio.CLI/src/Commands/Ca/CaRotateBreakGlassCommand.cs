using System.CommandLine;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Bellemex.Toolbox.Logging;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;

namespace WelteLio.CLI.Commands.Ca;

/// <summary>
/// `ca rotate-break-glass` - replaces the break-glass administrator token in the
/// root bundle. The new token is what Sentinel's configuration carries as its
/// hash; the old one stops working the moment Sentinel restarts with the new
/// hash, so coordinate them.
/// </summary>
public class CaRotateBreakGlassCommand : BaseCommand
{
    private readonly Option<string> _bundle;

    public CaRotateBreakGlassCommand() : base("rotate-break-glass", "Replace the break-glass administrator token")
    {
        _bundle = new Option<string>("--bundle")
        {
            Description = "The root bundle of `ca init`",
            DefaultValueFactory = _ => "root-bundle.json"
        };
        Add(_bundle);
    }

    protected override Task ExecuteAsync()
    {
        // Unlike `ca init`, the bundle path isn't made absolute here, so it resolves against the
        // current directory.
        var path = ParseResult.GetValue(_bundle)!;
        var bundle = RootBundle.Read(path);

        // Rotation needs the passphrase too - the same act, performed knowingly.
        using var key = CaSignCommand.DecryptOrFail(bundle, Passphrase.Read("Passphrase of the root key", confirm: false));

        // The bundle is overwritten in place, so the old token can no longer be read from it
        // afterwards.
        bundle.BreakGlassToken = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        bundle.Write(path);

        LogMessage.AsSuccess("New break-glass token written to the bundle.");
        // The printed hash is what Sentinel must be configured with; the bundle itself keeps only
        // the plain token.
        LogMessage.AsInfo($"  Set `auth:breakGlassTokenHash: {IntermediateBundle.HashToken(bundle.BreakGlassToken)}` in Sentinel's configuration");
        LogMessage.AsInfo("  and restart Sentinel; the old token stops working then.");
        return Task.CompletedTask;
    }
}
