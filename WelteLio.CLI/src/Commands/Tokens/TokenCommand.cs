/*
 * Groups the token subcommands under 'token': list, create and delete, in that order.
 */
namespace WelteLio.CLI.Commands.Tokens;

public class TokenCommand : BaseCommand
{
    public TokenCommand()
        : base("token", "The tokens Sentinel issues")
    {
        Add(new ListTokensCommand());
        Add(new CreateTokenCommand());
        Add(new DeleteTokenCommand());
    }
}
