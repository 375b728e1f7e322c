using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PelraNex.Services.Helper;

/// <summary>
/// Checks what the unprivileged app asks the privileged helper to run, and brings it to the one
/// form the helper uses on the core's command line and stdin.
/// </summary>
public static partial class HelperValidation
{
    public sealed record Canonical(string NodeJson, int MixedPort, bool AllowLan, int ClashPort,
                                   string ClashSecret, IReadOnlyList<string> DirectHosts);

    /// <summary>Throws ArgumentException with a message fit to show when any value is off.</summary>
    public static Canonical Canonicalize(TunOptions tun)
    {
        JsonObject node;
        try { node = JsonNode.Parse(tun.Node) as JsonObject ?? throw new ArgumentException("node is not a JSON object"); }
        catch (System.Text.Json.JsonException) { throw new ArgumentException("node is not valid JSON"); }
        if (node["upstream"] is not JsonObject) throw new ArgumentException("node has no upstream");
        if (tun.MixedPort is < 1024 or > 65535) throw new ArgumentException($"mixed port {tun.MixedPort} out of range");
        if (tun.ClashApiPort is < 1024 or > 65535) throw new ArgumentException($"clash api port {tun.ClashApiPort} out of range");
        if (tun.MixedPort == tun.ClashApiPort) throw new ArgumentException("mixed port and clash api port are the same");
        // The secret goes to the core in an environment variable, so it is kept to plain token characters.
        if (!SecretPattern().IsMatch(tun.ClashApiSecret)) throw new ArgumentException("clash api secret is empty or has invalid characters");
        // Hosts are joined with commas for --direct, so only host name and address characters pass.
        var hosts = tun.DirectHosts.Select(h => h.Trim().ToLowerInvariant()).Distinct().ToList();
        foreach (var h in hosts)
            if (!HostPattern().IsMatch(h)) throw new ArgumentException($"direct host \"{h}\" is not a host name or address");
        // Re-serialising the parsed node puts it on one line for the core's --node-stdin.
        return new Canonical(node.ToJsonString(), tun.MixedPort, tun.AllowLan, tun.ClashApiPort, tun.ClashApiSecret, hosts);
    }

    [GeneratedRegex("^[A-Za-z0-9_-]{1,128}$")]
    private static partial Regex SecretPattern();

    [GeneratedRegex(@"^[a-z0-9]([a-z0-9.:-]{0,252}[a-z0-9])?$")]
    private static partial Regex HostPattern();
}
