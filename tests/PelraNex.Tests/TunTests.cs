/*
 * Checks three things: a TUN connection made through the helper daemon, the mixed-port validation
 * in HomeViewModel, and how a detected network sets the automatic route. All three share the
 * process-wide AppServices settings and Loc language, so each sets the language or starting values
 * it relies on. Test parallelization is disabled for the assembly.
 */
using Avalonia.Headless.XUnit;
using PelraNex.Services;
using PelraNex.Services.Core;
using PelraNex.Services.Helper;
using PelraNex.Services.Storage;
using PelraNex.ViewModels;

namespace PelraNex.Tests;

public class TunTests
{
    private static ConnectRequest Request(int port) => new()
    {
        NodeJson = TestEnv.Node("https://127.0.0.1:1"), Mode = ConnectMode.Tun, MixedPort = port, DirectHosts = ["127.0.0.1"],
    };

    [Fact]
    public async Task ConnectsThroughTheHelperAndReportsItsRefusalsAndSilence()
    {
        Loc.Instance.Language = AppLanguage.En;
        var connection = new CoreConnection(AppServices.Instance.Settings);
        // No daemon has been started yet, so the connect attempt has to fail with the localized
        // "helper silent" message.
        var silent = await Assert.ThrowsAsync<CoreException>(() => connection.ConnectAsync(Request(TestEnv.FreePort())));
        Assert.Equal(Loc.T("core.helper_silent"), silent.Message);

        using var cts = new CancellationTokenSource();
        // The daemon runs in the background until cts is cancelled. The wait below gives it up to
        // 15 seconds to create its socket file before any request is sent.
        var daemon = Task.Run(() => new HelperDaemon().RunAsync(cts.Token));
        Assert.True(await TestEnv.WaitFor(() => File.Exists(HelperPaths.SocketPath)));
        try
        {
            // Port 80 is refused by the helper. Its reason text, "invalid parameters", comes after
            // the localized tun_failed prefix.
            var refused = await Assert.ThrowsAsync<CoreException>(() => connection.ConnectAsync(Request(80)));
            Assert.StartsWith(Loc.T("core.tun_failed") + "invalid parameters", refused.Message);

            await connection.ConnectAsync(Request(TestEnv.FreePort()));
            Assert.True(connection.IsConnected);
            // This asks the helper for its status directly, bypassing the connection, to confirm
            // it really is running in tun mode.
            var status = await HelperClient.RequestAsync(new HelperRequest { Cmd = "status" }, TimeSpan.FromSeconds(5));
            Assert.True(status!.Running);
            Assert.Contains("mode: tun", status.Log);

            await connection.DisconnectAsync();
            Assert.False(connection.IsConnected);
            Assert.False((await HelperClient.RequestAsync(new HelperRequest { Cmd = "status" }, TimeSpan.FromSeconds(5)))!.Running);
        }
        finally
        {
            // The daemon is cancelled and awaited so that it has stopped before the next test
            // starts.
            cts.Cancel();
            await daemon;
        }
    }

    [AvaloniaFact]
    public void PortOutsideTheRangeIsRefusedAndNotSaved()
    {
        Loc.Instance.Language = AppLanguage.En;
        var home = new HomeViewModel();
        // Starting from a known 20000 shows that a refused save leaves the stored value untouched.
        AppServices.Instance.Settings.Settings.MixedPort = 20000;
        home.PortText = "80";
        home.SavePortCommand.Execute(null);
        Assert.Equal(Loc.T("account.port_invalid"), home.PortError);
        Assert.Equal(20000, AppServices.Instance.Settings.Settings.MixedPort);
        home.PortText = "30000";
        home.SavePortCommand.Execute(null);
        Assert.Null(home.PortError);
        Assert.Equal(30000, AppServices.Instance.Settings.Settings.MixedPort);
    }

    [AvaloniaFact]
    public void DetectedNetworkDecidesTheAutoRoute()
    {
        var home = new HomeViewModel();
        var settings = AppServices.Instance.Settings.Settings;
        // An HK network where Google is reachable gives Unlock. A null detection keeps the
        // previous route. Unreachable Google gives Global and stores the network.
        home.ApplyDetected(new DetectedNetwork { Ip = "1.2.3.4", Country = "HK", Isp = "X", GoogleReachable = true });
        Assert.Equal(RouteMode.Unlock, settings.RouteAuto);
        home.ApplyDetected(null);
        Assert.Equal(RouteMode.Unlock, settings.RouteAuto);
        home.ApplyDetected(new DetectedNetwork { Ip = "1.2.3.4", Country = "HK", GoogleReachable = false });
        Assert.Equal(RouteMode.Global, settings.RouteAuto);
        Assert.Equal("HK", settings.Network!.Country);
    }
}
