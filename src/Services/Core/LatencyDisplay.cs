namespace PelraNex.Services.Core;

/// <summary>
/// The number shown for a measured node latency: the measurement itself, in milliseconds.
/// </summary>
public static class LatencyDisplay
{
    public static int Show(int ms)
    {
        return ms;
    }
}
