using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelraNex.Services.Storage;

public enum AppLanguage { Zh, En }

/// <summary>Global sends everything through the node; Unlock only the unlock domains.</summary>
public enum RouteMode { Global, Unlock }

public enum ConnectMode { Proxy, Tun }

/// <summary>The user's own network, as seen while disconnected.</summary>
public sealed class DetectedNetwork
{
    public string Ip { get; set; } = "";
    public string Country { get; set; } = "";
    public string Isp { get; set; } = "";
    public bool GoogleReachable { get; set; }
}

public sealed class AppSettings
{
    public AppLanguage Language { get; set; } = AppLanguage.Zh;
    public ConnectMode ConnectMode { get; set; } = ConnectMode.Proxy;
    public bool AllowLan { get; set; }
    public int MixedPort { get; set; } = 17890;
    /// <summary>A setting rather than a constant, so runs and tests point it at their own backend.</summary>
    public string ApiBase { get; set; } = "http://127.0.0.1:8787/";
    /// <summary>The user's manual route; null means the detected one (RouteAuto) applies.</summary>
    public RouteMode? RouteChoice { get; set; }
    public RouteMode? RouteAuto { get; set; }
    public DetectedNetwork? Network { get; set; }
    /// <summary>Set while this program has turned the system proxy on, so a restore touches only its own.</summary>
    public bool SystemProxyOwned { get; set; }
}

/// <summary>Settings as one JSON file at AppInfo.DataDir/settings.json.</summary>
public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public AppSettings Settings { get; private set; } = new();

    private static string FilePath => Path.Combine(AppInfo.DataDir, "settings.json");

    /// <summary>A missing or broken file gives the defaults rather than failing the start.</summary>
    public void Load()
    {
        try { Settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Options) ?? new(); }
        catch { Settings = new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(AppInfo.DataDir);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Settings, Options));
    }
}
