using System.Linq;
using WelteLio.Shared.Commands.Shell;

namespace WelteLio.Shared.Commands.Shell;

// One kubectl cordon-family invocation found in a plan step's command
// text: `drain`/`uncordon` and the node it targets (null when not
// a literal — generated or parameterized).
public sealed record KubectlNodeCommand(string Verb, string? Node, string Kubectl);

// Finds kubectl node-maintenance invocations (`kubectl <flags…> drain|
// uncordon [<node>] …`) in a plan step's command text, by real
// tokenization — echo/printf payloads that merely *print* a command
// are literal arguments, never "commands being placed".
public static class KubectlNodeCommands
{
    public const string Drain = "drain";
    public const string Uncordon = "uncordon";

    // Options of the kubectl global/drain vocabulary that consume a
    // VALUE with a separate (space) form — the binding forms.
    private static readonly System.Collections.Generic.HashSet<string> ValueOptions = new(System.StringComparer.Ordinal)
    {
        "-n", "--namespace", "--context", "--kubeconfig", "--cluster",
        "--user", "--request-timeout", "-s", "--server", "--token",
        "-l", "--selector", "--pod-selector", "--grace-period",
        "--timeout", "--chunk-size", "--skip-wait-for-delete-timeout"
    };

    public static System.Collections.Generic.IReadOnlyList<KubectlNodeCommand> Find(string? command)
    {
        // Null, empty or whitespace-only input yields an empty list without parsing.
        if (string.IsNullOrWhiteSpace(command))
            return System.Array.Empty<KubectlNodeCommand>();
        var found = new System.Collections.Generic.List<KubectlNodeCommand>();
        // Each parsed segment yields at most one result, so `kubectl drain a; kubectl uncordon b`
        // gives two.
        foreach (var segment in ShellCommandParser.Parse(command).Segments)
        {
            var words = segment.Words;
            // kubectl itself — bare or path-prefixed (a literal
            // "/usr/local/bin/kubectl drain …" must not be an evasion);
            // NOT only the first word: that would skip prefixes like
            // `sudo -u root kubectl drain …`.
            var k = words.FindIndex(w => w == "kubectl" || w.EndsWith("/kubectl", System.StringComparison.Ordinal));
            if (k < 0)
                continue;
            // Payload carriers never EXECUTE their arguments: an
            // echo/printf segment naming this command shape in its
            // payload is not a command being placed.
            if (words.Take(k).Any(w => w is "echo" or "printf"))
                continue;
            // Flag walking:
            //   1. Walk past any token that is a KNOWN value-option
            //      (`--timeout`,`--grace-period`,`-n`,…) plus its
            //      separate-form value.
            //   2. Before the command word, the first non-flag token
            //      must be `drain`/`uncordon`; any other positional
            //      stops the walk.
            //   3. Once the command word is seen, the next non-flag
            //      token is the node operand.
            string? verb = null;
            string? node = null;
            for (var i = k + 1; i < words.Count; i++)
            {
                var w = words[i];
                // A known value-option also consumes the next token, so in `kubectl -n drain
                // uncordon x` the word "drain" is the namespace and "uncordon" is the verb.
                if (ValueOptions.Contains(w)) { i++; continue; }
                if (!w.StartsWith('-'))
                {
                    if (verb is null)
                    {
                        // Only the first positional after kubectl can be the verb; `kubectl get
                        // drain` stops here and reports nothing.
                        if (w is Drain or Uncordon) verb = w;
                        else break;  // unknown positional before the command word → stop walking
                        continue;
                    }
                    // Command word seen; this non-dash non-valued
                    // token is the node operand by kubectl's grammar
                    // (`drain <node> --flags…`). An operand carrying
                    // the parser's quote residue or a `$` expansion is
                    // not a literal name: leave it null (flagged).
                    node = w.Contains('\uE001') || w.Contains('$') ? null : w;
                    // Only the first operand is read; later node names in the same invocation are
                    // not reported.
                    break;
                }
                // Dash token without a separate value: step over it.
            }
            if (verb == null)
            {
                continue;
            }
            // Reports the kubectl word exactly as written, including any path prefix, and Node may
            // be null when no operand followed the verb.
            found.Add(new KubectlNodeCommand(verb, node, words[k]));
        }
        return found;
    }
}
