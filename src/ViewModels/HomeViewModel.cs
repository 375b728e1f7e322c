/*
 * Drives the main window: the constructor starts the profile fetch, the node load with its speed
 * test, and network detection side by side, and each reports failures through Error. ConnectAsync
 * waits for the speed-test task stored by LoadNodesAsync, picks a node, builds its config with the
 * route from RouteModeService and hands it to Connection, then probes every service tile through
 * the local mixed port. All settings live in the shared AppServices store, and every setter here
 * saves at once. Language changes and core crashes re-raise the texts and reset the tiles that
 * depend on them.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraNex.Models;
using PelraNex.Services;
using PelraNex.Services.Api;
using PelraNex.Services.Core;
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
    /// <summary>
    /// Both IsConnected and IsBusy feed StatusText, so changing either one re-raises it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private bool _isConnected;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private bool _isBusy;

    public ObservableCollection<ServiceItemViewModel> Services { get; } = new();
    public ObservableCollection<NodeItemViewModel> Nodes { get; } = new();

    /// <summary>
    /// Built from the shared settings store, so it reads the same AppSettings this view model
    /// edits.
    /// </summary>
    public CoreConnection Connection { get; } = new(AppServices.Instance.Settings);

    /// <summary>
    /// Filled from the saved port when the view model is built; edits reach the settings only
    /// through SavePort.
    /// </summary>
    [ObservableProperty] private string _portText = Settings.MixedPort.ToString();
    [ObservableProperty] private string? _portError;

    /// <summary>
    /// Stays null until a fetch succeeds, and ConnectAsync refuses to connect without it.
    /// </summary>
    private NodeList? _nodeList;
    /// <summary>
    /// Kept so a connect started during the test waits for the same run rather than starting
    /// another.
    /// </summary>
    private Task? _speedTest;

    /// <summary>
    /// Counts toasts, so a pending clear can tell whether a newer toast has replaced its own.
    /// </summary>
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
        // Localized texts are computed properties, so a language switch must re-raise each of them
        // and every row's texts.
        Loc.Instance.LanguageChanged += (_, _) =>
        {
            foreach (var s in Services) s.Refresh();
            foreach (var n in Nodes) n.Refresh();
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(RouteText));
            OnPropertyChanged(nameof(NetworkText));
        };
        // Crashed can fire off the UI thread, so the state change is posted to the dispatcher.
        Connection.Crashed += () => Dispatcher.UIThread.Post(() =>
        {
            IsConnected = false;
            Error = Loc.T("home.core_crashed");
            // Tile latencies measured through the dead proxy no longer hold.
            foreach (var s in Services) s.Latency = null;
        });
        // Started without awaiting; each call catches its own API errors into Error.
        _ = RefreshProfileAsync();
        _ = LoadNodesAsync();
        _ = DetectAsync();
    }

    /// <summary>
    /// IsConnected flips only after the connect or disconnect finishes, so busy-while-disconnected
    /// means connecting and busy-while-connected means disconnecting.
    /// </summary>
    public string StatusText => Loc.T((IsConnected, IsBusy) switch
    {
        (false, false) => "home.disconnected",
        (false, true) => "home.connecting",
        (true, false) => "home.connected",
        (true, true) => "home.disconnecting",
    });

    /// <summary>The node list, then a speed test for its badges.</summary>
    public async Task LoadNodesAsync()
    {
        // On an API error the old rows stay and no speed test runs.
        try { _nodeList = await AppServices.Instance.Api.NodesAsync(); }
        catch (ApiException ex) { Error = ex.Message; return; }
        Nodes.Clear();
        // The smart-match row comes first and is selected, so reloading the list resets the choice
        // to automatic.
        Nodes.Add(new NodeItemViewModel(null) { IsSelected = true });
        foreach (var n in _nodeList.Nodes) Nodes.Add(new NodeItemViewModel(n));
        // An empty list still shows the smart row but skips the speed test.
        if (_nodeList.Nodes.Count == 0) { Error = Loc.T("home.no_nodes"); return; }
        // The task is stored before it is awaited, so ConnectAsync can await the same run.
        _speedTest = SpeedTestAsync(_nodeList);
        await _speedTest;
    }

    private async Task SpeedTestAsync(NodeList list)
    {
        try
        {
            // Results are keyed by node Id; a row with no entry keeps a null Latency.
            var run = await SpeedTester.TestAsync(list.Nodes, list.Token, list.CfIps);
            foreach (var row in Nodes)
                if (row.Node != null && run.Results.TryGetValue(row.Node.Id, out var l)) row.Latency = l;
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or System.Text.Json.JsonException)
        {
            Error = ex.Message;
        }
    }

    [RelayCommand]
    private void SelectNode(NodeItemViewModel row)
    {
        // Selection is by reference, leaving exactly the clicked row selected.
        foreach (var n in Nodes) n.IsSelected = n == row;
    }

    /// <summary>The fastest reachable node and the IP that gave its time; null when none answered.</summary>
    internal static (ServerNode Node, string? Ip)? SmartPick(IEnumerable<NodeItemViewModel> rows) =>
        rows.Where(r => r.Node != null && r.Latency is { Ok: true })
            .OrderBy(r => r.Latency!.Ms)
            .Select(r => ((ServerNode Node, string? Ip)?)(r.Node!, r.Latency!.Ip))
            .FirstOrDefault();

    [RelayCommand]
    private async Task ToggleConnectAsync()
    {
        // A second click while work is running is ignored.
        if (IsBusy) return;
        IsBusy = true;
        Error = null;
        try
        {
            if (IsConnected)
            {
                // IsConnected is cleared only after DisconnectAsync returns; a CoreException
                // leaves it true and sets Error.
                await Connection.DisconnectAsync();
                IsConnected = false;
                foreach (var s in Services) s.Latency = null;
            }
            else await ConnectAsync();
        }
        catch (CoreException ex) { Error = ex.Message; }
        finally { IsBusy = false; }
    }

    private async Task ConnectAsync()
    {
        // Catches both a missing list and an empty one, and binds the list for its token and
        // unlock domains.
        if (_nodeList is not { Nodes.Count: > 0 } list) { Error = Loc.T("home.no_nodes"); return; }
        // Without waiting, SmartPick and the row's Latency would still be null and no node could
        // be picked.
        if (_speedTest != null) await _speedTest;
        // The smart row starts selected and SelectNode keeps one row selected, so a selected row
        // exists once the list has loaded.
        var row = Nodes.First(n => n.IsSelected);
        // A manual row takes its own node with the IP of its best time, which is null for an
        // unmeasured or non-CDN node.
        var pick = row.Node == null ? SmartPick(Nodes) : (row.Node, row.Latency?.Ip);
        // SmartPick gives null when no node answered the speed test.
        if (pick is not { } chosen) { Error = Loc.T("home.no_available_node"); return; }
        // Read once, so the config, the request and the probes all use the same port and mode.
        var settings = Settings;
        // The manual route wins over the detected one; bad or empty unlock domains fall back to
        // the preset list.
        var json = NodeConfig.Build(chosen.Node, list.Token, chosen.Ip, RouteModeService.Effective(settings),
            RouteModeService.ParseUnlockDomains(list.UnlockDomains));
        await Connection.ConnectAsync(new ConnectRequest
        {
            NodeJson = json,
            Mode = settings.ConnectMode,
            MixedPort = settings.MixedPort,
            AllowLan = settings.AllowLan,
            // The backend stays reachable outside the tunnel.
            DirectHosts = [new Uri(settings.ApiBase).Host],
        });
        // Set only when ConnectAsync returned without throwing.
        IsConnected = true;
        // The probes are not awaited; each writes its own tile's Latency as it finishes.
        foreach (var s in Services) _ = ProbeAsync(s, settings.MixedPort);
    }

    /// <summary>
    /// A GET of the service's ProbeUrl through the local proxy port: its milliseconds, or -1 when no
    /// answer came or the proxy could not reach it (a 5xx).
    /// </summary>
    internal static async Task ProbeAsync(ServiceItemViewModel service, int port)
    {
        // 0 marks a tile as being probed until a result replaces it.
        service.Latency = 0;
        // A fresh client per probe, routed through the local mixed port, so the time includes the
        // tunnel.
        using var http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{port}"), UseProxy = true })
        { Timeout = TimeSpan.FromSeconds(8) };
        var watch = Stopwatch.StartNew();
        try
        {
            // ResponseHeadersRead stops the clock at the headers without reading the body.
            using var response = await http.GetAsync(service.ProbeUrl, HttpCompletionOption.ResponseHeadersRead);
            // Math.Max keeps a sub-millisecond answer from showing as 0, the in-progress value: 0
            // ms gives 1, and a 503 gives -1.
            service.Latency = (int)response.StatusCode < 500 ? Math.Max(1, (int)watch.ElapsedMilliseconds) : -1;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { service.Latency = -1; }
    }

    /// <summary>
    /// A transparent 34 by 34 bitmap at 96 DPI.
    /// </summary>
    private static Bitmap BlankIcon() =>
        new WriteableBitmap(new PixelSize(34, 34), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);

    public async Task RefreshProfileAsync()
    {
        // A failure keeps the previous Profile.
        try { Profile = await AppServices.Instance.Api.ProfileAsync(); }
        catch (ApiException ex) { Error = ex.Message; }
    }

    /// <summary>Shows the text for two seconds; a newer toast restarts the time.</summary>
    public void ShowToast(string text)
    {
        // The text shows at once, and only the delayed clear checks the serial.
        Toast = text;
        // Toast A at 0 s takes serial 1 and toast B at 1.5 s takes serial 2; A's clear at 2 s sees
        // 2, not 1, and leaves B, which clears at 3.5 s.
        var serial = ++_toastSerial;
        // The continuation runs on the caller's synchronization context, so Toast is cleared on
        // the UI thread; this needs a caller that has such a context.
        _ = Task.Delay(2000).ContinueWith(_ => { if (serial == _toastSerial) Toast = null; },
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Clearing SubPage returns the window to the tabs.
    /// </summary>
    public void CloseSubPage() => SubPage = null;

    /// <summary>
    /// True shows the home tab, false the other tab.
    /// </summary>
    [RelayCommand]
    private void ShowTab(bool home) => IsHomeTab = home;

    /// <summary>
    /// Each open builds a new page that keeps this view model as its parent.
    /// </summary>
    [RelayCommand]
    private void OpenInvite() => SubPage = new InviteViewModel(this);

    /// <summary>
    /// Each open builds a new page that keeps this view model as its parent.
    /// </summary>
    [RelayCommand]
    private void OpenOrders() => SubPage = new OrdersViewModel(this);

    /// <summary>Flips Chinese and English and keeps the choice for the next start.</summary>
    [RelayCommand]
    private void ToggleLanguage()
    {
        // The flip follows the language Loc shows now, not the saved value.
        Settings.Language = Loc.Instance.Language == AppLanguage.En ? AppLanguage.Zh : AppLanguage.En;
        // Saved before Loc changes, so the LanguageChanged handlers already see the stored choice.
        Save();
        Loc.Instance.Language = Settings.Language;
    }

    /// <summary>
    /// Read through the store on each access, so an object replaced by Load is still the one
    /// edited.
    /// </summary>
    private static AppSettings Settings => AppServices.Instance.Settings.Settings;

    private static void Save() => AppServices.Instance.Settings.Save();

    /// <summary>TUN mode and Allow LAN are saved at once and used by the next connect.</summary>
    public bool TunMode
    {
        // The checkbox shows TUN only for the Tun mode; any other mode shows as Proxy.
        get => Settings.ConnectMode == ConnectMode.Tun;
        // The change applies on the next connect; a running connection keeps its mode.
        set { Settings.ConnectMode = value ? ConnectMode.Tun : ConnectMode.Proxy; Save(); OnPropertyChanged(); }
    }

    /// <summary>
    /// Saved at once like TunMode, and used only by the next connect.
    /// </summary>
    public bool AllowLan
    {
        get => Settings.AllowLan;
        set { Settings.AllowLan = value; Save(); OnPropertyChanged(); }
    }

    /// <summary>Only a port from 1024 to 65535 is saved.</summary>
    [RelayCommand]
    private void SavePort()
    {
        // Blanks are trimmed first: " 2080 " saves 2080, while "80" or "abc" sets PortError and
        // saves nothing.
        if (!int.TryParse(PortText.Trim(), out var port) || port is < 1024 or > 65535)
        {
            PortError = Loc.T("account.port_invalid");
            return;
        }
        PortError = null;
        Settings.MixedPort = port;
        Save();
    }

    /// <summary>
    /// The enum name, such as "Unlock", or null while the detected route applies.
    /// </summary>
    public string? RouteChoice => Settings.RouteChoice?.ToString();

    /// <summary>
    /// Shows whether the route is manual or automatic, then the route in effect, which is Global
    /// when neither is set.
    /// </summary>
    public string RouteText => Loc.T(Settings.RouteChoice == null ? "route.chosen_auto" : "route.chosen_manual")
        + " · " + Loc.T(RouteModeService.Effective(Settings) == RouteMode.Unlock ? "route.value_unlock" : "route.value_global");

    /// <summary>
    /// Until detection has succeeded once, only the not-detected text is shown.
    /// </summary>
    public string NetworkText => Settings.Network is not { } n
        ? Loc.T("route.not_detected")
        : $"{Loc.T("route.net_region")} {n.Country} · {Loc.T("route.net_isp")} {n.Isp} · {Loc.T("route.net_google")} "
          + Loc.T(n.GoogleReachable ? "route.reachable" : "route.unreachable");

    /// <summary>"Auto" clears the manual choice, so the detected route applies again.</summary>
    [RelayCommand]
    private void SetRoute(string choice)
    {
        // Any name other than "Auto" or a RouteMode name makes Enum.Parse throw.
        Settings.RouteChoice = choice == "Auto" ? null : Enum.Parse<RouteMode>(choice);
        Save();
        OnPropertyChanged(nameof(RouteChoice));
        OnPropertyChanged(nameof(RouteText));
    }

    /// <summary>Detection sees the user's own line only while disconnected.</summary>
    [RelayCommand]
    private async Task DetectAsync()
    {
        // While connected the check would measure the tunnel instead of the user's own network, so
        // it only shows a toast.
        if (IsConnected) { ShowToast(Loc.T("route.detect_disconnected")); return; }
        // Only a result that is not null replaces the saved network.
        ApplyDetected(await RouteModeService.DetectAsync());
    }

    /// <summary>A detected network is saved with the route it decides; null keeps the old values.</summary>
    internal void ApplyDetected(DetectedNetwork? network)
    {
        // A failed detection keeps the last saved network and route.
        if (network == null) return;
        Settings.Network = network;
        // The automatic route is decided from Google reachability and the country code.
        Settings.RouteAuto = RouteModeService.Decide(network.GoogleReachable, network.Country);
        Save();
        OnPropertyChanged(nameof(RouteText));
        // Both texts depend on the new network and route, so both are re-raised.
        OnPropertyChanged(nameof(NetworkText));
    }
}
