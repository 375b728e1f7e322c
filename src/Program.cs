using System.Runtime.InteropServices;
using Avalonia;
using PelraNex.Services.Core;
using PelraNex.Services.Helper;

namespace PelraNex;

/// <summary>
/// One executable, three modes: the window, the core host that owns the proxy core in proxy mode,
/// and the privileged TUN helper.
/// </summary>
public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--core-host") return CoreHost.Run(args[1..]);
        if (args.Length > 0 && args[0] == "--helper") return RunHelper();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        return 0;
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();

    /// <summary>SIGTERM and Ctrl+C cancel the daemon, which then stops its core and restores DNS.</summary>
    private static int RunHelper()
    {
        using var cts = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; cts.Cancel(); });
        try { new HelperDaemon().RunAsync(cts.Token).GetAwaiter().GetResult(); }
        catch (OperationCanceledException) { }
        return 0;
    }
}
