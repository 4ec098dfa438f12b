// Stand-in for the maker's toolbox (Bellemex.Toolbox / Talaryon.Toolbox), which no registry
// serves: console messages with a level marker. Info, success and warning go to stdout, errors
// to stderr.
namespace Bellemex.Toolbox.Logging;

public static class LogMessage
{
    public static void AsInfo(string message) => Write(Console.Out, null, message);

    public static void AsSuccess(string message) => Write(Console.Out, ConsoleColor.Green, message);

    public static void AsWarning(string message) => Write(Console.Out, ConsoleColor.Yellow, message);

    public static void AsError(string message) => Write(Console.Error, ConsoleColor.Red, message);

    private static void Write(TextWriter writer, ConsoleColor? color, string message)
    {
        // Colour only on a terminal, so piped output stays plain.
        bool colored = color is not null && !Console.IsOutputRedirected && !Console.IsErrorRedirected;
        if (colored)
        {
            Console.ForegroundColor = color!.Value;
        }
        writer.WriteLine(message);
        if (colored)
        {
            Console.ResetColor();
        }
    }
}
