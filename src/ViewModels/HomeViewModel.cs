using CommunityToolkit.Mvvm.ComponentModel;
using PelraNex.Models;
using PelraNex.Services;
using PelraNex.Services.Api;

namespace PelraNex.ViewModels;

/// <summary>The window's view model: profile, sub pages and the toast.</summary>
public sealed partial class HomeViewModel : ViewModelBase
{
    [ObservableProperty] private Profile? _profile;
    [ObservableProperty] private ViewModelBase? _subPage;
    [ObservableProperty] private string? _toast;
    [ObservableProperty] private string? _error;

    private int _toastSerial;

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
}
