/*
 * Boolean --self-signed flag that picks a generated self-signed certificate over certbot's Let's
 * Encrypt one, for internal hostnames certbot cannot verify.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class SelfSignedOption : Option<bool>
{
    public SelfSignedOption()
        : base("--self-signed")
    {
        Description = "Generate a self-signed certificate instead of requesting one from Let's Encrypt via certbot - " +
                      "use this for internal-network hostnames that certbot can't reach/verify";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
