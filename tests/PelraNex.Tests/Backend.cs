using System.Diagnostics;
using Avalonia;
using Avalonia.Headless;
using PelraNex.Services;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(PelraNex.Tests.Backend))]

namespace PelraNex.Tests;

/// <summary>
/// The headless app for view-model tests, and the backend stand-in (stubs/api) on a fresh copy of
/// its data, with ApiBase pointed at it.
/// </summary>
public sealed class Backend : IDisposable
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private readonly Process _server;

    public Backend()
    {
        var port = TestEnv.FreePort();
        var data = Path.Combine(Directory.CreateTempSubdirectory("api").FullName, "data.json");
        // The sample nodes point at the stand-in's own port, here the test's.
        File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "api", "data.json")).Replace(":8787", $":{port}"));
        _server = Process.Start(new ProcessStartInfo("python3")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "api", "server.py"), "--port", port.ToString(), "--data", data },
            RedirectStandardOutput = true, RedirectStandardError = true,
        })!;
        _server.StandardOutput.ReadLine(); // its start line: the port is bound
        AppServices.Instance.Settings.Settings.ApiBase = $"http://127.0.0.1:{port}/";
    }

    public void Dispose() { _server.Kill(); _server.WaitForExit(); }
}
