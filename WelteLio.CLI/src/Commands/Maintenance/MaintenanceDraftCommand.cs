/*
 * Moves maintenance drafts between this machine and Sentinel, always through ISentinelClient. The
 * subcommands list the waiting drafts, pull one into a local file for signing, push a local policy
 * or order back as a new draft or as added signatures, publish a complete draft, and discard one.
 * The shared Print renders a draft's header, its signatures and its signature count for list,
 * pull, push and publish. The steps the command's own messages describe are: pull, sign locally
 * with `maintenance sign`, push the signed file, and publish once Sentinel reports the draft
 * complete.
 */
using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Commands.Maintenance
{
    // Policy and order drafts in Sentinel, shared with the Admin UI. A draft comes in as a document,
    // signed or not, waits until enough administrators have added their signatures, and is then
    // published.

    public class MaintenanceDraftCommand : BaseCommand
    {
        public MaintenanceDraftCommand()
            : base("draft", "Policy and order drafts in Sentinel, shared with the Admin UI: list, pull, push, publish, discard")
        {
            // Each subcommand is a nested private class, so registering it here is the only way it
            // becomes reachable under `draft`.
            Add(new List());
            Add(new Pull());
            Add(new Push());
            Add(new Publish());
            Add(new Discard());
        }

        /// <summary>
        /// Prints the state Sentinel reports. The count line shows SignedBy.Count against Needed,
        /// but whether it is a success or a warning depends on draft.Complete, not on that
        /// comparison.
        /// </summary>
        private static void Print(MaintenanceDraft draft)
        {
            LogMessage.AsInfo($"Draft {draft.Id}: {draft.Title}, started {draft.CreatedAt:yyyy-MM-dd HH:mm} UTC by {draft.CreatedBy}");
            if (draft.IsProposal)
                LogMessage.AsWarning($"  the assistant's proposal for {draft.ProposedFor ?? "an unnamed user"} - read the change itself, not only the reason");
            // Newlines in the reason are replaced by spaces, which keeps it on the single "why:"
            // log line.
            if (draft.Reason is { } why) LogMessage.AsInfo($"  why: {why.Replace('\n', ' ')}");
            foreach (var signature in draft.Signatures)
                LogMessage.AsInfo($"  signed with {signature.KeyName} ({signature.Kind}, {signature.Person}), {signature.AddedAt:yyyy-MM-dd HH:mm} UTC by {signature.AddedBy}");

            var counted = $"  {draft.SignedBy.Count} of {draft.Needed} administrator(s) needed";
            // Only a complete draft gets the ready-made publish command line.
            if (draft.Complete) LogMessage.AsSuccess($"{counted} - ready: weltelio maintenance draft publish {draft.Id}");
            else LogMessage.AsWarning(counted);
        }

        private sealed class List : BaseCommand
        {
            public List() : base("list", "The drafts waiting in Sentinel")
            {
                Add(new OutputOption());
            }

            protected override async Task ExecuteAsync()
            {
                // In JSON mode the raw list is written even when it is empty. Only text mode says
                // "No drafts.".
                var drafts = await GetRequiredService<ISentinelClient>().GetMaintenanceDraftsAsync();
                if (JsonOutput) WriteJson(drafts);
                else
                {
                    if (drafts.Count == 0) LogMessage.AsInfo("No drafts.");
                    foreach (var draft in drafts) Print(draft);
                }
            }
        }

        private sealed class Pull : BaseCommand
        {
            private readonly Argument<string> _id;
            private readonly Option<string> _out;

            public Pull() : base("pull", "Fetch a draft to sign it here (`maintenance sign <file> --key ...`)")
            {
                _id = new Argument<string>("id")
                {
                    Description = "The draft's id (`maintenance draft list`)",
                };
                _out = new Option<string>("--out")
                {
                    Description = "Where to write it (default: draft-<id>.signed.json)",
                };

                Add(_id);
                Add(_out);
            }

            protected override async Task ExecuteAsync()
            {
                // The argument has the default arity of exactly one, so the parser has already
                // rejected a missing id and the null-forgiving operator holds.
                var id = ParseResult.GetValue(_id)!;
                var draft = await GetRequiredService<ISentinelClient>().GetMaintenanceDraftAsync(id)
                    ?? throw new UserErrorException($"Sentinel has no draft {id}.");
                // A mismatch between Sentinel's stated hash and the hash computed from the
                // document only warns. The file is still written, and PrintHash below shows the
                // computed hash so it can be compared.
                if (draft.Document.Hash() != draft.Hash)
                    LogMessage.AsWarning($"Sentinel names hash {draft.Hash}, the document's is {draft.Document.Hash()}: compare the one below.");

                // Without --out, a draft with id "a1" is written to draft-a1.signed.json.
                // File.WriteAllText replaces any file already at that path.
                var file = ParseResult.GetValue(_out) ?? $"draft-{draft.Id}.signed.json";
                File.WriteAllText(file, draft.Document.ToJson());
                Print(draft);
                // IsOrder picks the reader: any draft that is not an order is read as a policy.
                if (draft.IsOrder) MaintenanceFiles.Print(draft.Document.Read<MaintenanceOrder>());
                else MaintenanceFiles.Print(draft.Document.Read<MaintenancePolicy>());
                MaintenanceFiles.PrintHash(draft.Document);
                LogMessage.AsSuccess($"Written: {file}");
                LogMessage.AsInfo($"Sign it: weltelio maintenance sign {file} --key <you>.key.pem, then: weltelio maintenance draft push {file}");
            }
        }

        private sealed class Push : BaseCommand
        {
            private readonly Argument<string> _file;

            public Push() : base("push", "Hand a policy or an order to Sentinel as a draft, or add its signatures to the draft it is")
            {
                _file = new Argument<string>("file")
                {
                    Description = "A policy or an order, signed or not (`maintenance sign`'s output)",
                };

                Add(_file);
            }

            protected override async Task ExecuteAsync()
            {
                var file = ParseResult.GetValue(_file)!;
                var document = SignedDocument.Parse(File.ReadAllText(file));
                // Only "policy" and "order" kinds go on. Any other kind, for example a signed
                // keyring, is rejected as a user error before Sentinel is contacted.
                if (document.Kind is not ("policy" or "order"))
                    throw new UserErrorException($"{file} is a signed {document.Kind}, not a policy or an order.");

                // Sentinel decides whether this creates a draft or adds signatures to an existing
                // one. A null draft means it refused, and problem carries its reason.
                var (draft, problem) = await GetRequiredService<ISentinelClient>().PutMaintenanceDraftAsync(document);
                if (draft is null) throw new SystemErrorException($"Sentinel refused the draft: {problem}");
                Print(draft);
            }
        }

        private sealed class Publish : BaseCommand
        {
            private readonly Argument<string> _id;

            public Publish() : base("publish", "Publish a draft that has its signatures, for the Wardens")
            {
                _id = new Argument<string>("id")
                {
                    Description = "The draft's id",
                };

                Add(_id);
                Add(new YesOption());
            }

            protected override async Task ExecuteAsync()
            {
                var id = ParseResult.GetValue(_id)!;
                var sentinel = GetRequiredService<ISentinelClient>();
                // The draft is fetched again rather than trusted from an earlier pull, so the
                // confirmation shows what Sentinel holds now.
                var draft = await sentinel.GetMaintenanceDraftAsync(id) ?? throw new UserErrorException($"Sentinel has no draft {id}.");
                // Both branches print the document, its hash and the draft's signature state
                // before Confirm, so the question is asked about what was just shown.
                if (draft.IsOrder)
                {
                    var order = draft.Document.Read<MaintenanceOrder>();
                    MaintenanceFiles.Print(order);
                    MaintenanceFiles.PrintHash(draft.Document);
                    Print(draft);
                    Confirm($"Publish order {order.Id}? {string.Join(", ", order.Hosts)} carry it out within a minute");
                }
                else
                {
                    var policy = draft.Document.Read<MaintenancePolicy>();
                    MaintenanceFiles.Print(policy);
                    MaintenanceFiles.PrintHash(draft.Document);
                    Print(draft);
                    // Only the first group is named. With no groups, the null name interpolates as
                    // an empty string.
                    Confirm($"Publish policy {policy.Serial}? Group {policy.Groups.FirstOrDefault()?.Name} takes it at its Warden's next round");
                }

                // Publishing goes by id alone. The draft fetched above is reused only for the
                // success message.
                var (published, report) = await sentinel.PublishMaintenanceDraftAsync(id);
                if (!published) throw new SystemErrorException($"Sentinel refused to publish it: {report}");
                // The wording differs by kind: orders reach their hosts within a minute, policies
                // within the Wardens' report interval.
                LogMessage.AsSuccess(draft.IsOrder
                    ? $"{draft.Title} is published: its hosts fetch it within a minute."
                    : $"{draft.Title} is published: the Wardens fetch it within their report interval (15 min).");
            }
        }

        private sealed class Discard : BaseCommand
        {
            private readonly Argument<string> _id;

            public Discard() : base("discard", "Throw a draft away")
            {
                _id = new Argument<string>("id")
                {
                    Description = "The draft's id",
                };

                Add(_id);
                Add(new YesOption());
            }

            protected override async Task ExecuteAsync()
            {
                var id = ParseResult.GetValue(_id)!;
                // The confirmation comes before any call, and this command does not check that the
                // draft exists. Sentinel's answer reports that through problem.
                Confirm($"Discard draft {id}, with its signatures?");
                var (discarded, problem) = await GetRequiredService<ISentinelClient>().DiscardMaintenanceDraftAsync(id);
                if (!discarded) throw new SystemErrorException($"Sentinel didn't discard it: {problem}");
                LogMessage.AsSuccess($"Draft {id} discarded.");
            }
        }
    }
}
