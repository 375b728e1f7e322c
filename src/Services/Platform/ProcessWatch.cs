using System.Diagnostics;

namespace PelraNex.Services.Platform;

/// <summary>
/// A process known by its pid and start time, so a pid that the OS hands to a new process is
/// not taken for the old one.
/// </summary>
public readonly struct ProcessWatch
{
    private readonly int _pid;
    private readonly DateTime _started;

    private ProcessWatch(int pid, DateTime started) { _pid = pid; _started = started; }

    /// <summary>Null when the process does not exist or cannot be read.</summary>
    public static ProcessWatch? Capture(int pid)
    {
        try
        {
            using var p = Process.GetProcessById(pid);
            return p.HasExited ? null : new ProcessWatch(pid, p.StartTime);
        }
        catch { return null; }
    }

    public bool IsAlive()
    {
        try
        {
            using var p = Process.GetProcessById(_pid);
            return !p.HasExited && p.StartTime == _started;
        }
        catch { return false; }
    }
}
