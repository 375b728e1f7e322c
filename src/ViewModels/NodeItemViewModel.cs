using CommunityToolkit.Mvvm.ComponentModel;
using PelraNex.Models;
using PelraNex.Services.Core;

namespace PelraNex.ViewModels;

/// <summary>One row of the node list; a null Node is the "Smart match" row.</summary>
public sealed partial class NodeItemViewModel(ServerNode? node) : ViewModelBase
{
    /// <summary>Null until the speed test has measured this node.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Shown), nameof(LatencyText))]
    private NodeLatency? _latency;

    [ObservableProperty] private bool _isSelected;

    public ServerNode? Node { get; } = node;

    public string Name => Node?.Name ?? Loc.T("home.smart_match");

    /// <summary>The number the badge shows and colours by; 0 while unmeasured, -1 when unreachable.</summary>
    public int Shown => Latency switch { null => 0, { Ok: true } l => LatencyDisplay.Show(l.Ms), _ => -1 };

    public string LatencyText => Node == null || Latency == null ? "" : Shown > 0 ? $"{Shown} ms" : Loc.T("node.timeout");

    public void Refresh()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(LatencyText));
    }
}
