using System.Text;

namespace WelteLio.Shared.Commands.Shell;

// The words of one simple command, as the shell would split them.
public sealed record ShellSegment(List<string> Words);

// A command line split into its simple commands, in order.
public sealed record ParsedShellCommand(IReadOnlyList<ShellSegment> Segments);

// Splits shell command text the way a POSIX shell tokenizes it: a new
// segment at each `;`, `&`, `|`, `&&`, `||`, newline and parenthesis
// outside quotes; words at unquoted blanks; backslash escapes outside
// single quotes. Quote characters are not kept, but each leaves
// QuoteResidue in its word, so a caller can tell a word that was quoted
// from a plain literal. Nothing is expanded: `$NAME` stays as written.
public static class ShellCommandParser
{
    public const char QuoteResidue = '\uE001';

    public static ParsedShellCommand Parse(string command)
    {
        var segments = new List<ShellSegment>();
        var words = new List<string>();
        var word = new StringBuilder();
        var inWord = false;
        char? quote = null;

        void EndWord()
        {
            if (inWord) words.Add(word.ToString());
            word.Clear();
            inWord = false;
        }

        void EndSegment()
        {
            EndWord();
            if (words.Count > 0) segments.Add(new ShellSegment(words));
            words = new List<string>();
        }

        for (var i = 0; i < command.Length; i++)
        {
            var c = command[i];
            if (quote is not null)
            {
                if (c == quote)
                {
                    word.Append(QuoteResidue);
                    quote = null;
                }
                else if (c == '\\' && quote == '"' && i + 1 < command.Length && command[i + 1] is '"' or '\\' or '$' or '`')
                {
                    word.Append(command[++i]);
                }
                else
                {
                    word.Append(c);
                }
                continue;
            }

            switch (c)
            {
                case '\'' or '"':
                    quote = c;
                    word.Append(QuoteResidue);
                    inWord = true;
                    break;
                case '\\' when i + 1 < command.Length:
                    // A backslash-newline joins lines; any other escaped character is literal.
                    if (command[++i] != '\n')
                    {
                        word.Append(command[i]);
                        inWord = true;
                    }
                    break;
                case ';' or '&' or '|' or '\n' or '(' or ')':
                    EndSegment();
                    break;
                case ' ' or '\t' or '\r':
                    EndWord();
                    break;
                default:
                    word.Append(c);
                    inWord = true;
                    break;
            }
        }

        // An unterminated quote keeps what it held, as the last word.
        EndSegment();
        return new ParsedShellCommand(segments);
    }
}
