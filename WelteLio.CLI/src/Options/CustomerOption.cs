/*
 * Optional --customer string naming who an install is provisioned for, kept on the pull token.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class CustomerOption : Option<string?>
{
    public CustomerOption()
        : base("--customer")
    {
        Description = "Who this install is being provisioned for - recorded on the minted pull token";
    }
}
