using System.Reflection;

namespace WelteLio.Shared.Grpc.ServiceInfo;

/// <summary>
/// Extension methods for retrieving assembly version information.
/// Provides convenient access to version information across different contexts
/// (type, instance, assembly, executing process).
/// </summary>
public static class VersionExtensions
{
    // ==================== TYPE EXTENSIONS ====================

    /// <summary>
    /// Gets the assembly version string for a type.
    /// </summary>
    /// <typeparam name="T">Type whose assembly version to retrieve.</typeparam>
    /// <returns>Version string (e.g., "1.5.0") or "1.0.0" if unavailable.</returns>
    public static string GetAssemblyVersion<T>()
    {
        // Any failure, including a null Version, falls back to "1.0.0".
        try
        {
            var version = typeof(T).Assembly.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    /// <summary>
    /// Gets the assembly version string for a type.
    /// </summary>
    /// <param name="type">Type whose assembly version to retrieve.</param>
    /// <returns>Version string (e.g., "1.5.0") or "1.0.0" if unavailable.</returns>
    public static string GetAssemblyVersion(this Type type)
    {
        try
        {
            var version = type.Assembly.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    /// <summary>
    /// Gets the assembly version string for an instance.
    /// </summary>
    /// <param name="obj">Instance whose assembly version to retrieve.</param>
    /// <returns>Version string (e.g., "1.5.0") or "1.0.0" if unavailable.</returns>
    public static string GetAssemblyVersion(this object obj)
    {
        // GetType is called outside any try block, so a null obj throws here instead of returning
        // the default.
        return GetAssemblyVersion(obj.GetType());
    }

    // ==================== EXECUTING ASSEMBLY EXTENSIONS ====================

    /// <summary>
    /// Gets the version of the entry assembly (the main entry point).
    /// </summary>
    /// <returns>Version string or "1.0.0" if unavailable.</returns>
    public static string GetEntryAssemblyVersion()
    {
        try
        {
            // GetEntryAssembly returns null when there is no managed entry point, and the
            // null-conditional calls then fall through to "1.0.0".
            var entryAssembly = Assembly.GetEntryAssembly();
            var version = entryAssembly?.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    /// <summary>
    /// Gets the version of the executing assembly (this library's assembly).
    /// </summary>
    /// <returns>Version string or "1.0.0" if unavailable.</returns>
    public static string GetExecutingAssemblyVersion()
    {
        try
        {
            // This is always the assembly containing VersionExtensions, whichever assembly calls
            // it.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var version = executingAssembly.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    /// <summary>
    /// Gets the version of the assembly that called this method.
    /// </summary>
    /// <returns>Version string or "1.0.0" if unavailable.</returns>
    public static string GetCallingAssemblyVersion()
    {
        try
        {
            // The result depends on the direct caller's stack frame. If the JIT inlines this
            // method, the assembly reported can be the caller's caller.
            var callingAssembly = Assembly.GetCallingAssembly();
            var version = callingAssembly.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    // ==================== VERSION PARSING ====================

    /// <summary>
    /// Gets a formatted version string with assembly name.
    /// </summary>
    /// <param name="type">Type whose assembly version to retrieve.</param>
    /// <param name="includeAssemblyName">If true, includes assembly name prefix.</param>
    /// <returns>Formatted version string (e.g., "Bellemex.Shared v1.5.0").</returns>
    public static string GetDetailedVersion(this Type type, bool includeAssemblyName = false)
    {
        try
        {
            var assembly = type.Assembly;
            // Resolved before the branch so both output forms use the same fallback.
            var version = assembly.GetName().Version?.ToString() ?? "1.0.0";
            
            if (includeAssemblyName)
            {
                return $"{assembly.GetName().Name} v{version}";
            }
            
            return version;
        }
        catch
        {
            // Falls back with a fixed name because the assembly name may be what failed.
            return includeAssemblyName ? "unknown v1.0.0" : "1.0.0";
        }
    }

    /// <summary>
    /// Gets the major, minor, build, and revision components of a type's assembly version.
    /// </summary>
    /// <param name="type">Type whose assembly version components to retrieve.</param>
    /// <param name="major">Major version number (X.Y.Z.W).</param>
    /// <param name="minor">Minor version number.</param>
    /// <param name="build">Build number.</param>
    /// <param name="revision">Revision number.</param>
    public static void GetVersionComponents(this Type type, out int major, out int minor, out int build, out int revision)
    {
        // Defaults are assigned first so every out parameter is set even when the lookup throws or
        // Version is null, giving 1.0.0.0.
        major = 1;
        minor = 0;
        build = 0;
        revision = 0;

        try
        {
            var version = type.Assembly.GetName().Version;
            if (version != null)
            {
                major = version.Major;
                minor = version.Minor;
                // Version reports -1 for an undefined Build or Revision, so callers may see -1
                // here.
                build = version.Build;
                revision = version.Revision;
            }
        }
        catch
        {
            // Use default values
        }
    }
}
