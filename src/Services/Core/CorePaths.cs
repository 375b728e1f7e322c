namespace PelraNex.Services.Core;

/// <summary>
/// Inputs to the core child process: executable location and runtime files. The user-data
/// layout is AppInfo.
/// </summary>
public static class CorePaths
{
    /// Bundled next to this executable.
    public static string BundledCoreDir => Path.Combine(AppContext.BaseDirectory, "core");

    /// <summary>
    /// The core binary has the .exe suffix only on Windows and no extension elsewhere.
    /// </summary>
    public static string CoreExe => Path.Combine(
        BundledCoreDir, OperatingSystem.IsWindows() ? "sb-proxy-client.exe" : "sb-proxy-client");

    public static string RuntimeDir
    {
        // Reading this property creates the directory, so callers can write inside it without
        // checking first.
        get { var d = Path.Combine(AppInfo.DataDir, "runtime"); Directory.CreateDirectory(d); return d; }
    }

    public static string CoreDataDir
    {
        // This also creates RuntimeDir first, through its own getter.
        get { var d = Path.Combine(RuntimeDir, "core"); Directory.CreateDirectory(d); return d; }
    }

    public static string StopFile => Path.Combine(RuntimeDir, "stop");
    public static string StateFile => Path.Combine(RuntimeDir, "state");
    public static string HostLog => Path.Combine(RuntimeDir, "host.log");
    public static string CoreLog => Path.Combine(RuntimeDir, "core.log");
}
