/*
 * Boolean --refresh-token flag for renewing from the stored refresh token.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class RefreshTokenOption : Option<bool>
{
    public RefreshTokenOption()
        : base("--refresh-token")
    {
        Description = "Refresh the access token using the stored refresh token instead of starting a new device flow login";
        // Zero arity: being present alone sets it true, and it accepts no explicit value.
        Arity = ArgumentArity.Zero;
    }
}
