using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PelraNex.ViewModels;

/// <summary>
/// Shared converters for bindings; each call to the latency converter creates a new brush.
/// </summary>
public static class Converters
{
    /// <summary>Selected list row → Semibold. Unselected → Normal.</summary>
    public static readonly IValueConverter SelectedWeight =
        new FuncValueConverter<bool, FontWeight>(
            selected => selected
                ? FontWeight.SemiBold
                : FontWeight.Normal);

    /// <summary>
    /// Latency badge color: green under 150 ms, amber 150-399,
    /// muted gray when unknown (≤ 0) or unreachable (≥ 400).
    /// </summary>
    public static readonly IValueConverter LatencyBrush =
        new FuncValueConverter<int, IBrush>(ms =>
        {
            // Zero and negative values fall through every branch, so unknown and failed probes
            // share the gray.
            if (ms > 0 && ms < 150) return new SolidColorBrush(Color.Parse("#12B76A"));
            // The 150 ms boundary belongs to amber; anything at or above 400 ms gets gray, not a
            // warning colour.
            if (ms >= 150 && ms < 400) return new SolidColorBrush(Color.Parse("#F5A623"));
            return new SolidColorBrush(Color.Parse("#93A3BB"));
        });
}
