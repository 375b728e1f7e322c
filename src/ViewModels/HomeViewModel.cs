using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraNex.Models;
using PelraNex.Services;
using PelraNex.Services.Api;
using PelraNex.Services.Storage;

namespace PelraNex.ViewModels;

/// <summary>The window's view model: tabs, profile, service tiles, sub pages and the toast.</summary>
public sealed partial class HomeViewModel : ViewModelBase
{
    [ObservableProperty] private Profile? _profile;
    [ObservableProperty] private ViewModelBase? _subPage;
    [ObservableProperty] private string? _toast;
    [ObservableProperty] private string? _error;
    [ObservableProperty] private bool _isHomeTab = true;

    public ObservableCollection<ServiceItemViewModel> Services { get; } = new();

    private int _toastSerial;

    public HomeViewModel()
    {
        // The icons are blank placeholders until the service art is supplied.
        foreach (var (key, name, category, url) in new[]
        {
            ("chatgpt", "ChatGPT", "AI", "https://chatgpt.com/"),
            ("claude", "Claude", "AI", "https://claude.ai/"),
            ("gemini", "Gemini", "AI", "https://gemini.google.com/"),
            ("netflix", "Netflix", "home.streaming", "https://www.netflix.com/"),
            ("disney", "Disney+", "home.streaming", "https://www.disneyplus.com/"),
            ("youtube", "YouTube", "home.streaming", "https://www.youtube.com/"),
        })
            Services.Add(new ServiceItemViewModel(key, name, category, BlankIcon(), url));
        Loc.Instance.LanguageChanged += (_, _) =>
        {
            foreach (var s in Services) s.Refresh();
        };
        _ = RefreshProfileAsync();
    }

    private static Bitmap BlankIcon() =>
        new WriteableBitmap(new PixelSize(34, 34), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);

    public async Task RefreshProfileAsync()
    {
        try { Profile = await AppServices.Instance.Api.ProfileAsync(); }
        catch (ApiException ex) { Error = ex.Message; }
    }

    /// <summary>Shows the text for two seconds; a newer toast restarts the time.</summary>
    public void ShowToast(string text)
    {
        Toast = text;
        var serial = ++_toastSerial;
        _ = Task.Delay(2000).ContinueWith(_ => { if (serial == _toastSerial) Toast = null; },
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void CloseSubPage() => SubPage = null;

    [RelayCommand]
    private void ShowTab(bool home) => IsHomeTab = home;

    [RelayCommand]
    private void OpenInvite() => SubPage = new InviteViewModel(this);

    [RelayCommand]
    private void OpenOrders() => SubPage = new OrdersViewModel(this);

    /// <summary>Flips Chinese and English and keeps the choice for the next start.</summary>
    [RelayCommand]
    private void ToggleLanguage()
    {
        var store = AppServices.Instance.Settings;
        store.Settings.Language = Loc.Instance.Language == AppLanguage.En ? AppLanguage.Zh : AppLanguage.En;
        store.Save();
        Loc.Instance.Language = store.Settings.Language;
    }
}
