// Stand-in for the product's Warden service, which is not in this repository: it serves the host
// report that `weltelio host report` asks for, on Warden's unix socket ({storage}/warden/warden.sock,
// GET /report). The report is the JSON file it is given (--report <file>), read on each request;
// while that file doesn't exist it answers 503, as a Warden that has collected nothing yet.
// Start: warden-standin --config=<service yaml, storage:path> --report=<report.json>
using WelteLio.Shared.Configuration;

namespace WelteLio.Stubs.Warden;

public static class WardenStandin
{
    public static void Main(string[] args)
    {
        // Read as the product's services read theirs: --config names the YAML, storage:path in it.
        var configuration = new TalaryonConfiguration(args).AddYamlFile();
        var storage = configuration.Get<GlobalConfiguration>().StoragePath;
        var report = configuration.GetRequiredValue<string>("report");

        var socket = Path.Combine(storage, "warden", "warden.sock");
        Directory.CreateDirectory(Path.GetDirectoryName(socket)!);
        File.Delete(socket);

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenUnixSocket(socket));
        var app = builder.Build();
        app.MapGet("/report", () => File.Exists(report)
            ? Results.Text(File.ReadAllText(report), "application/json")
            : Results.StatusCode(StatusCodes.Status503ServiceUnavailable));
        app.Run();
    }
}
