using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Optional after the first successful login; the stored URL is reused
/// when it is omitted.
/// </summary>
public class IdentityUrlArgument : Argument<string>
{
    public IdentityUrlArgument() : base("identity-url")
    {
        Description = "Base URL of the WelteLio Identity server, e.g. https://identity.example.com. Optional after the first successful login - reuses the stored URL if omitted.";
        // ZeroOrOne lets parsing succeed with the URL omitted, so the caller must supply the
        // stored one.
        Arity = ArgumentArity.ZeroOrOne;
    }
}
