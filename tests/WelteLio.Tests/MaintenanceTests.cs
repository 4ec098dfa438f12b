/*
 * Tests the CLI's maintenance commands: the maintenance root, signing keys, the keyring the root
 * signs with its quorum, orders, and the signatures on them. MaintenanceRoot is an xUnit class
 * fixture that runs the costly setup once. Each test copies that setup's files into a fresh
 * AdminFolder, so it can change them without affecting other tests. Signed files are JSON with a
 * base64 payload and a list of signatures. Tamper rewrites only the payload, so the tests can
 * check that the CLI then counts no signature and refuses to sign over the edit.
 */
using System.Text;
using System.Text.Json.Nodes;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Maintenance;

namespace WelteLio.Tests;

/// <summary>
/// One `ca init`, `maintenance init` and `maintenance key new --name alice` for the class (the root
/// bundle before `maintenance init` kept as ca-only.json); each test works on a copy.
/// </summary>
public sealed class MaintenanceRoot : IDisposable
{
    /// <summary>
    /// The folder the shared setup runs in. Tests read from it or copy out of it, and the copies
    /// are what they change.
    /// </summary>
    internal AdminFolder Made { get; } = new();

    public MaintenanceRoot()
    {
        Made.Ok("ca", "init");
        // The bundle is copied before maintenance init adds the root, so
        // InitPutsTheRootInTheBundleAndSignsAnEmptyKeyring can run init itself on a bundle with no
        // root yet.
        File.Copy(Made.PathOf("root-bundle.json"), Made.PathOf("ca-only.json"));
        Made.Ok("maintenance", "init");
        Made.Ok("maintenance", "key", "new", "--name", "alice");
    }

    /// <summary>A new admin folder with the root bundle, the empty keyring and alice's key.</summary>
    internal AdminFolder Copy()
    {
        var admin = new AdminFolder();
        // Only these four files are copied, so ca-only.json and any other setup files stay behind
        // in Made.
        foreach (var name in new[] { "root-bundle.json", "keyring.json", "alice.key.pem", "alice.pub.pem" })
            File.Copy(Made.PathOf(name), admin.PathOf(name));
        return admin;
    }

    /// <summary>As <see cref="Copy"/>, with alice's key in the keyring.</summary>
    internal AdminFolder WithAlice()
    {
        var admin = Copy();
        // Adding the key makes the root re-sign the keyring. KeyringAddSignsTheKeyIntoTheKeyring
        // expects serial 2 after this single add.
        admin.Ok("maintenance", "keyring", "add", "alice.pub.pem", "--name", "alice");
        return admin;
    }

    public void Dispose() => Made.Dispose();
}

/// <summary>
/// xUnit passes the one shared MaintenanceRoot to every test of this class, and creates a new class
/// instance for each test.
/// </summary>
public class MaintenanceTests(MaintenanceRoot root) : IClassFixture<MaintenanceRoot>
{
    private static SignedDocument Document(AdminFolder admin, string name) =>
        SignedDocument.Parse(File.ReadAllText(admin.PathOf(name)));

    private static string RootPublicKey(AdminFolder admin) =>
        RootBundle.Read(admin.PathOf("root-bundle.json")).MaintenanceRootPublicKeyPem!;

    private static string AliceId(AdminFolder admin) => MaintenanceKeys.IdOf(File.ReadAllText(admin.PathOf("alice.pub.pem")));

    /// <summary>Writes an unsigned reboot order for h1; returns its file name.</summary>
    private static string NewOrder(AdminFolder admin)
    {
        admin.Ok("maintenance", "order", "new", "--host", "h1", "--action", "reboot", "--reason", "r");
        // Assert.Single fails unless exactly one order file exists, so each folder can take only
        // one call.
        return Path.GetFileName(Assert.Single(Directory.GetFiles(admin.Folder, "order-*.json")));
    }

    /// <summary>Replaces one field of a signed file's payload, leaving its signatures as they were.</summary>
    private static void Tamper(AdminFolder admin, string name, string field, JsonNode value)
    {
        var file = JsonNode.Parse(File.ReadAllText(admin.PathOf(name)))!;
        // The payload is base64 of UTF-8 JSON. It is decoded, one field is set, and it is encoded
        // back, while the signatures and other top-level fields keep their old values.
        var payload = JsonNode.Parse(Convert.FromBase64String(file["payload"]!.GetValue<string>()))!;
        payload[field] = value;
        file["payload"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        File.WriteAllText(admin.PathOf(name), file.ToJsonString());
    }

    [Fact]
    public void InitPutsTheRootInTheBundleAndSignsAnEmptyKeyring()
    {
        using var admin = new AdminFolder();
        // Starting from the CA-only bundle gives maintenance init a bundle without a maintenance
        // root.
        File.Copy(root.Made.PathOf("ca-only.json"), admin.PathOf("root-bundle.json"));

        var output = admin.Ok("maintenance", "init");

        var rootKey = RootPublicKey(admin);
        Assert.Contains("Maintenance root fingerprint: " + MaintenanceKeys.FingerprintOf(rootKey), output);
        var keyring = Document(admin, "keyring.json");
        Assert.Equal("keyring", keyring.Kind);
        Assert.True(keyring.IsSignedBy(rootKey));
        Assert.Empty(keyring.Read<MaintenanceKeyring>().Keys);

        // A second init is refused with exit 1, even when it names another keyring file, because
        // the bundle already has a root.
        var again = admin.Run("maintenance", "init", "--keyring", "second.json");
        Assert.Equal(1, again.ExitCode);
        Assert.Contains("has a maintenance root already", again.Error);
    }

    [Fact]
    public void KeyNewWritesAnEncryptedKeyAndItsPublicHalf()
    {
        using var admin = new AdminFolder();

        var output = admin.Ok("maintenance", "key", "new", "--name", "alice");

        // Decrypting with AdminFolder.KeyPassphrase shows that the key file is encrypted under
        // that passphrase. The matching fingerprints tie the .pub.pem file to the same key.
        using var key = MaintenanceKeys.Decrypt(File.ReadAllText(admin.PathOf("alice.key.pem")), AdminFolder.KeyPassphrase);
        Assert.Equal(MaintenanceKeys.FingerprintOf(key), MaintenanceKeys.FingerprintOf(File.ReadAllText(admin.PathOf("alice.pub.pem"))));
        Assert.Contains($"Signing key {MaintenanceKeys.IdOf(key)} for alice", output);
        // The private key file must have owner read and write permission only, that is mode 0600.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(admin.PathOf("alice.key.pem")));
    }

    [Fact]
    public void KeyringAddSignsTheKeyIntoTheKeyring()
    {
        using var admin = root.WithAlice();

        var document = Document(admin, "keyring.json");
        Assert.True(document.IsSignedBy(RootPublicKey(admin)));
        var keyring = document.Read<MaintenanceKeyring>();
        Assert.Equal(2, keyring.Serial);
        var key = Assert.Single(keyring.Keys);
        Assert.Equal(("alice", AliceId(admin)), (key.Name, key.Id));

        // The same public key under a new name is still refused, so duplicates are caught by key,
        // not by name.
        var again = admin.Run("maintenance", "keyring", "add", "alice.pub.pem", "--name", "alice2");
        Assert.Equal(1, again.ExitCode);
        Assert.Contains("is in the keyring already", again.Error);
    }

    [Fact]
    public void KeyringQuorumIsSignedIntoTheKeyring()
    {
        using var admin = root.Copy();

        admin.Ok("maintenance", "keyring", "quorum", "1");

        var document = Document(admin, "keyring.json");
        Assert.True(document.IsSignedBy(RootPublicKey(admin)));
        Assert.Equal(1, document.Read<MaintenanceKeyring>().Quorum);
        // A quorum of 0 is rejected with exit 1, and the minimum is 1.
        var zero = admin.Run("maintenance", "keyring", "quorum", "0");
        Assert.Equal(1, zero.ExitCode);
        Assert.Contains("A quorum is 1 at least.", zero.Error);
    }

    [Fact]
    public void KeyringShowListsTheKeysAndTheQuorum()
    {
        using var admin = root.WithAlice();

        var output = admin.Ok("maintenance", "keyring", "show");

        Assert.Matches($@"{AliceId(admin)}\s+alice\s+ecdsa-p256", output);
        Assert.Contains("Quorum for hardening: 2 signature(s)", output);
        // "Not signed" appears only for a keyring that fails the root check, as
        // ATamperedFileCountsNoSignature shows.
        Assert.DoesNotContain("Not signed", output);
    }

    [Fact]
    public void KeyringRemoveDropsTheKeyAndRefusesAnUnknownOne()
    {
        using var admin = root.WithAlice();

        admin.Ok("maintenance", "keyring", "remove", "alice");

        var document = Document(admin, "keyring.json");
        Assert.True(document.IsSignedBy(RootPublicKey(admin)));
        Assert.Empty(document.Read<MaintenanceKeyring>().Keys);
        var unknown = admin.Run("maintenance", "keyring", "remove", "carol");
        Assert.Equal(1, unknown.ExitCode);
        Assert.Contains("No key 'carol' in the keyring.", unknown.Error);
    }

    [Fact]
    public void OrderNewWritesAnUnsignedOrder()
    {
        using var admin = new AdminFolder();

        var name = NewOrder(admin);

        var document = Document(admin, name);
        Assert.Equal("order", document.Kind);
        Assert.Empty(document.Signatures);
        var order = document.Read<MaintenanceOrder>();
        // The file name uses the first 8 characters of the order id. For example, an id beginning
        // abcdefgh12 gives order-abcdefgh.json.
        Assert.Equal($"order-{order.Id[..8]}.json", name);
        Assert.Equal(["h1"], order.Hosts);
        Assert.Equal(("reboot", "r"), (order.Action, order.Reason));
        // An action the CLI doesn't know, here self-destruct, is refused with exit 1.
        var unknown = admin.Run("maintenance", "order", "new", "--host", "h1", "--action", "self-destruct", "--reason", "r");
        Assert.Equal(1, unknown.ExitCode);
        Assert.Contains("Not an order", unknown.Error);
    }

    [Fact]
    public void SignAddsTheKeysSignature()
    {
        using var admin = root.WithAlice();
        var order = NewOrder(admin);

        var output = admin.Ok("maintenance", "sign", order, "--key", "alice.key.pem", "-y");

        // The signature is checked against the public key file, so it is in the order file itself
        // and not only reported.
        Assert.True(Document(admin, order).IsSignedBy(File.ReadAllText(admin.PathOf("alice.pub.pem"))));
        Assert.Contains("Signed by alice: 1 of 1 needed", output);
    }

    [Fact]
    public void ShowListsTheSigners()
    {
        using var admin = root.WithAlice();
        var order = NewOrder(admin);
        admin.Ok("maintenance", "sign", order, "--key", "alice.key.pem", "-y");

        var output = admin.Ok("maintenance", "show", order);

        Assert.Contains("a reboot now", output);
        Assert.Contains("Signed by alice: 1 of 1 needed - hosts take it", output);
    }

    [Fact]
    public void AWrongPassphraseIsRefusedAndChangesNothing()
    {
        using var admin = root.WithAlice();
        var order = NewOrder(admin);
        var unsigned = File.ReadAllText(admin.PathOf(order));
        var keyring = File.ReadAllText(admin.PathOf("keyring.json"));
        // Both passphrase variables are set wrong, so the signing key and the root bundle both
        // fail to decrypt.
        admin.Cli.Variables["WELTELIO_MAINTENANCE_PASSPHRASE"] = "not the passphrase";
        admin.Cli.Variables["WELTELIO_CA_PASSPHRASE"] = "not the passphrase";

        var sign = admin.Run("maintenance", "sign", order, "--key", "alice.key.pem", "-y");
        var quorum = admin.Run("maintenance", "keyring", "quorum", "1");

        Assert.Equal(1, sign.ExitCode);
        Assert.Contains("Wrong passphrase for alice.key.pem.", sign.Error);
        // The order file and the keyring are compared as text, to show that failed commands write
        // nothing.
        Assert.Equal(unsigned, File.ReadAllText(admin.PathOf(order)));
        Assert.Equal(1, quorum.ExitCode);
        Assert.Contains("Wrong passphrase for the root bundle.", quorum.Error);
        Assert.Equal(keyring, File.ReadAllText(admin.PathOf("keyring.json")));
    }

    [Fact]
    public void ATamperedFileCountsNoSignature()
    {
        using var admin = root.WithAlice();
        var order = NewOrder(admin);
        admin.Ok("maintenance", "sign", order, "--key", "alice.key.pem", "-y");
        // Changing the reason after signing leaves a signature over the old payload, which no
        // longer verifies.
        Tamper(admin, order, "reason", "changed afterwards");
        var show = admin.Ok("maintenance", "show", order);
        // The quorum is changed in the keyring's payload. keyring show still exits 0 but reports
        // that the root signature doesn't hold.
        Tamper(admin, "keyring.json", "quorum", 1);
        var keyring = admin.Ok("maintenance", "keyring", "show");

        Assert.Contains("Reason: changed afterwards", show);
        Assert.Contains("Not counted: no valid signature of alice", show);
        Assert.Contains("Signed by no key of the keyring: 0 of 1 needed", show);
        Assert.Contains("Not signed by the maintenance root it names: no host takes it.", keyring);
    }

    [Fact]
    public void AKeyringEditedByHandIsNotSignedAnew()
    {
        using var admin = root.WithAlice();
        // The hand edit breaks the root signature, so the next keyring change must refuse to work
        // from it instead of signing over it.
        Tamper(admin, "keyring.json", "quorum", 1);
        var edited = File.ReadAllText(admin.PathOf("keyring.json"));

        var quorum = admin.Run("maintenance", "keyring", "quorum", "2");

        Assert.Equal(1, quorum.ExitCode);
        Assert.Contains("keyring.json is not signed by the maintenance root it names", quorum.Error);
        Assert.Equal(edited, File.ReadAllText(admin.PathOf("keyring.json")));
    }

    [Fact]
    public void AKeyOutsideTheKeyringIsNotCounted()
    {
        using var admin = root.WithAlice();
        // The bob key is created in this folder but never added to the keyring.
        admin.Ok("maintenance", "key", "new", "--name", "bob");
        var order = NewOrder(admin);

        // Signing with a key outside the keyring still exits 0, but with a warning that names the
        // keyring serial.
        var sign = admin.Ok("maintenance", "sign", order, "--key", "bob.key.pem", "-y");
        var show = admin.Ok("maintenance", "show", order);

        var bob = MaintenanceKeys.IdOf(File.ReadAllText(admin.PathOf("bob.pub.pem")));
        Assert.Contains($"Key {bob} isn't in keyring 2: no host counts this signature.", sign);
        Assert.Contains("Signed by no key of the keyring: 0 of 1 needed", show);
    }
}
