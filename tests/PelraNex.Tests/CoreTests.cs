/*
 * Tests the core-side parts without the window: the core host run in-process with its node on
 * stdin and its state and stop files in a temporary runtime folder, the speed tester against a
 * local listener, the node config JSON, the route rules, and the process watch. Start returns the
 * host's run task together with its folder, and State reads the state file, giving an empty string
 * while it is missing.
 */
using System.Diagnostics;
using PelraNex.Models;
using PelraNex.Services.Core;
using PelraNex.Services.Storage;

namespace PelraNex.Tests;

public class CoreHostTests
{
    /// <summary>
    /// The runtime folder is returned so a test can read the state file and write the stop file.
    /// </summary>
    private static (Task<int> Run, string Runtime) Start(string nodeJson)
    {
        var runtime = Directory.CreateTempSubdirectory("host").FullName;
        // The node JSON is given on stdin as one line, just as the host reads it.
        Console.SetIn(new StringReader(nodeJson + "\n"));
        // The parent pid is this test process, so the host outlives nothing but the test.
        string[] args = ["--core", CorePaths.CoreExe, "--parent-pid", Environment.ProcessId.ToString(),
            "--log", Path.Combine(runtime, "core.log"), "--runtime", runtime,
            "--listen", $"127.0.0.1:{TestEnv.FreePort()}", "--restore-proxy"];
        // CoreHost.Run blocks until the core ends, so it runs on the thread pool.
        var run = Task.Run(() => CoreHost.Run(args));
        return (run, runtime);
    }

    private static string State(string runtime) =>
        File.Exists(Path.Combine(runtime, "state")) ? File.ReadAllText(Path.Combine(runtime, "state")) : "";

    [Fact]
    public async Task ReadyCoreRunsUntilTheStopFile()
    {
        // Port 1 serves nothing, yet the core still reaches the running state.
        var (run, runtime) = Start(TestEnv.Node("https://127.0.0.1:1"));
        Assert.True(await TestEnv.WaitFor(() => State(runtime).StartsWith("running:")));
        // An empty stop file asks the host to end the core.
        File.WriteAllText(Path.Combine(runtime, "stop"), "");
        Assert.Equal(0, await run);
        Assert.Equal("exited:0", State(runtime));
        // The host deletes the stop file once it has acted on it.
        Assert.False(File.Exists(Path.Combine(runtime, "stop")));
    }

    [Fact]
    public async Task EarlyExitReportsTheFatalLine()
    {
        // A node without an upstream url makes the core quit early, and its fatal line becomes the
        // error.
        var (run, runtime) = Start("""{"upstream":{}}""");
        Assert.Equal(1, await run);
        Assert.Equal("error:fatal: node config has no upstream url", State(runtime));
    }

    [Fact]
    public async Task MissingConfigIsAnError()
    {
        // Empty stdin gives the missing-config error and exit code 1.
        var (run, runtime) = Start("");
        Assert.Equal(1, await run);
        Assert.Equal("error:missing node config", State(runtime));
    }
}

/// <summary>
/// Delay tests against a loopback listener, an unresolvable CDN host and a closed port.
/// </summary>
public class SpeedTesterTests
{
    [Fact]
    public async Task KeepsTheBestDelayAndIpOfEachNode()
    {
        // Port 0 lets the system pick a free port, which is read back after Start.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            // The CDN node's host cannot be resolved, so it can only be reached through the given
            // IPs.
            ServerNode[] nodes =
            [
                new() { Id = "direct", Url = $"https://127.0.0.1:{port}", Transport = "ws" },
                new() { Id = "cdn", Url = $"https://cdn.invalid:{port}", Transport = "ws", CdnEnabled = true },
                new() { Id = "dead", Url = $"https://127.0.0.1:{TestEnv.FreePort()}", Transport = "ws" },
            ];
            var run = await SpeedTester.TestAsync(nodes, "tok", ["127.0.0.3", "127.0.0.1"]);
            Assert.True(run.Results["direct"].Ok);
            // A direct node has no IP, since only CDN nodes are tried by IP.
            Assert.Null(run.Results["direct"].Ip);
            // The CDN node keeps the delay and IP of the address that answered.
            Assert.Equal(new NodeLatency(run.Results["cdn"].Ms, "127.0.0.1"), run.Results["cdn"]);
            Assert.False(run.Results["dead"].Ok);
            // The CDN node is tried once per IP, and the failed IP stays among the samples.
            Assert.Contains(run.Samples, s => s.NodeId == "cdn" && s.Ip == "127.0.0.3" && s.Delay == -1);
            // One sample each for direct and dead plus two for the CDN node gives four.
            Assert.Equal(4, run.Samples.Count);
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task NoNodesGiveNoResults()
    {
        // An empty node list gives empty results and samples without error.
        var run = await SpeedTester.TestAsync([], "tok", []);
        Assert.Empty(run.Results);
        Assert.Empty(run.Samples);
    }
}

public class NodeConfigTests
{
    /// <summary>
    /// A non-CDN node with a key and short id, used to check the secret fields.
    /// </summary>
    private static readonly ServerNode Reality = new()
    {
        Id = "7", Url = "https://a.example:443", Transport = "nreality", Sni = "sni.example",
        ServerPublicKey = "pk", ShortId = "sid", CdnEnabled = false,
    };

    [Fact]
    public void RealityNodeTakesTheTokenAsSecretAndNoCdnIp()
    {
        // The IP is passed but ignored because the node is not a CDN node.
        var json = System.Text.Json.Nodes.JsonNode.Parse(NodeConfig.Build(Reality, "tok", "1.2.3.4", RouteMode.Global, []))!;
        var up = json["upstream"]!;
        Assert.Equal("tok", (string?)up["client_secret"]);
        Assert.Equal("pk", (string?)up["server_public_key"]);
        // No ip key is written for a non-CDN node.
        Assert.Null(up["ip"]);
        Assert.Equal("global", (string?)json["route"]!["mode"]);
    }

    [Fact]
    public void UnlockRouteCarriesItsDomainsAndFallsBackToGlobalWhenEmpty()
    {
        var cdn = new ServerNode { Id = "c", Url = "https://c", Transport = "ws", CdnEnabled = true };
        var json = System.Text.Json.Nodes.JsonNode.Parse(NodeConfig.Build(cdn, "t", "9.9.9.9", RouteMode.Unlock, ["a.com"], "@9.9.9.9"))!;
        Assert.Equal("9.9.9.9", (string?)json["upstream"]!["ip"]);
        Assert.Equal("c@9.9.9.9", (string?)json["upstream"]!["node_id"]);
        Assert.Equal("""["a.com"]""", json["route"]!["domains"]!.ToJsonString());
        // Unlock with an empty domain list falls back to the global route.
        Assert.Contains("\"global\"", NodeConfig.Build(cdn, "t", null, RouteMode.Unlock, []));
    }
}

public class RouteModeServiceTests
{
    [Fact]
    public void DecideUnlocksOnlyHongKongAndMacauWithGoogle()
    {
        // Both the country code's case and the Google result matter; only the shown codes with
        // Google reachable give Unlock.
        Assert.Equal(RouteMode.Unlock, RouteModeService.Decide(true, "hk"));
        Assert.Equal(RouteMode.Unlock, RouteModeService.Decide(true, "MO"));
        Assert.Equal(RouteMode.Global, RouteModeService.Decide(false, "HK"));
        Assert.Equal(RouteMode.Global, RouteModeService.Decide(true, "TW"));
    }

    [Fact]
    public void ParseTraceReadsIpAndCountry()
    {
        // Lines without an equals sign or with an empty key are skipped, and loc is returned
        // upper-case.
        Assert.Equal(("1.2.3.4", "HK"), RouteModeService.ParseTrace("fl=1\nip=1.2.3.4\n=x\nloc=hk\nnoeq\n"));
    }

    [Fact]
    public void ParseUnlockDomainsFallsBackToThePreset()
    {
        // Only non-blank strings are kept; numbers and blanks are dropped.
        Assert.Equal(["a.com"], RouteModeService.ParseUnlockDomains("""["a.com", 1, " "]"""));
        // Invalid JSON, an empty array and null all return the same preset instance.
        Assert.Same(RouteModeService.DefaultUnlockDomains, RouteModeService.ParseUnlockDomains("not json"));
        Assert.Same(RouteModeService.DefaultUnlockDomains, RouteModeService.ParseUnlockDomains("[]"));
        Assert.Same(RouteModeService.DefaultUnlockDomains, RouteModeService.ParseUnlockDomains(null));
    }

    [Fact]
    public void EffectivePrefersTheManualChoice()
    {
        // A manual choice wins over the detected route; with neither set the route is Global.
        Assert.Equal(RouteMode.Global, RouteModeService.Effective(new AppSettings { RouteChoice = RouteMode.Global, RouteAuto = RouteMode.Unlock }));
        Assert.Equal(RouteMode.Unlock, RouteModeService.Effective(new AppSettings { RouteAuto = RouteMode.Unlock }));
        Assert.Equal(RouteMode.Global, RouteModeService.Effective(new AppSettings()));
    }
}

public class ProcessWatchTests
{
    [Fact]
    public void EndedProcessIsNotAlive()
    {
        // A short-lived process, so the watch can be checked before and after it ends.
        using var p = Process.Start("sleep", "0.3");
        var watch = PelraNex.Services.Platform.ProcessWatch.Capture(p.Id);
        Assert.NotNull(watch);
        Assert.True(watch.Value.IsAlive());
        p.WaitForExit();
        Assert.False(watch.Value.IsAlive());
        // Once the process has ended, Capture finds nothing to watch.
        Assert.Null(PelraNex.Services.Platform.ProcessWatch.Capture(p.Id));
    }
}
