using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using WelteLio.CLI.Services;

namespace WelteLio.Tests;

/// <summary>What the tests against the stand-in Registry (stubs/Registry) share: its https start, signed modules, a CLI that trusts them.</summary>
internal static class RegistrySetup
{
    /// <summary>
    /// The stand-in over https on a free port of 127.0.0.1 serving <paramref name="data"/>, not yet started, with a
    /// certificate for 127.0.0.1 made here (tls.crt and tls.key in <paramref name="folder"/>; the CLI trusts it through SSL_CERT_FILE).
    /// </summary>
    public static WebApplication BuildHttps(string folder, string data, string token)
    {
        var (certificate, key) = WriteTls(folder);
        return Stubs.Registry.Program.Build(["--data", data, "--urls", "https://127.0.0.1:0", "--token", token,
            "--cert", certificate, "--key", key]);
    }

    /// <summary>A self-signed certificate for 127.0.0.1 and its key: tls.crt and tls.key in <paramref name="folder"/>.</summary>
    public static (string Certificate, string Key) WriteTls(string folder)
    {
        using var tlsKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", tlsKey, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        File.WriteAllText(Path.Combine(folder, "tls.crt"), certificate.ExportCertificatePem());
        File.WriteAllText(Path.Combine(folder, "tls.key"), tlsKey.ExportPkcs8PrivateKeyPem());
        return (Path.Combine(folder, "tls.crt"), Path.Combine(folder, "tls.key"));
    }

    /// <summary>
    /// Module <paramref name="name"/> 1.0.0 in <paramref name="data"/>, signed with <paramref name="key"/>: the stand-in
    /// published into {name}-module/ beside the tests (see the test project), a launcher that starts <paramref name="dll"/>
    /// with the unit's arguments, and its definition.
    /// </summary>
    public static void AddPublishedModule(string data, string name, string description, string dll, ECDsa key)
    {
        Directory.CreateDirectory(Path.Combine(data, name, "1.0.0"));
        WriteArchive(Path.Combine(data, name, "1.0.0", RidHelper.CurrentRid() + ".tar.gz"),
            Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, name + "-module")),
            ("weltelio.module.json", $$"""{"name":"{{name}}","description":"{{description}}","executable":"{{name}}"}"""),
            (name, $"#!/bin/sh\nexec dotnet \"$(dirname \"$0\")/{dll}\" \"$@\"\n"));
        Stubs.Registry.ReleaseSigner.Sign(data, name, "1.0.0", key.ExportPkcs8PrivateKeyPem());
    }

    /// <summary>A module archive: the <paramref name="files"/> under their own names, then the <paramref name="texts"/>, none marked executable.</summary>
    public static void WriteArchive(string path, string[] files, params (string Name, string Text)[] texts)
    {
        using var file = File.Create(path);
        using var gzip = new GZipStream(file, CompressionLevel.Fastest);
        using var tar = new TarWriter(gzip);
        foreach (var entry in files)
            tar.WriteEntry(entry, Path.GetFileName(entry));
        foreach (var (name, text) in texts)
        {
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name)
            {
                Mode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead,
                DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)),
            });
        }
    }

    /// <summary>Makes <paramref name="cli"/> trust releases signed with <paramref name="key"/> (trustedReleaseKeys of its cli.json).</summary>
    public static void TrustReleaseKey(Cli cli, ECDsa key)
    {
        Directory.CreateDirectory(Path.Combine(cli.Home, ".weltelio"));
        File.WriteAllText(Path.Combine(cli.Home, ".weltelio", "cli.json"),
            new JsonObject { ["trustedReleaseKeys"] = new JsonArray(key.ExportSubjectPublicKeyInfoPem()) }.ToJsonString());
    }
}
