namespace PelraNex.Services.Core;

using PelraNex.Services.Storage;

/// <summary>What a connect needs: a node, how it should tunnel, its port and its direct hosts.</summary>
public sealed class ConnectRequest
{
    public required string NodeJson { get; init; }
    public required ConnectMode Mode { get; init; }
    public required int MixedPort { get; init; }
    public bool AllowLan { get; init; }
    /// <summary>
    /// Defaults to empty so callers that set no direct hosts never pass null.
    /// </summary>
    public IReadOnlyCollection<string> DirectHosts { get; init; } = Array.Empty<string>();

}
