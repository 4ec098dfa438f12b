/*
 * Boolean --rsa flag that asks for an RSA key rather than certbot's ECDSA default, for services
 * that sign JWTs with the certificate.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class RsaOption : Option<bool>
{
    public RsaOption()
        : base("--rsa")
    {
        Description = "Request an RSA key instead of certbot's default (ECDSA) - needed for services that sign/encrypt " +
                      "JWTs with the certificate, e.g. Identity";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
