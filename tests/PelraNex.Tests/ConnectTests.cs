/*
 * Runs the home view model against a test backend started per test: a proxy connect with its
 * service probes, a core crash noticed while connected, a reconnect and disconnect, and a busy
 * port reported as an error. Measured prepares the shared settings and waits until every node has
 * been measured. The plain tests check SmartPick's ordering and the mapping from state-file text
 * to error messages.
 */
using Avalonia.Headless.XUnit;
using PelraNex.Models;
using PelraNex.Services;
using PelraNex.Services.Core;
using PelraNex.Services.Storage;
using PelraNex.ViewModels;

namespace PelraNex.Tests;

public class ConnectTests
{
    /// <summary>
    /// The settings are shared and static, so each test resets the port, the mode and the route
    /// before building the view model.
    /// </summary>
    private static async Task<HomeViewModel> Measured()
    {
        Loc.Instance.Language = AppLanguage.En;
        var settings = AppServices.Instance.Settings.Settings;
        (settings.MixedPort, settings.ConnectMode, settings.RouteChoice) = (TestEnv.FreePort(), ConnectMode.Proxy, null);
        var home = new HomeViewModel();
        // Four rows are the smart row plus the three sample nodes; the rows after the smart row
        // must all have a Latency before connecting.
        Assert.True(await TestEnv.WaitFor(() => home.Nodes.Count == 4 && home.Nodes.Skip(1).All(n => n.Latency != null)));
        return home;
    }

    [AvaloniaFact]
    public async Task ProxyConnectProbesCrashesAndDisconnects()
    {
        using var _ = new Backend();
        var home = await Measured();
        // The fourth row's node does not answer, so it shows the timeout text.
        Assert.Equal("Timeout", home.Nodes[3].LatencyText);
        // The badge shows the measured delay itself.
        Assert.Equal($"{home.Nodes[1].Latency!.Ms} ms", home.Nodes[1].LatencyText);
        // Kept for the probes, which must use the port the core listens on.
        var port = AppServices.Instance.Settings.Settings.MixedPort;

        await home.ToggleConnectCommand.ExecuteAsync(null);
        Assert.True(home.IsConnected, home.Error);
        Assert.Equal("Connected", home.StatusText);
        // The state file holds running: and the core's process id once it is up.
        Assert.StartsWith("running:", CoreConnection.ReadState());
        // A proxy-mode connect marks the system proxy as set by this program.
        Assert.True(AppServices.Instance.Settings.Settings.SystemProxyOwned);
        Assert.Contains("upstream: ", File.ReadAllText(CorePaths.CoreLog));

        // A null icon is enough here because only the probe runs.
        var up = new ServiceItemViewModel("t", "t", "AI", null!, AppServices.Instance.Settings.Settings.ApiBase + "profile");
        // A free port has nothing listening, so the proxy cannot reach it and the probe gives -1.
        var down = new ServiceItemViewModel("t", "t", "AI", null!, $"http://127.0.0.1:{TestEnv.FreePort()}/");
        await Task.WhenAll(HomeViewModel.ProbeAsync(up, port), HomeViewModel.ProbeAsync(down, port));
        Assert.True(up.Latency > 0);
        Assert.Equal(-1, down.Latency);

        // A core that dies while connected is a lost connection.
        var corePid = int.Parse(CoreConnection.ReadState()["running:".Length..]);
        // Killing the core from outside should be noticed as a crash.
        System.Diagnostics.Process.GetProcessById(corePid).Kill();
        Assert.True(await TestEnv.WaitFor(() => !home.IsConnected));
        Assert.Equal(Loc.T("home.core_crashed"), home.Error);
        // After the crash the system-proxy flag is cleared.
        Assert.False(AppServices.Instance.Settings.Settings.SystemProxyOwned);

        // A reconnect after a crash must work, and the second toggle disconnects normally.
        await home.ToggleConnectCommand.ExecuteAsync(null);
        Assert.True(home.IsConnected, home.Error);
        await home.ToggleConnectCommand.ExecuteAsync(null);
        Assert.False(home.IsConnected);
        // A normal stop leaves exit code 0 in the state file.
        Assert.Equal("exited:0", CoreConnection.ReadState());
        // Disconnecting clears every tile's probe result.
        Assert.All(home.Services, s => Assert.Null(s.Latency));
    }

    [AvaloniaFact]
    public async Task BusyPortIsReported()
    {
        using var _ = new Backend();
        var home = await Measured();
        // Holding the mixed port makes the core's listen fail.
        var busy = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, AppServices.Instance.Settings.Settings.MixedPort);
        busy.Start();
        try
        {
            await home.ToggleConnectCommand.ExecuteAsync(null);
            Assert.False(home.IsConnected);
            // The listen failure is shown as the localized busy-port text with the port number.
            Assert.Equal(Loc.T("core.port_busy", AppServices.Instance.Settings.Settings.MixedPort), home.Error);
        }
        finally { busy.Stop(); }
    }

    [Fact]
    public void SmartPickTakesTheFastestReachableNodeWithItsIp()
    {
        // A row with the given delay and IP; -1 marks a node that did not answer.
        NodeItemViewModel Row(string id, int ms, string? ip) => new(new ServerNode { Id = id }) { Latency = new NodeLatency(ms, ip) };
        // The smart row and the -1 row are skipped, so b at 40 ms beats a at 90 ms and comes with
        // its IP.
        var pick = HomeViewModel.SmartPick([new NodeItemViewModel(null), Row("a", 90, null), Row("b", 40, "1.1.1.1"), Row("c", -1, null)]);
        Assert.Equal(("b", "1.1.1.1"), (pick!.Value.Node.Id, pick.Value.Ip));
        // No reachable node gives null.
        Assert.Null(HomeViewModel.SmartPick([Row("c", -1, null), new NodeItemViewModel(null)]));
    }

    [Fact]
    public void StateFileErrorsMapToTheirTexts()
    {
        Loc.Instance.Language = AppLanguage.En;
        // A running state is no error.
        Assert.Null(CoreConnection.StartError("running:42", 2080));
        // An address-in-use line is mapped to the busy-port text.
        Assert.Equal(Loc.T("core.port_busy", 2080), CoreConnection.StartError("error:fatal: listen 127.0.0.1:2080: address already in use", 2080));
        // A timeout error keeps its detail after the translated prefix.
        Assert.Equal("Core start timed out: core start timed out", CoreConnection.StartError("error:core start timed out", 2080));
        Assert.Equal("Core failed to start: fatal: bad node", CoreConnection.StartError("error:fatal: bad node", 2080));
        // An empty state file is treated as a timeout.
        Assert.StartsWith("Core start timed out: ", CoreConnection.StartError("", 2080));
    }
}
