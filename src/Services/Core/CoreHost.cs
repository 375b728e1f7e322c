/*
 * Supervises the core executable: it reads one line of node config from its own stdin, starts the
 * core with arguments built from its options, pipes the config in, and copies the core's stdout
 * and stderr into a log file. It then polls about every 300 ms and reports to the UI through a
 * state file in the runtime directory ("running:pid", "exited:code" or "error:message"). Polling
 * ends when the core exits, when the ready timeout passes, when a "stop" file appears in the
 * runtime directory, or when the watched parent is gone. Only the parent-gone path restores the
 * system proxy, and only when "--restore-proxy" was passed.
 */
namespace PelraNex.Services.Core;

using System.Diagnostics;
using PelraNex.Services.Platform;

/// <summary>
/// The process that owns sing-box. It stops sing-box when asked to, or when its parent process goes away.
/// </summary>
public static class CoreHost
{
    /// <summary>
    /// The core must print exactly this line on stdout, with surrounding whitespace ignored, before
    /// "running" is written. Until it does, ReadyTimeout (20 s) applies.
    /// </summary>
    public const string ReadyLine = "SB_PROXY_CLIENT_READY";

    /// <summary>
    /// Starts sing-box with the node config read from stdin. Its stdout and stderr go to a log file.
    /// </summary>
    public static int Run(string[] args)
    {
        // These lookups run before the try block. A missing "core", "parent-pid", "log" or
        // "runtime" option, or a non-numeric pid, throws here and no state file is written.
        var opts = ParseArgs(args);
        var exe = opts["core"];
        var watch = ProcessWatch.Capture(int.Parse(opts["parent-pid"]));
        var log = opts["log"];
        var restoreProxy = opts.ContainsKey("restore-proxy");
        var runtime = opts["runtime"];
        var stopSignal = Path.Combine(runtime, "stop");
        var stateFile = Path.Combine(runtime, "state");

        void WriteState(string state) => WriteStateFile(stateFile, state);

        // A stop file left from an earlier run would otherwise stop the new core on the first
        // poll.
        TryDelete(stopSignal);
        Process? core = null;
        try
        {
            // Only the first stdin line is read and forwarded, so the config must fit on one line.
            var config = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(config))
                throw new InvalidOperationException("missing node config");

            var psi = new ProcessStartInfo(exe)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = runtime,
            };
            foreach (var arg in CoreArgs(opts)) psi.ArgumentList.Add(arg);

            // FileMode.Create truncates the previous log. FileShare.ReadWrite lets LastError read
            // the log while it is still open here.
            using var logFile = new StreamWriter(new FileStream(log, FileMode.Create, FileAccess.Write,
                FileShare.ReadWrite)) { AutoFlush = true };
            var ready = new ManualResetEventSlim();
            core = Process.Start(psi) ?? throw new InvalidOperationException("cannot start the core");
            // The stdout and stderr handlers can run on different threads, which is why both lock
            // logFile before writing.
            core.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.Trim() == ReadyLine) ready.Set();
                lock (logFile) logFile.WriteLine(e.Data);
            };
            core.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (logFile) logFile.WriteLine(e.Data); };
            core.BeginOutputReadLine();
            core.BeginErrorReadLine();
            core.StandardInput.WriteLine(config);
            core.StandardInput.Flush();

            var start = Stopwatch.StartNew();
            var ok = false;
            while (true)
            {
                // "running" tells the UI that the proxy is live, so it is only written once
                // sing-box has printed its ready line.
                if (!ok && ready.IsSet)
                {
                    WriteState($"running:{core.Id}");
                    ok = true;
                }
                else if (!ok && start.Elapsed > ReadyTimeout)
                {
                    Kill(core);
                    WriteState("error:core start timed out");
                    return 1;
                }
                // The 300 ms timeout sets the poll interval. The parameterless WaitForExit that
                // follows also waits for the async readers to finish, so the log holds the final
                // lines before LastError reads it.
                if (core.WaitForExit(300))
                {
                    core.WaitForExit();
                    // If the core exits before it is ready, the state holds the log's last fatal
                    // line instead of the exit code.
                    WriteState(ok ? $"exited:{core.ExitCode}" : "error:" + LastError(log));
                    return core.ExitCode;
                }
                if (File.Exists(stopSignal))
                {
                    Kill(core);
                    WriteState("exited:0");
                    return 0;
                }
                // A null watch is treated like a dead parent, so the loop breaks after the first
                // poll.
                if (watch is not { } owner || !owner.IsAlive()) break;
            }

            Kill(core);
            if (restoreProxy) RestoreSystemProxy();
            WriteState("exited:0");
            return 0;
        }
        catch (Exception ex)
        {
            // Line endings are replaced so the state file stays a single line.
            WriteState("error:" + ex.Message.ReplaceLineEndings(" "));
            if (core is { HasExited: false }) Kill(core);
            return 1;
        }
        finally
        {
            TryDelete(stopSignal);
        }
    }

    private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(20);

    private static IEnumerable<string> CoreArgs(Dictionary<string, string> a)
    {
        yield return "run";
        yield return "--node-stdin";
        yield return "--watch-stdin";
        yield return "--mode"; yield return "proxy";
        yield return "--data-dir"; yield return Path.Combine(a["runtime"], "core");
        foreach (var key in new[] { "listen", "clash-api", "clash-secret", "direct" })
        {
            if (a.TryGetValue(key, out var value) && value != "")
            {
                yield return "--" + key;
                yield return value;
            }
        }
    }

    /// <summary>
    /// The last "fatal:" line of the log, or else its last line.
    /// </summary>
    internal static string LastError(string logPath)
    {
        try
        {
            using var file = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(file);
            // TrimEntries also strips the '\r' of CRLF logs. A log "a\nfatal: x\nb" yields "fatal:
            // x", and an empty log yields the default text.
            var lines = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return (lines.LastOrDefault(l => l.StartsWith("fatal:")) ?? lines.LastOrDefault() ?? "core failed to start")
                .ReplaceLineEndings(" ");
        }
        catch { return "core failed to start"; }
    }

    /// <summary>
    /// Turns the system proxy off again if this program had set it.
    /// </summary>
    private static void RestoreSystemProxy()
    {
        try
        {
            var store = new Storage.SettingsStore();
            store.Load();
            // The proxy is disabled only when the settings record that this program owns it, and
            // the flag is cleared afterwards.
            if (!store.Settings.SystemProxyOwned) return;
            SystemProxyFactory.Create(store).Disable(false);
            store.Settings.SystemProxyOwned = false;
            store.Save();
        }
        catch { }
    }

    private static void Kill(Process p)
    {
        try
        {
            // On non-Windows systems, SIGTERM is sent first and the core gets 4 seconds to exit.
            // If it is still running, execution falls through to the tree kill.
            if (!OperatingSystem.IsWindows())
            {
                Process.Start("/bin/kill", ["-TERM", p.Id.ToString()])?.WaitForExit(2000);
                if (p.WaitForExit(4000)) return;
            }
            p.Kill(entireProcessTree: true);
            p.WaitForExit(3000);
        }
        catch { /* already gone */ }
    }

    /// <summary>
    /// The state file is how the UI learns what the core is doing.
    /// </summary>
    private static void WriteStateFile(string path, string state)
    {
        try
        {
            File.WriteAllText(path, state);
            MakeWorldReadable(path);
        }
        catch { /* the UI falls back to its pid check */ }
    }

    private static void MakeWorldReadable(string path)
    {
        if (OperatingSystem.IsWindows()) return;
        try
        {
            // These flags give mode 0644, so group and other accounts can read the state.
            File.SetUnixFileMode(path,
                UnixFileMode.OtherRead | UnixFileMode.GroupRead
                | UnixFileMode.UserWrite | UnixFileMode.UserRead);
        }
        catch { /* the UI falls back to its pid check */ }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch { }
    }

    /// <summary>
    /// Args are read as "--key value" pairs. A key followed by another "--" token, or by nothing,
    /// gets "". Stray values are skipped, and a repeated key keeps its last value. For example,
    /// ["--log","x","--restore-proxy"] gives log=x and restore-proxy="".
    /// </summary>
    private static Dictionary<string, string> ParseArgs(string[] args)
    {
        var result = new Dictionary<string, string>();
        for (var i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--")) continue;
            var key = args[i][2..];
            if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                result[key] = args[++i];
            else
                result[key] = "";
        }
        return result;
    }
}
