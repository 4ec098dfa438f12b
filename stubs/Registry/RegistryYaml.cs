// Stand-in Registry started as the `registry` module, from the registry.yaml `weltelio registry init`
// writes (`--config <path>`): it listens on http:endpoint over plain HTTP (http:insecure; it has no
// TLS of its own), takes tokens:read and tokens:write, serves the modules in
// {storage:path}/registry-storage and mirrors upstream:url with upstream:token into it (Mirror),
// keeping only releases signed by release:trustedKeys when any are given.
using WelteLio.Shared.Configuration;

namespace WelteLio.Stubs.Registry;

public static class RegistryYaml
{
    /// <summary>The data folder's name under the storage path (one of StorageLayout.ServiceDirectories).</summary>
    public const string DataFolder = "registry-storage";

    public static WebApplication Build(string path)
    {
        if (!File.Exists(path))
            throw new ArgumentException($"No Registry configuration at {path} (`weltelio registry init` writes it).");
        using var configuration = new TalaryonConfiguration().AddYamlFile(path);

        var http = configuration.Get<HttpConfiguration>();
        if (http.Listeners.Count == 0)
            throw new ArgumentException($"{path} names no http:endpoint to listen on.");
        if (!http.IsInsecure)
            throw new ArgumentException($"{path}: this stand-in serves plain HTTP only (http:insecure: true).");

        var tokens = (configuration.GetValue<List<string>>("tokens:read") ?? [])
            .Concat(configuration.GetValue<List<string>>("tokens:write") ?? [])
            .ToList();
        if (tokens.Count == 0)
            throw new ArgumentException($"{path} names no tokens (tokens:read, tokens:write).");

        var data = Path.Combine(configuration.Get<GlobalConfiguration>().StoragePath, DataFolder);
        var upstream = configuration.GetValue<string>("upstream:url");
        var mirror = string.IsNullOrWhiteSpace(upstream)
            ? null
            : new Mirror(upstream, configuration.GetValue<string>("upstream:token") ?? "",
                configuration.GetValue<List<string>>("release:trustedKeys") ?? [], data);

        var builder = Program.NewBuilder();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var listener in http.Listeners)
                kestrel.Listen(listener);
        });
        return Program.Map(builder.Build(), new ModuleFolder(data), new AccessTokens(tokens), mirror);
    }
}
