/*
 * Builds the JSON string handed to the core, with an "upstream" object describing the node and how
 * to reach it, and a "route" object choosing unlock or global mode.
 */
using System.Linq;
using System.Text.Json.Nodes;
using PelraNex.Models;
using PelraNex.Services.Storage;

namespace PelraNex.Services.Core;

/// <summary>
/// The config bundle handed to the core (upstream node JSON plus the route decision).
/// </summary>
public static class NodeConfig
{
    /// <summary>
    /// A null suffix concatenates as empty, so node "n1" stays "n1", while suffix "-b" gives
    /// "n1-b".
    /// </summary>
    public static string Build(ServerNode node, string connectionToken, string? cfIp,
                               RouteMode route, IReadOnlyList<string> unlockDomains,
                               string? nodeIdSuffix = null)
    {
        var upstream = new JsonObject
        {
            ["url"] = node.Url,
            ["token"] = connectionToken,
            ["node_id"] = node.Id + nodeIdSuffix,
            ["transport"] = node.Transport,
        };
        if (node.Sni is not null) upstream["sni"] = node.Sni;
        // The address override applies only when the node has CDN enabled and a caller supplies an
        // IP.
        if (node.CdnEnabled && cfIp is not null) upstream["ip"] = cfIp;
        if (node.Transport == "nreality")
        {
            upstream["server_public_key"] = node.ServerPublicKey;
            upstream["short_id"] = node.ShortId;
            // Without a node-specific secret, the connection token doubles as the client secret.
            upstream["client_secret"] = node.ClientSecret ?? connectionToken;
        }
        // Unlock with an empty domain list falls back to global mode.
        var routeObj = route == RouteMode.Unlock && unlockDomains.Count > 0
            ? new JsonObject
            {
                ["mode"] = "unlock",
                ["domains"] = new JsonArray(unlockDomains.Select(d => (JsonNode?)JsonValue.Create(d)).ToArray()),
            }
            : new JsonObject { ["mode"] = "global" };
        return new JsonObject { ["upstream"] = upstream, ["route"] = routeObj }.ToJsonString();
    }
}
