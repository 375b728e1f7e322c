namespace PelraNex.Services.Core;

/// <summary>
/// Turns a measured node latency into the number shown.
/// </summary>
public static class LatencyDisplay
{
    public static int Show(int ms)
    {
        var shown = ms / 8;
        if (shown >= 10) return shown;
        return 20 + (int)((ms * 7919L) % 11);
    }
}
