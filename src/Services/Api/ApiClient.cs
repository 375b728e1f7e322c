using System.Text.Json.Nodes;
using PelraNex.Models;
using PelraNex.Services.Storage;

namespace PelraNex.Services.Api;

/// <summary>An answer the user should see: the backend's message, or a network or server error.</summary>
public sealed class ApiException(string message) : Exception(message);

/// <summary>The node list with what a connect and a speed test need beside it.</summary>
public sealed record NodeList(string Token, IReadOnlyList<string> CfIps, string? UnlockDomains, IReadOnlyList<ServerNode> Nodes);

/// <summary>The backend, all JSON, at the ApiBase of the settings.</summary>
public sealed class ApiClient(SettingsStore store)
{
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

    public async Task<Profile> ProfileAsync()
    {
        var p = await SendAsync(HttpMethod.Get, "profile");
        return new Profile
        {
            Id = Json.Str(p, "id"),
            InviterId = Json.StrOrNull(p, "inviter_id"),
            InviteRewardDays = (int)Json.Long(p, "invite_reward_days", 1),
        };
    }

    public async Task<NodeList> NodesAsync()
    {
        var d = await SendAsync(HttpMethod.Get, "nodes");
        var nodes = (d["nodes"] as JsonArray ?? []).Select(n => new ServerNode
        {
            Id = Json.Str(n, "id"),
            Name = Json.Str(n, "name"),
            Url = Json.Str(n, "url"),
            Transport = Json.Str(n, "transport"),
            Sni = Json.StrOrNull(n, "sni"),
            CdnEnabled = n?["cdn_enabled"] is JsonValue c && c.TryGetValue<bool>(out var cdn) && cdn,
            ServerPublicKey = Json.StrOrNull(n, "server_public_key"),
            ShortId = Json.StrOrNull(n, "short_id"),
            ClientSecret = Json.StrOrNull(n, "client_secret"),
        }).ToList();
        var cfIps = (d["cf_ips"] as JsonArray ?? []).Select(ip => ip?.ToString() ?? "").Where(ip => ip != "").ToList();
        return new NodeList(Json.Str(d, "token"), cfIps, Json.StrOrNull(d, "unlock_domains"), nodes);
    }

    public Task<JsonNode> InvitationStatsAsync() => SendAsync(HttpMethod.Get, "invitation/stats");

    public Task<JsonNode> BindInviterAsync(string code) =>
        SendAsync(HttpMethod.Post, "invitation/bind", new JsonObject { ["code"] = code });

    public Task<JsonNode> OrdersAsync(int page, int size) => SendAsync(HttpMethod.Get, $"orders?page={page}&size={size}");

    public Task<JsonNode> CancelOrderAsync(string id) =>
        SendAsync(HttpMethod.Post, $"orders/{Uri.EscapeDataString(id)}/cancel", new JsonObject());

    private async Task<JsonNode> SendAsync(HttpMethod method, string path, JsonObject? body = null)
    {
        var baseUrl = store.Settings.ApiBase.TrimEnd('/') + "/";
        using var request = new HttpRequestMessage(method, new Uri(new Uri(baseUrl), path));
        request.Headers.UserAgent.ParseAdd(AppInfo.UserAgent);
        if (body != null) request.Content = new StringContent(body.ToJsonString(), System.Text.Encoding.UTF8, "application/json");
        HttpResponseMessage response;
        string text;
        try
        {
            response = await _http.SendAsync(request);
            text = await response.Content.ReadAsStringAsync();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            throw new ApiException(Loc.T("error.network"));
        }
        using (response)
        {
            JsonNode? json = null;
            try { json = JsonNode.Parse(text); } catch (System.Text.Json.JsonException) { }
            if (!response.IsSuccessStatusCode)
                throw new ApiException(Json.StrOrNull(json, "message") ?? Loc.T("error.server"));
            return json ?? throw new ApiException(Loc.T("error.server"));
        }
    }
}

/// <summary>Lenient reads of backend JSON: a missing or mistyped value gives the fallback.</summary>
public static class Json
{
    public static string? StrOrNull(JsonNode? node, string key) =>
        node is JsonObject o && o[key] is JsonValue v
            ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString())
            : null;

    public static string Str(JsonNode? node, string key) => StrOrNull(node, key) ?? "";

    public static long Long(JsonNode? node, string key, long fallback = 0) =>
        node is JsonObject o && o[key] is JsonValue v
            ? (v.TryGetValue<long>(out var n) ? n : long.TryParse(v.ToString(), out var p) ? p : fallback)
            : fallback;

    public static double Double(JsonNode? node, string key, double fallback = 0) =>
        node is JsonObject o && o[key] is JsonValue v
            ? (v.TryGetValue<double>(out var n) ? n
               : double.TryParse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture, out var p) ? p : fallback)
            : fallback;
}
