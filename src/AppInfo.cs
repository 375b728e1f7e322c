using System.Security.Cryptography;

namespace PelraNex;

/// <summary>Where the user's data lives and who this build is.</summary>
public static class AppInfo
{
    /// <summary>Read on every call, so a changed application-data folder (as tests set it) is followed.</summary>
    public static string DataDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "PelraNex");

    public static string Version =>
        typeof(AppInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public static string UserAgent => $"PelraNex/{Version}";

    /// <summary>
    /// The version plus a mark of the core file, so a helper and an app of different builds can
    /// tell even when their version numbers match.
    /// </summary>
    public static string BuildId(string coreExe)
    {
        string mark;
        try
        {
            using var file = File.OpenRead(coreExe);
            mark = Convert.ToHexString(SHA256.HashData(file))[..12].ToLowerInvariant();
        }
        catch { mark = "nocore"; }
        return $"{Version}+{mark}";
    }
}
