/*
 * Backs the invite sub-page. The constructor starts an unawaited load of invitation stats from the
 * API. The invite code and whether an inviter can still be bound come from the home view model's
 * profile. Copy commands put text on the clipboard and show a toast through the home view model.
 * Binding calls the API, refreshes the profile, then re-raises CanBindInviter. API errors land in
 * Message.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraNex.Services;
using PelraNex.Services.Api;

namespace PelraNex.ViewModels;

public sealed partial class InviteViewModel : ViewModelBase
{
    private readonly HomeViewModel _home;

    [ObservableProperty] private int _invites;
    [ObservableProperty] private int _daysEarned;
    [ObservableProperty] private int _rewardDays = 1;
    [ObservableProperty] private string _inviterCode = "";
    [ObservableProperty] private string? _message;

    /// <summary>
    /// Shows a dash when no profile is loaded, so the copy commands would then copy that dash.
    /// </summary>
    public string Code => _home.Profile?.Id ?? "—";
    public bool CanBindInviter => string.IsNullOrEmpty(_home.Profile?.InviterId);

    public InviteViewModel(HomeViewModel home)
    {
        _home = home;
        // Not awaited, so the counters keep their defaults (0, 0, 1) until the stats response
        // arrives.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var stats = await AppServices.Instance.Api.InvitationStatsAsync();
            Invites = (int)Json.Long(stats, "total_invites");
            DaysEarned = (int)Json.Long(stats, "days_earned");
            RewardDays = (int)Json.Long(stats, "reward_days", _home.Profile?.InviteRewardDays ?? 1);
        }
        catch (ApiException ex) { Message = ex.Message; }
    }

    [RelayCommand]
    private async Task CopyCodeAsync()
    {
        await Clipboard.SetTextAsync(Code);
        _home.ShowToast(Loc.T("invite.code_copied"));
    }

    [RelayCommand]
    private async Task CopyShareAsync()
    {
        await Clipboard.SetTextAsync(Loc.T("invite.share_text", Code, RewardDays));
        _home.ShowToast(Loc.T("invite.share_copied"));
    }

    [RelayCommand]
    private async Task BindInviterAsync()
    {
        // Trims the input and returns without a request when nothing is left, e.g. for "  ".
        if (InviterCode.Trim() is not { Length: > 0 } code) return;
        try
        {
            await AppServices.Instance.Api.BindInviterAsync(code);
            await _home.RefreshProfileAsync();
            // Raised after the refresh because CanBindInviter is computed from the refreshed
            // profile's InviterId and raises no change notice of its own.
            OnPropertyChanged(nameof(CanBindInviter));
            _home.ShowToast(Loc.T("invite.bound"));
        }
        catch (ApiException ex) { Message = ex.Message; }
    }

    [RelayCommand]
    private void Back()
    {
        _home.CloseSubPage();
    }
}
