/*
 * Tests the privileged helper: the daemon talks over a Unix socket with one JSON request and one
 * JSON response per line, refuses bad parameters, runs the core in TUN mode and stops it.
 * Validation tests check that Canonicalize compacts the node JSON and cleans the direct hosts, and
 * that it throws an ArgumentException with a message for each bad field.
 */
using System.Net.Sockets;
using System.Text.Json;
using PelraNex.Services.Helper;

namespace PelraNex.Tests;

public class HelperDaemonTests
{
    /// <summary>
    /// The mixed port varies per case; the other options are valid so that only the port decides.
    /// </summary>
    private static TunOptions Tun(int mixedPort) => new()
    {
        Node = TestEnv.Node("https://127.0.0.1:1"), MixedPort = mixedPort, ClashApiPort = TestEnv.FreePort(),
        ClashApiSecret = "s3cret", DirectHosts = ["api.example"],
    };

    [Fact]
    public async Task AnswersHelloRefusesBadParametersAndRunsTheCore()
    {
        using var cts = new CancellationTokenSource();
        // The daemon runs until the token is cancelled at the end of the test.
        var daemon = Task.Run(() => new HelperDaemon().RunAsync(cts.Token));
        // The socket file appears once the daemon listens.
        Assert.True(await TestEnv.WaitFor(() => File.Exists(HelperPaths.SocketPath)));
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        await socket.ConnectAsync(new UnixDomainSocketEndPoint(HelperPaths.SocketPath));
        using var stream = new NetworkStream(socket);
        using var reader = new StreamReader(stream);
        using var writer = new StreamWriter(stream) { AutoFlush = true };
        // Each request is a JSON line, answered by one JSON line.
        async Task<HelperResponse> Send(HelperRequest r)
        {
            await writer.WriteLineAsync(JsonSerializer.Serialize(r));
            return JsonSerializer.Deserialize<HelperResponse>((await reader.ReadLineAsync())!)!;
        }

        // hello returns the protocol version the daemon speaks.
        var hello = await Send(new() { Cmd = "hello" });
        Assert.True(hello.Ok);
        Assert.Equal(HelperPaths.ProtocolVersion, hello.Protocol);

        // Port 80 fails validation, and the error names the field.
        var bad = await Send(new() { Cmd = "start", Pid = Environment.ProcessId, Tun = Tun(80) });
        Assert.False(bad.Ok);
        Assert.StartsWith("invalid parameters: mixed port 80", bad.Error);

        var start = await Send(new() { Cmd = "start", Pid = Environment.ProcessId, Tun = Tun(TestEnv.FreePort()) });
        Assert.True(start.Ok, start.Error);
        var status = await Send(new() { Cmd = "status" });
        Assert.True(status.Running);
        // The core log shows it is ready and has taken the direct host.
        Assert.Contains("SB_PROXY_CLIENT_READY", status.Log);
        Assert.Contains("direct: api.example", status.Log);
        // The API secret reaches the core in its environment, not on the command line other users can read.
        static string Read(string file) { try { return File.ReadAllText(file); } catch (IOException) { return ""; } }
        // Scans Linux /proc for the one process whose NUL-separated command line has tun mode and
        // the test root; Single fails on none or several.
        var core = Directory.GetDirectories("/proc").Single(d => Read(d + "/cmdline") is var c && c.Contains("--mode\0tun\0") && c.Contains(TestEnv.Root));
        // The secret must not appear among the arguments but must be in the process environment.
        Assert.DoesNotContain("s3cret", Read(core + "/cmdline"));
        Assert.Contains("SB_PROXY_CLIENT_CLASH_SECRET=s3cret\0", Read(core + "/environ"));

        // After stop, status reports the core as no longer running.
        Assert.True((await Send(new() { Cmd = "stop" })).Ok);
        Assert.False((await Send(new() { Cmd = "status" })).Running);
        cts.Cancel();
        await daemon;
    }
}

public class HelperValidationTests
{
    /// <summary>
    /// A node with whitespace, and hosts with case, blanks, an IP and a duplicate, for Canonicalize
    /// to clean.
    /// </summary>
    private static TunOptions Valid() => new()
    {
        Node = "{ \"upstream\": {\n \"url\": \"https://a\" } }", MixedPort = 2080, ClashApiPort = 9090,
        ClashApiSecret = "abc", DirectHosts = [" API.Example.com ", "1.2.3.4", "api.example.com"],
    };

    [Fact]
    public void CanonicalFormIsOneLineWithCleanHosts()
    {
        // The node JSON is compacted to one line, and hosts are trimmed, lower-cased and
        // de-duplicated in their first order.
        var c = HelperValidation.Canonicalize(Valid());
        Assert.Equal("""{"upstream":{"url":"https://a"}}""", c.NodeJson);
        Assert.Equal(["api.example.com", "1.2.3.4"], c.DirectHosts);
    }

    /// <summary>
    /// Each row breaks one field: bad JSON, no upstream, a low port, the API port equal to the
    /// mixed port, a secret with a space, and a comma in a host.
    /// </summary>
    [Theory]
    [InlineData("node", "not json")]
    [InlineData("node", "{\"route\":{}}")]
    [InlineData("port", "80")]
    [InlineData("clash", "2080")]
    [InlineData("secret", "a b")]
    [InlineData("host", "a.com,b.com")]
    public void RejectsWithAReadableMessage(string field, string value)
    {
        // Starts from a valid set so only the named field is wrong.
        var t = Valid();
        switch (field)
        {
            case "node": t.Node = value; break;
            case "port": t.MixedPort = int.Parse(value); break;
            case "clash": t.ClashApiPort = int.Parse(value); break;
            case "secret": t.ClashApiSecret = value; break;
            case "host": t.DirectHosts = [value]; break;
        }
        // The message must carry text that can be shown to the user.
        var e = Assert.Throws<ArgumentException>(() => HelperValidation.Canonicalize(t));
        Assert.False(string.IsNullOrWhiteSpace(e.Message));
    }
}
