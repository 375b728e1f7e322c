using PelraNex.Services.Api;
using PelraNex.Services.Storage;

namespace PelraNex.Services;

/// <summary>The one settings store and backend client of the window process.</summary>
public sealed class AppServices
{
    public static AppServices Instance { get; } = new();

    public SettingsStore Settings { get; } = new();
    public ApiClient Api { get; }

    private AppServices()
    {
        Settings.Load();
        Api = new ApiClient(Settings);
    }
}
