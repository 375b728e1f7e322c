using System.Text.Json.Serialization;

namespace PelraNex.Services.Helper;

/// <summary>Wire format shared by both launch modes (JSON lines over the OS channel).</summary>
public sealed class HelperRequest
{
    [JsonPropertyName("cmd")] public string Cmd { get; set; } = "";
    /// <summary>
    /// Used as the client pid only when the transport cannot supply the peer's pid.
    /// </summary>
    [JsonPropertyName("pid")] public int Pid { get; set; }
    /// <summary>
    /// Null when the app sends an older request shape; start then fails asking for a retry.
    /// </summary>
    [JsonPropertyName("tun")] public TunOptions? Tun { get; set; }
}

/// <summary>
/// The TUN options. `node` is the complete sing-box node profile, credentials included,
/// and is never placed on a helper command line; node JSON is written to the core's stdin
/// inside the privileged child only.
/// </summary>
public sealed class TunOptions
{
    [JsonPropertyName("node")] public string Node { get; set; } = "";
    [JsonPropertyName("mixed_port")] public int MixedPort { get; set; }
    [JsonPropertyName("allow_lan")] public bool AllowLan { get; set; }
    [JsonPropertyName("clash_api_port")] public int ClashApiPort { get; set; }
    [JsonPropertyName("direct_hosts")] public List<string> DirectHosts { get; set; } = [];
    /// <summary>
    /// Passed to the core in its environment; like the node profile, it never goes on a command line.
    /// </summary>
    [JsonPropertyName("clash_api_secret")] public string ClashApiSecret { get; set; } = "";
}

public sealed class HelperResponse
{
    [JsonPropertyName("ok")] public bool Ok { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }
    [JsonPropertyName("version")] public string? Version { get; set; }
    [JsonPropertyName("protocol")] public int Protocol { get; set; }
    [JsonPropertyName("running")] public bool Running { get; set; }
    [JsonPropertyName("log")] public string? Log { get; set; }
}
