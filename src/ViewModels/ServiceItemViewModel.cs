/*
 * Turns a card's nullable latency into status text, an ok flag and a brush; setting Latency
 * notifies all three, while identity, icon and probe address stay fixed.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using PelraNex.Services.Core;

namespace PelraNex.ViewModels;

/// <summary>
/// One probed service card: label, group, provider icon and latency status.
/// </summary>
public sealed partial class ServiceItemViewModel : ViewModelBase
{
    private static readonly IBrush OkBrush = new SolidColorBrush(Color.Parse("#12B76A"));
    private static readonly IBrush BadBrush = new SolidColorBrush(Color.Parse("#E5484D"));
    private static readonly IBrush MutedBrush = new SolidColorBrush(Color.Parse("#93A3BB"));

    /// <summary>Null = locked, 0 = probing, negative = no reply, positive = milliseconds.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Status), nameof(Ok), nameof(StatusBrush))]
    private int? _latency;

    public ServiceItemViewModel(string key, string name, string category, Bitmap icon, string probeUrl)
    {
        Key = key;
        Name = name;
        Category = category;
        Icon = icon;
        ProbeUrl = probeUrl;
    }

    public string Key { get; }

    public string Name { get; }

    public string Category { get; }

    public Bitmap Icon { get; }

    public string ProbeUrl { get; }

    /// <summary>
    /// Null compares false here, so locked cards read as not ok.
    /// </summary>
    public bool Ok => Latency > 0;

    /// <summary>
    /// Null, negatives and zero match first, so Latency.Value in the last arm cannot throw.
    /// </summary>
    public string Status => Latency switch
    {
        null => Loc.T("home.svc_locked"),
        < 0 => Loc.T("home.svc_no_reply"),
        0 => "…",
        _ => $"{LatencyDisplay.Show(Latency.Value)} ms",
    };

    /// <summary>
    /// Zero and null both fall to the muted brush.
    /// </summary>
    public IBrush StatusBrush => Latency switch
    {
        > 0 => OkBrush,
        < 0 => BadBrush,
        _ => MutedBrush,
    };

    /// <summary>
    /// Raises only Status, so its text is re-read without a latency change; Ok and StatusBrush get
    /// no notice.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(Status));
    }
}
