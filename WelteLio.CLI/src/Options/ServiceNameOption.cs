using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// The service a token is for.
/// </summary>
public class ServiceNameOption : Option<string?>
{
    public ServiceNameOption()
        : base("--service")
    {
        Description = "The service the token is for (e.g. mal-1): `weltelio service join` writes it into that " +
                      "service only";
    }
}
