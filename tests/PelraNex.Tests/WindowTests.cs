/*
 * Drives the view models and the headless MainWindow against a Backend instance that each test
 * creates and disposes through using. The tests cover invite loading and binding, listing and
 * cancelling orders, window texts that follow the view model and the language, and the API error
 * messages. Every test runs on the Avalonia headless dispatcher. Shared settings carry over
 * between tests, which is why each test sets the language it needs.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using PelraNex.Services;
using PelraNex.Services.Api;
using PelraNex.Services.Storage;
using PelraNex.ViewModels;
using PelraNex.Views;

namespace PelraNex.Tests;

public class WindowTests
{
    /// <summary>
    /// Switches to Chinese and waits up to 15 seconds for the profile to load, so every test starts
    /// from a populated HomeViewModel.
    /// </summary>
    private static async Task<HomeViewModel> Home()
    {
        Loc.Instance.Language = AppLanguage.Zh;
        var home = new HomeViewModel();
        Assert.True(await TestEnv.WaitFor(() => home.Profile != null));
        return home;
    }

    [AvaloniaFact]
    public async Task InviteLoadsBindsAndCopies()
    {
        using var _ = new Backend();
        var home = await Home();
        var invite = new InviteViewModel(home);
        // Invite data loads asynchronously, so the test polls until the count arrives before
        // checking the other fields.
        Assert.True(await TestEnv.WaitFor(() => invite.Invites == 2));
        Assert.Equal((6, 3, "100231"), (invite.DaysEarned, invite.RewardDays, invite.Code));

        // An empty inviter code produces no message.
        await invite.BindInviterCommand.ExecuteAsync(null);
        Assert.Null(invite.Message);
        // Binding the user's own code brings back the server's rejection text.
        invite.InviterCode = "100231";
        await invite.BindInviterCommand.ExecuteAsync(null);
        Assert.Equal("invalid invite code", invite.Message);
        // A code with surrounding spaces is accepted, and afterwards binding is no longer offered.
        invite.InviterCode = " 100234 ";
        await invite.BindInviterCommand.ExecuteAsync(null);
        Assert.False(invite.CanBindInviter);

        await invite.CopyShareCommand.ExecuteAsync(null);
        Assert.Equal(Loc.T("invite.share_copied"), home.Toast);
    }

    [AvaloniaFact]
    public async Task OrdersLoadCancelAndReloadOnLanguage()
    {
        using var _ = new Backend();
        var home = await Home();
        home.OpenOrdersCommand.Execute(null);
        var orders = (OrdersViewModel)home.SubPage!;
        // Orders arrive asynchronously. The first one is the pending order.
        Assert.True(await TestEnv.WaitFor(() => orders.Orders.Count == 3));
        var pending = orders.Orders[0];
        Assert.Equal(("Pro Monthly", "9.9 USD", true), (pending.Package, pending.Amount, pending.Pending));
        Assert.Equal("Pro Yearly", orders.Orders[1].Package);

        await orders.CancelCommand.ExecuteAsync(pending);
        Assert.Equal(Loc.T("orders.cancelled"), orders.Orders[0].Status);
        // The second order is not pending, so the server's refusal shows up in Message.
        await orders.CancelCommand.ExecuteAsync(orders.Orders[1]);
        Assert.Equal("only a pending order can be cancelled", orders.Message);

        // Switching from Chinese to English reloads the orders, so the cancelled status comes back
        // in English.
        home.ToggleLanguageCommand.Execute(null);
        Assert.True(await TestEnv.WaitFor(() => orders.Orders.Count == 3 && orders.Orders[0].Status == "Cancelled"));
        orders.BackCommand.Execute(null);
        Assert.Null(home.SubPage);
    }

    [AvaloniaFact]
    public async Task TilesAndTextsFollowTheViewModelAndTheLanguage()
    {
        using var _ = new Backend();
        var home = await Home();
        var window = new MainWindow { DataContext = home };
        window.Show();
        // The visible TextBlock texts are collected again on every call, so each assertion sees
        // the current layout.
        string[] Texts() => window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text ?? "").ToArray();
        Assert.Contains("ChatGPT", Texts());
        Assert.Contains("待連線", Texts());
        Assert.Contains("首頁", Texts());

        // The latency is changed before the language toggle. UpdateLayout then refreshes the bound
        // texts before they are read.
        home.Services[0].Latency = 800;
        home.ToggleLanguageCommand.Execute(null);
        window.UpdateLayout();
        Assert.Contains("800 ms", Texts());
        Assert.Contains("Locked", Texts());
        Assert.Contains("Home", Texts());
        // A fresh store read back from disk shows that the language toggle was saved.
        var saved = new SettingsStore();
        saved.Load();
        Assert.Equal(AppLanguage.En, saved.Settings.Language);
    }

    [AvaloniaFact]
    public async Task ApiErrorsCarryTheServersMessageOrTheNetworkError()
    {
        Loc.Instance.Language = AppLanguage.En;
        // The Backend lives only for the first call. After that the API base points at a free port
        // with nothing listening.
        using (new Backend())
        {
            var e = await Assert.ThrowsAsync<ApiException>(() => AppServices.Instance.Api.CancelOrderAsync("nope"));
            Assert.Equal("order not found", e.Message);
        }
        AppServices.Instance.Settings.Settings.ApiBase = $"http://127.0.0.1:{TestEnv.FreePort()}/";
        var down = await Assert.ThrowsAsync<ApiException>(() => AppServices.Instance.Api.ProfileAsync());
        Assert.Equal(Loc.T("error.network"), down.Message);
    }
}
