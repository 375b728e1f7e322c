namespace PelraNex.Models;

/// <summary>One node of the backend's node list.</summary>
public sealed class ServerNode
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Url { get; init; } = "";
    public string Transport { get; init; } = "";
    public string? Sni { get; init; }
    public bool CdnEnabled { get; init; }
    public string? ServerPublicKey { get; init; }
    public string? ShortId { get; init; }
    public string? ClientSecret { get; init; }
}

/// <summary>A node's best delay and the CDN IP that gave it; -1 or less is unreachable.</summary>
public sealed record NodeLatency(int Ms, string? Ip = null)
{
    public bool Ok => Ms > 0;
}

/// <summary>One line of the core's speed test output.</summary>
public sealed record SpeedSample(string NodeId, string? Ip, int Delay, string Url, string Error);

public sealed record SpeedTestRun(IReadOnlyDictionary<string, NodeLatency> Results, IReadOnlyList<SpeedSample> Samples);

public sealed class Profile
{
    public string Id { get; init; } = "";
    public string? InviterId { get; init; }
    public int InviteRewardDays { get; init; } = 1;
}
