namespace PelraNex.Services.Helper;

/// <summary>
/// The app's fixed placement contract: install root, data/log root, daemon label, plist and
/// socket are fixed per platform. A test directory from the environment overrides the
/// data, log and socket locations.
/// </summary>
public static class HelperPaths
{
    public const string Label = "cc.nazavpn.desktop.helper";
    public const string WindowsServiceName = "CalmeMexHelper";
    public const string PipeName = "CalmeMexHelper"; // \\.\pipe\CalmeMexHelper
    /// <summary>
    /// Returned by hello so the client can detect a helper speaking a different request format.
    /// </summary>
    public const int ProtocolVersion = 1;
    public const string MacBundleName = "CalmeMexHelper.app";

    /// <summary>The fixed (non-versioned) install directory.</summary>
    public static string InstallDir => OperatingSystem.IsWindows()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "CalmeMexVPN", "Helper")
        : "/Library/PrivilegedHelperTools/" + Label;

    /// <summary>
    /// When set, this redirects data, log and socket paths, and RunAsync also skips the Windows ACL
    /// step.
    /// </summary>
    private static string? TestDir => Environment.GetEnvironmentVariable("CALMEMEX_HELPER_TEST_DIR");

    /// <summary>
    /// The data/log root. Windows places it under Program Files, beside the install root;
    /// macOS keeps Application Support.
    /// </summary>
    public static string DataDir =>
        TestDir ?? (OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "CalmeMexVPN", "HelperData")
            : "/Library/Application Support/" + Label);
    /// <summary>
    /// On macOS the log lives outside the data root, so the ACL and cleanup of DataDir never touch
    /// it.
    /// </summary>
    public static string LogPath => TestDir is not null
        ? Path.Combine(TestDir, "core.log")
        : OperatingSystem.IsWindows()
            ? Path.Combine(DataDir, "core.log")
            : "/Library/Logs/CalmeMexHelper/core.log";
    public static string SocketPath => TestDir is not null
        ? Path.Combine(TestDir, "helper.sock")
        : "/var/run/" + Label + ".sock";
    public static string LaunchDaemonPlist => "/Library/LaunchDaemons/" + Label + ".plist";
}
