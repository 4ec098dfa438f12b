/*
 * Builds a runtime identifier such as "linux-x64" or "osx-arm64" from the running OS and processor
 * architecture, and throws PlatformNotSupportedException for any other OS or architecture.
 */
using System.Runtime.InteropServices;

namespace WelteLio.CLI.Services;

public static class RidHelper
{
    public static string CurrentRid()
    {
        return $"{CurrentOs()}-{CurrentArchitecture()}";
    }

    private static string CurrentOs() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "linux"
        : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "osx"
        : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "win"
        : throw new PlatformNotSupportedException("Unable to determine OS for module architecture detection.");

    /// <summary>
    /// Reads the operating system's architecture, not the process's, and maps only x64 and arm64.
    /// </summary>
    private static string CurrentArchitecture() =>
        RuntimeInformation.OSArchitecture switch
        {
            Architecture.X64 => "x64",
            Architecture.Arm64 => "arm64",
            var other => throw new PlatformNotSupportedException($"Unsupported architecture for module installation: {other}")
        };
}
