using System.Net.Http.Json;
using System.Text.Json;
using PelraNex.Services.Storage;

namespace PelraNex.Services.Core;

public static class RouteModeService
{
    /// Manual choice wins over the detected one.
    public static RouteMode Effective(AppSettings settings)
        => settings.RouteChoice ?? settings.RouteAuto.GetValueOrDefault();

    /// Domains routed through the proxy in unlock mode.
    public static readonly string[] DefaultUnlockDomains =
    [
        "openai.com", "chatgpt.com", "oaistatic.com", "oaiusercontent.com",
        "anthropic.com", "claude.ai", "claude.com", "claudeusercontent.com",
        "gemini.google.com", "aistudio.google.com", "generativelanguage.googleapis.com", "bard.google.com",
        "x.ai", "grok.com", "perplexity.ai",
        "netflix.com", "nflxvideo.net", "nflximg.com", "nflxext.com", "nflxso.net",
        "disneyplus.com", "bamgrid.com", "dssott.com", "disney-plus.net",
        "youtube.com", "googlevideo.com", "ytimg.com", "youtubei.googleapis.com", "youtube-nocookie.com", "ggpht.com",
        "primevideo.com", "aiv-cdn.net",
        "max.com", "hbomax.com",
        "spotify.com", "scdn.co",
    ];
    /// <summary>
    /// Unlock is chosen only when Google is reachable and the country is HK or MO, in any letter
    /// case; every other case, including an empty country, is global.
    /// </summary>
    public static RouteMode Decide(bool googleReachable, string country)
        => googleReachable && country.ToUpperInvariant() is "HK" or "MO"
            ? RouteMode.Unlock
            : RouteMode.Global;

    /// <summary>Direct detection of the user's own network, no core needed: public IP and country, plus
    /// whether Google is reachable. Never throws, returns null when IP and country cannot be determined.</summary>
    public static async Task<DetectedNetwork?> DetectAsync(CancellationToken ct = default)
    {
        // The system proxy is bypassed so the detected IP is the user's own line. Connecting is
        // capped at 4 s and each whole request at 5 s.
        using var http = new HttpClient(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(4) })
                                     { Timeout = TimeSpan.FromSeconds(5) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd(AppInfo.UserAgent);

        // Both probes start before the trace request, so all three run at once and the total wait
        // is roughly the slowest one.
        var google = GoogleReachableAsync(http, ct);
        var info = IpInfoAsync(http, ct);
        var ip = ""; var country = "";
        // Cloudflare trace as primary.
        try { (ip, country) = ParseTrace(await http.GetStringAsync("https://www.cloudflare.com/cdn-cgi/trace", ct)); } catch { }
        // Fall back to ipinfo.io.
        var (ipinfoIp, ipinfoCountry, isp) = await info;
        // Both values come from a single source. If the trace gives only one of them, both are
        // taken from ipinfo.
        if (ip == "" || country == "") { ip = ipinfoIp; country = ipinfoCountry; }
        // When neither source yields both an IP and a country, the result is null rather than a
        // partial value.
        if (ip == "" || country == "") return null;
        return new DetectedNetwork { Ip = ip, Country = country, Isp = isp, GoogleReachable = await google };
    }

    /// IP, country and ISP in one request; empty strings on failure.
    private static async Task<(string Ip, string Country, string Isp)> IpInfoAsync(HttpClient http, CancellationToken ct)
    {
        try
        {
            using var d = await http.GetFromJsonAsync<JsonDocument>("https://ipinfo.io/json", ct);
            var root = d!.RootElement;
            // A missing or non-string property reads as an empty string.
            string S(string name) => root.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() ?? "" : "";
            return (S("ip"), S("country").ToUpperInvariant(), S("org"));
        }
        catch { return ("", "", ""); }
    }
    private static async Task<bool> GoogleReachableAsync(HttpClient http, CancellationToken ct)
    {
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Google reachability gets its own 3 s limit, shorter than the client's 5 s, and still
            // honours the caller's token.
            cts.CancelAfter(TimeSpan.FromSeconds(3));
            using var r = await http.GetAsync("https://www.google.com/generate_204", cts.Token);
            // Only a 204 counts as reachable; a redirect or portal page that returns 200 counts as
            // unreachable.
            return r.StatusCode == System.Net.HttpStatusCode.NoContent;
        }
        catch { return false; }
    }

    /// Cloudflare trace body to ip and country; fields are `key=value` lines.
    public static (string Ip, string Country) ParseTrace(string body)
    {
        var ip = ""; var country = "";
        foreach (var line in body.Split('\n'))
        {
            var eq = line.IndexOf('=');
            // Lines with no '=' or a leading '=' are skipped. Splitting only at the first '='
            // keeps any later '=' in the value.
            if (eq <= 0) continue;
            var key = line[..eq].Trim(); var val = line[(eq + 1)..].Trim();
            if (key == "ip") ip = val;
            else if (key == "loc") country = val.ToUpperInvariant();
        }
        return (ip, country);
    }

    /// The unlock set: from a JSON array of domain suffixes when it parses to something,
    /// otherwise the preset.
    public static IReadOnlyList<string> ParseUnlockDomains(string? raw)
    {
        // An empty, whitespace-only or null input returns the preset list.
        if (string.IsNullOrWhiteSpace(raw)) return DefaultUnlockDomains;
        try
        {
            // Entries that are not strings are dropped, and so are strings that are empty after
            // trimming; for example, ["a.com", 1, " "] gives ["a.com"].
            var parsed = (JsonSerializer.Deserialize<List<JsonElement>>(raw) ?? [])
                .Where(e => e.ValueKind == JsonValueKind.String).Select(e => e.GetString()!.Trim()).Where(d => d != "").ToList();
            // JSON that parses but leaves nothing usable also falls back to the preset.
            return parsed.Count > 0 ? parsed : DefaultUnlockDomains;
        }
        catch (JsonException) { return DefaultUnlockDomains; }
    }
}
