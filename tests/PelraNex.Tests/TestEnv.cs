using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PelraNex.Tests;

/// <summary>
/// Every test shares one process-wide environment (settings folder, helper folder, Console.In),
/// so the tests run one at a time against folders of their own.
/// </summary>
internal static class TestEnv
{
    public static readonly string Root = Directory.CreateTempSubdirectory("pelranex-tests").FullName;

    [ModuleInitializer]
    internal static void Init()
    {
        // AppInfo.DataDir follows the application-data folder, and the system proxy stays untouched.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("GSETTINGS_BACKEND", "memory");
        Environment.SetEnvironmentVariable("CALMEMEX_HELPER_TEST_DIR", Path.Combine(Root, "helper"));
    }

    public static int FreePort() => PelraNex.Services.Core.CoreConnection.FreePort();

    public static async Task<bool> WaitFor(Func<bool> condition, int seconds = 15)
    {
        for (var i = 0; i < seconds * 10; i++)
        {
            if (condition()) return true;
            await Task.Delay(100);
        }
        return condition();
    }

    public static string Node(string url) => $$$"""{"upstream":{"url":"{{{url}}}","node_id":"n1"},"route":{"mode":"global"}}""";
}
