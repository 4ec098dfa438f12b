/*
 * Reads and prints the files the maintenance commands exchange: the policy text an administrator
 * edits, signed documents, the root bundle and issuing keys. Read failures the user can act on
 * become UserErrorException. The two key loaders take a passphrase, either from a prompt or from
 * an environment variable, and report any CryptographicException from decryption as a wrong
 * passphrase. Print overloads render a keyring, a policy or an order. PrintDocument combines them
 * with the hash and a signature check. The public PrintSignatures overloads work out the needed
 * count through MaintenanceVerifier, and every one of them ends in the private overload that
 * compares signers with that count.
 */
using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Ca;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Hosts.Hardening;
using WelteLio.Shared.Maintenance;

namespace WelteLio.CLI.Commands.Maintenance
{
    // The files a keyring, a policy and an issuing key travel in, and reading them back.

    public static class MaintenanceFiles
    {
        public const string DefaultBundle = "root-bundle.json";
        public const string DefaultKeyring = "keyring.json";

        /// <summary>
        /// Read the policy the administrator edits, through the validation of its text format.
        /// </summary>
        public static MaintenancePolicy ReadPolicyDraft(string path)
        {
            // Parse is given the known hardening profile versions and the current UTC time, so the
            // text is checked against those rather than against values inside the file.
            var (policy, problems) = MaintenancePolicyText.Parse(File.ReadAllText(path), HardeningProfile.Versions, DateTimeOffset.UtcNow);
            // A policy that parsed but came with any problem is still rejected, and every problem
            // is joined with "; ". A null policy with no problems gives the message "path: .".
            if (policy is null || problems.Count > 0)
                throw new UserErrorException($"{path}: {string.Join("; ", problems)}.");
            return policy;
        }

        public static SignedDocument ReadSigned(string path, string kind)
        {
            SignedDocument document;
            try
            {
                document = SignedDocument.Parse(File.ReadAllText(path));
            }
            catch (System.Text.Json.JsonException exception)
            {
                throw new UserErrorException($"{path} is no signed document: {exception.Message}");
            }

            // The kind must match exactly, by case-sensitive string comparison. For example,
            // asking for "order" rejects a signed policy.
            if (document.Kind != kind)
                throw new UserErrorException($"{path} is a signed {document.Kind}, not a {kind}.");
            return document;
        }

        /// <summary>The root bundle, opened with its passphrase, for the commands that keep it.</summary>
        public static (RootBundle Bundle, System.Security.Cryptography.ECDsa Key) RootKey(string bundlePath)
        {
            var bundle = RootBundle.Read(bundlePath);
            // The root is checked before any passphrase is read, so nobody is prompted for a
            // bundle that has no maintenance root yet.
            if (bundle.MaintenanceRootKeyPem is null)
                throw new UserErrorException($"{bundlePath} has no maintenance root yet: `weltelio maintenance init --bundle {bundlePath}`.");

            // confirm is false because an existing key is being opened. The passphrase can come
            // from WELTELIO_CA_PASSPHRASE instead of a prompt.
            var passphrase = Passphrase.Read("Passphrase of the root bundle", confirm: false, environmentVariable: "WELTELIO_CA_PASSPHRASE");
            try
            {
                // A CryptographicException from Decrypt, whether from a wrong passphrase or any
                // other decryption failure, is reported as a wrong passphrase.
                return (bundle, MaintenanceKeys.Decrypt(bundle.MaintenanceRootKeyPem, passphrase));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw new UserErrorException("Wrong passphrase for the root bundle.");
            }
        }

        /// <summary>An issuing key's own file, opened with its passphrase - the root bundle may be elsewhere.</summary>
        public static System.Security.Cryptography.ECDsa SigningKey(string keyPath)
        {
            var pem = File.ReadAllText(keyPath);
            // This uses a different environment variable from the root bundle, so the two
            // passphrases can be supplied separately.
            var passphrase = Passphrase.Read($"Passphrase of {Path.GetFileName(keyPath)}", confirm: false, environmentVariable: "WELTELIO_MAINTENANCE_PASSPHRASE");
            try
            {
                return MaintenanceKeys.Decrypt(pem, passphrase);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw new UserErrorException($"Wrong passphrase for {keyPath}.");
            }
        }

        public static void Print(MaintenanceKeyring keyring)
        {
            // The range [..16] shows the first 16 characters of the fingerprint. It requires the
            // fingerprint to be at least that long.
            LogMessage.AsInfo($"Keyring {keyring.Serial} of maintenance root {MaintenanceKeys.FingerprintOf(keyring.RootPublicKeyPem)[..16]}..., " +
                              $"issued {keyring.IssuedAt:yyyy-MM-dd HH:mm} UTC");
            LogMessage.AsInfo($"  Quorum for hardening: {keyring.Quorum} signature(s) of different administrators");
            if (keyring.Keys.Count == 0)
                LogMessage.AsWarning("  No signing keys: nobody can sign a policy yet (`maintenance keyring add`).");
            // " of Owner" is added only when Person differs from the trimmed, lowercased Name. For
            // example, Name " Admin " with Person "admin" adds nothing. WebAuthn keys also show
            // their origin.
            foreach (var key in keyring.Keys)
                LogMessage.AsInfo($"  {MaintenanceKeys.IdOf(key.PublicKeyPem)}  {key.Name,-20} {key.Kind}" +
                                  (key.Person != key.Name.Trim().ToLowerInvariant() ? $" of {key.Owner}" : "") +
                                  (key.Kind == "webauthn" ? $" on {key.Origin}" : "") +
                                  $", added {key.AddedAt:yyyy-MM-dd}");
        }

        /// <summary>
        /// The hash of what the signatures themselves cover.
        /// </summary>
        public static void PrintHash(SignedDocument document)
        {
            // The hash covers only what the signatures cover, so two files that differ only in
            // their signatures show the same value.
            LogMessage.AsInfo($"  SHA-256 of what is signed: {document.Hash()}");
        }

        public static void Print(MaintenancePolicy policy)
        {
            LogMessage.AsInfo($"Policy {policy.Serial}, issued {policy.IssuedAt:yyyy-MM-dd HH:mm} UTC, expires {policy.ExpiresAt:yyyy-MM-dd HH:mm} UTC");
            // Groups are numbered from 1, in list order, which is the order the WaitMinutes gap
            // below applies to.
            for (var index = 0; index < policy.Groups.Count; index++)
                LogMessage.AsInfo($"  {index + 1}. {policy.Groups[index].Name}: {string.Join(", ", policy.Groups[index].Hosts)}");
            LogMessage.AsInfo($"  Groups {policy.WaitMinutes} min apart, each once the one before has adopted it");
            // Mode "none" gets a short line. Any other mode shows its window and reboot setting,
            // plus the urgent note when UrgentImmediate is set.
            LogMessage.AsInfo(policy.Updates.Mode == "none"
                ? "  Updates: none by this policy"
                : $"  Updates: {policy.Updates.Mode}, in {policy.Updates.Window} UTC; reboot: {policy.Updates.Reboot}" +
                  (policy.Updates.UrgentImmediate ? "; security updates at once, at most hourly (urgent: immediate)" : ""));
            // Hardening is printed as a warning because it needs the keyring's quorum. Each empty
            // list is shown as the default it leaves in place, not as blank.
            if (policy.Hardening is { } hardening)
                LogMessage.AsWarning($"  Hardening profile {hardening.Profile}: SSH users {(hardening.SshUsers.Count == 0 ? "every user with a key" : string.Join(", ", hardening.SshUsers))}, " +
                                     $"extra ports {(hardening.AllowPorts.Count == 0 ? "none" : string.Join(", ", hardening.AllowPorts))}, " +
                                     $"sshguard spares {(hardening.SshguardAllow.Count == 0 ? "what each host has" : string.Join(", ", hardening.SshguardAllow))}, " +
                                     $"{(hardening.KeepFirewall ? "the firewall left to another" : "the profile's firewall")} - needs the keyring's quorum");
            else
                LogMessage.AsInfo("  Hardening: left as each host has it");
        }

        public static void Print(MaintenanceOrder order)
        {
            LogMessage.AsInfo($"Order {order.Id}, issued {order.IssuedAt:yyyy-MM-dd HH:mm} UTC, expires {order.ExpiresAt:yyyy-MM-dd HH:mm} UTC");
            // An action not listed here is printed as its raw name.
            var what = order.Action switch
            {
                "updates" => $"{order.Mode} updates now, outside any window",
                "reboot" => "a reboot now",
                "restart-service" => $"restart the services of module {order.Service}",
                "lynis" => "a Lynis audit now",
                "hardening-rollback" => "the hardening of before back (the files the last policy's hardening replaced)",
                "package-upgrade" => $"upgrade the package {order.Package} (where it is installed)",
                "package-remove" => $"remove the package {order.Package} (refused where apt would take a protected one with it)",
                "unit-stop" => $"stop the unit {order.Unit} (it starts again with the next boot)",
                "unit-disable" => $"stop and disable the unit {order.Unit}",
                "port-block" => $"drop port {order.Port} inbound (TCP and UDP) until the firewall is loaded again",
                "grant-root-runner" => $"run the runner {order.Runner} as root for {order.Minutes} minutes, then back to the service user",
                _ => order.Action,
            };
            // The checks run in order, and only the first match prints. So a grant-root-runner
            // order that needs quorum shows only the quorum warning.
            if (order.NeedsQuorum)
                LogMessage.AsWarning($"  {what} - needs the keyring's quorum");
            else if (order.NeedsQuorumWhereSentinelRuns)
                LogMessage.AsWarning($"  {what} - needs the keyring's quorum on a host that runs Sentinel");
            else if (order.Action == "grant-root-runner")
                LogMessage.AsWarning($"  {what} - refused on a host that runs Sentinel");
            else
                LogMessage.AsInfo($"  {what}");
            LogMessage.AsInfo($"  On: {string.Join(", ", order.Hosts)}");
            LogMessage.AsInfo($"  Reason: {order.Reason}");
        }

        public static void PrintDocument(SignedDocument document, MaintenanceKeyring? keyring)
        {
            // Any kind other than "order" is read as a policy.
            if (document.Kind == "order") Print(document.Read<MaintenanceOrder>());
            else Print(document.Read<MaintenancePolicy>());
            PrintHash(document);
            PrintSignatures(document, keyring);
        }

        public static void PrintSignatures(SignedDocument document, MaintenanceKeyring? keyring)
        {
            if (document.Kind == "policy") PrintSignatures(document, document.Read<MaintenancePolicy>(), keyring);
            else
            {
                var order = document.Read<MaintenanceOrder>();
                // Without a keyring the needed count is 0, but the private overload returns before
                // that count is used. The order path passes false as Needed's third argument.
                PrintSignatures(document, keyring, keyring is null ? 0 : MaintenanceVerifier.Needed(order, keyring, false),
                    order.NeedsQuorum ? " (it rolls hardening back) - `maintenance sign` it with another key" : "");
            }
        }

        /// <summary>
        /// Who has signed, what it counts towards, and what the quorum the hardening creates still lacks.
        /// </summary>
        public static void PrintSignatures(SignedDocument document, MaintenancePolicy policy, MaintenanceKeyring? keyring)
        {
            PrintSignatures(document, keyring, keyring is null ? 0 : MaintenanceVerifier.Needed(policy, keyring),
                policy.NeedsQuorum ? " (it sets hardening) - `maintenance sign` it with another key" : "");
        }

        private static void PrintSignatures(SignedDocument document, MaintenanceKeyring? keyring, int needed, string shortOf)
        {
            // Without a keyring nothing is verified. The signatures' key ids are only counted and
            // listed.
            if (keyring is null)
            {
                LogMessage.AsInfo($"  Signatures: {document.Signatures.Count} ({string.Join(", ", document.Signatures.Select(s => s.KeyId))}) - give --keyring to check them");
                return;
            }

            var signers = MaintenanceVerifier.Signers(document, keyring);
            // Only keyring keys whose id appears among the signatures are checked. A signature
            // from a key outside the keyring gets no "Not counted" line; it is simply absent from
            // the signer names.
            foreach (var key in keyring.Keys.Where(k => document.Signatures.Any(s => s.KeyId == MaintenanceKeys.IdOf(k.PublicKeyPem))))
            {
                var problem = document.SignatureProblem(key);
                if (problem is not null) LogMessage.AsWarning($"  Not counted: {problem}");
            }

            var answer = $"  Signed by {(signers.Count == 0 ? "no key of the keyring" : string.Join(", ", signers.Select(s => s.Name)))}: {signers.Count} of {needed} needed";
            // With 1 signer and 2 needed, this warns "1 of 2 needed" and appends shortOf, which
            // explains why a second key is required. With 2 of 2, it reports success.
            if (signers.Count >= needed) LogMessage.AsSuccess($"{answer} - hosts take it");
            else LogMessage.AsWarning(answer + shortOf);
        }
    }
}
