/*
 * Measures node latency by piping a JSON array of node configurations into the core executable's
 * speedtest mode and reading back a JSON array of per-config results. TestAsync builds the
 * configurations and RunAsync runs the process. TestAsync then maps each result id back to its
 * node and keeps the best delay per node, along with every raw sample.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using PelraNex.Models;
using PelraNex.Services.Storage;

namespace PelraNex.Services.Core;

public static class SpeedTester
{
    public static async Task<SpeedTestRun> TestAsync(IReadOnlyList<ServerNode> nodes, string token, IReadOnlyList<string> cfIps, CancellationToken ct = default)
    {
        var configs = new JsonArray();
        foreach (var node in nodes)
        {
            if (node.CdnEnabled && cfIps.Count > 0)
            {
                // The "@" + ip argument tags each per-address configuration, and result parsing
                // splits ids on '@' to recover the node id and the address.
                foreach (var ip in cfIps) configs.Add(JsonNode.Parse(NodeConfig.Build(node, token, ip, RouteMode.Global, [], "@" + ip)));
            }
            else configs.Add(JsonNode.Parse(NodeConfig.Build(node, token, null, RouteMode.Global, [], null)));
        }
        var output = await RunAsync(configs.ToJsonString(), ct);
        var results = new Dictionary<string, NodeLatency>();
        var samples = new List<SpeedSample>();
        // Every node starts at -1, so nodes missing from the output stay failed, and ids not in
        // this map are ignored below.
        foreach (var node in nodes) results[node.Id] = new NodeLatency(-1);
        using var doc = JsonDocument.Parse(output);
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            var key = Text(item, "id");
            var delay = item.TryGetProperty("delay", out var value) && value.TryGetInt32(out var n) ? n : -1;
            var parts = key.Split('@', 2);
            var id = parts[0];
            string? ip = parts.Length == 2 ? parts[1] : null;
            samples.Add(new SpeedSample(id, ip, delay, Text(item, "url"), Text(item, "error")));
            // Only a positive delay is stored, and only when the stored entry is not Ok or is
            // slower: samples of 120 then 80 keep 80 with its address.
            if (results.TryGetValue(id, out var old) && delay > 0 && (!old.Ok || delay < old.Ms)) results[id] = new NodeLatency(delay, ip);
        }
        return new SpeedTestRun(results, samples);
    }
    private static string Text(JsonElement item, string key) => item.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() ?? "" : "";

    private static async Task<string> RunAsync(string input, CancellationToken ct)
    {
        var info = new ProcessStartInfo(CorePaths.CoreExe) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = CorePaths.RuntimeDir };
        info.ArgumentList.Add("speedtest");
        using var p = Process.Start(info) ?? throw new InvalidOperationException(Loc.T("core.cannot_start"));
        // A cancelled test kills the core, which would otherwise go on running without its caller.
        using var kill = ct.Register(() => { try { p.Kill(entireProcessTree: true); } catch { } });
        await p.StandardInput.WriteAsync(input.AsMemory(), ct);
        // Closing stdin tells the core that the input is complete.
        p.StandardInput.Close();
        // Reading stderr concurrently keeps a full stderr pipe from blocking the core while stdout
        // is drained.
        var stderr = p.StandardError.ReadToEndAsync(ct);
        var stdout = await p.StandardOutput.ReadToEndAsync(ct);
        await p.WaitForExitAsync(ct);
        var errors = await stderr;
        // A core that failed without a result shows the last line of its stderr, rather than every
        // node showing as unreachable.
        if (p.ExitCode != 0 && string.IsNullOrWhiteSpace(stdout))
            throw new InvalidOperationException(Loc.T("core.start_failed") + errors.Trim().Split('\n')[^1]);
        // Empty output becomes "[]", so parsing yields no samples and every node keeps -1.
        return string.IsNullOrWhiteSpace(stdout) ? "[]" : stdout.Trim();
    }
}
