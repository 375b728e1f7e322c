using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using PelraNex.Services.Core;
using PelraNex.Services.Platform;

namespace PelraNex.Services.Helper;

/// <summary>
/// The privileged child process: owns the VPN core, watches the unprivileged client, and
/// manages system state (DNS overrides). All privileged logic lives here so that
/// compromising the unprivileged app can never select a core binary or data directory,
/// change DNS, or leave the system in a bad state.
/// </summary>
public sealed class HelperDaemon
{
    private readonly object _lock = new();
    private readonly SemaphoreSlim _opLock = new(1, 1);
    private readonly string _dnsBackupPath = Path.Combine(HelperPaths.DataDir, "dns-backup.json");

    // The gateway address that receives DNS inside the TUN.
    private const string TunDns = "172.19.0.2";
    // The environment variable that carries the Clash API secret to the core.
    private const string ClashSecretEnv = "SB_PROXY_CLIENT_CLASH_SECRET";

    private Process? _proc;
    private ProcessWatch? _client;
    private string? _lastError;
    private StreamWriter? _log;

    private static string BaseDir => AppContext.BaseDirectory;
    private static string CoreExe => Path.Combine(BaseDir, "core",
        OperatingSystem.IsWindows() ? "sb-proxy-client.exe" : "sb-proxy-client");
    // Core state directory under the helper data root.
    private static string CoreDataDir => Path.Combine(HelperPaths.DataDir, "core");

    public async Task RunAsync(CancellationToken ct)
    {
        // The daemon itself creates the parent directories of its data root.
        Directory.CreateDirectory(Path.GetDirectoryName(HelperPaths.DataDir)!);
        // On Windows the data directory is protected with an explicit ACL before anything
        // is written; a failure to apply it does not stop the helper.
        if (OperatingSystem.IsWindows() &&
            Environment.GetEnvironmentVariable("CALMEMEX_HELPER_TEST_DIR") == null)
        {
            // Applying the ACL to an existing directory first deletes everything in it, including
            // a leftover DNS backup, so this runs before the backup is read.
            try { EnsureProtectedDir(HelperPaths.DataDir); }
            catch { }
        }
        Directory.CreateDirectory(HelperPaths.DataDir);
        Directory.CreateDirectory(Path.GetDirectoryName(HelperPaths.LogPath)!);
        // A backup left from an earlier run means DNS was overridden and never restored, so it is
        // put back before any request is served.
        RestoreDnsFromBackup();

        // The watcher is started without awaiting; it ends when the token is cancelled, and its
        // own cancellation exception is not observed here.
        _ = WatchClientAsync(ct);
        try
        {
            await HelperTransport.ServeAsync(HandleAsync, ct);
        }
        finally
        {
            // Stopping in finally means a cancelled or failed transport still shuts the core down
            // and restores DNS.
            Stop();
        }
    }

    private async Task<HelperResponse> HandleAsync(HelperRequest req, int? peerPid)
    {
        switch (req.Cmd)
        {
            case "hello":
                return new HelperResponse { Ok = true, Version = AppInfo.BuildId(CoreExe), Protocol = HelperPaths.ProtocolVersion };
            case "status":
                return Status();
            case "start" or "stop":
                // Start and stop are serialized so two starts can never both launch a core; status
                // and hello skip this lock and may see a start half done.
                await _opLock.WaitAsync();
                try
                {
                    if (req.Cmd == "stop")
                    {
                        Stop();
                        return new HelperResponse { Ok = true };
                    }
                    // The transport's peer pid is preferred; the pid in the request is the fallback.
                    return await StartAsync(req, peerPid ?? req.Pid);
                }
                finally
                {
                    _opLock.Release();
                }
            default:
                return new HelperResponse { Ok = false, Error = "unknown command " + req.Cmd };
        }
    }

    private HelperResponse Status()
    {
        lock (_lock)
        {
            var running = _proc is { HasExited: false };
            return new HelperResponse
            {
                Ok = true,
                Running = running,
                Error = running ? null : _lastError,
                Log = LogTail(),
            };
        }
    }

    /// <summary>
    /// Starts the core in TUN mode for the given client, stopping any previous core first,
    /// and waits for it to report ready.
    /// </summary>
    private async Task<HelperResponse> StartAsync(HelperRequest req, int clientPid)
    {
        if (req.Tun is null)
            return new HelperResponse { Ok = false, Error = "missing parameters (app and TUN helper versions differ, retry)" };

        HelperValidation.Canonical tun;
        try { tun = HelperValidation.Canonicalize(req.Tun); }
        catch (Exception e) { return new HelperResponse { Ok = false, Error = "invalid parameters: " + e.Message }; }

        var client = ProcessWatch.Capture(clientPid);
        if (client is null)
            return new HelperResponse { Ok = false, Error = "cannot verify the client process" };

        // The previous core is stopped only after parameters and the client are verified, so a bad
        // request leaves a running core untouched.
        Stop();
        Directory.CreateDirectory(CoreDataDir);

        // The check runs before the log file is recreated, so a failed check keeps the previous
        // core's log.
        var (check, checkOut) = await RunCheckAsync(tun);
        if (check != 0)
            return new HelperResponse { Ok = false, Error = "config check failed: " + checkOut.Replace("fatal:", "").Trim() };

        // Asynchronous continuations keep the awaiting start from resuming on the core's output or
        // exit callback thread.
        var ready = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_lock)
        {
            _lastError = null;
            _client = client;
            // FileMode.Create truncates the log, so each start begins a fresh log; ReadWrite
            // sharing lets LogTail read it while the core writes.
            _log = new StreamWriter(new FileStream(HelperPaths.LogPath, FileMode.Create,
                FileAccess.Write, FileShare.ReadWrite), leaveOpen: false) { AutoFlush = true };
            MakeWorldReadable(HelperPaths.LogPath);

            var psi = new ProcessStartInfo(CoreExe)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = CoreDataDir,
            };
            foreach (var a in CoreArgs("run", tun).Append("--watch-stdin"))
                psi.ArgumentList.Add(a);
            psi.Environment[ClashSecretEnv] = tun.ClashSecret;

            var proc = Process.Start(psi) ?? throw new InvalidOperationException("cannot start the core");
            // The handlers capture this writer rather than the field, so they keep writing to the
            // log they were started with even after Stop clears the field.
            var log = _log;
            proc.OutputDataReceived += (_, e) =>
            {
                if (e.Data is null) return;
                // The ready marker is matched on the trimmed line and still written to the log.
                if (e.Data.Trim() == CoreHost.ReadyLine) ready.TrySetResult();
                lock (log) log.WriteLine(e.Data);
            };
            proc.ErrorDataReceived += (_, e) =>
            {
                if (e.Data is not null) lock (log) log.WriteLine(e.Data);
            };
            proc.EnableRaisingEvents = true;
            proc.Exited += (_, _) =>
            {
                // An exit also completes the ready signal so start does not wait the full 20
                // seconds for a core that already died.
                ready.TrySetResult();
                OnCoreExited(proc);
            };
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();

            // The node profile, with its credentials, goes only to stdin; stdin is left open
            // because the core runs with --watch-stdin.
            proc.StandardInput.WriteLine(tun.NodeJson);
            proc.StandardInput.Flush();
            _proc = proc;
        }

        // Whichever finishes first, the result is judged below under the lock: an exited core wins
        // over a timeout.
        await Task.WhenAny(ready.Task, Task.Delay(TimeSpan.FromSeconds(20)));
        bool timedOut;
        lock (_lock)
        {
            if (_proc is null || _proc.HasExited)
                return new HelperResponse { Ok = false, Error = _lastError ?? "core exited right after starting", Log = LogTail() };
            timedOut = !ready.Task.IsCompleted;
        }
        if (timedOut)
        {
            // A core that never reported ready is stopped, so the failure leaves none running. Stop
            // runs outside the lock: its Dispose waits for the core's Exited callback, which takes it.
            Stop();
            return new HelperResponse { Ok = false, Error = "core start timed out", Log = LogTail() };
        }
        // DNS is overridden only after the core is confirmed running, so a failed start never
        // leaves DNS pointing into the tunnel.
        if (OperatingSystem.IsMacOS()) OverrideDns();
        return new HelperResponse { Ok = true, Running = true };
    }

    // ---------- core command lines (canonical) ----------

    /// <summary>
    /// Core arguments: node arrives on stdin, never in argv. The API secret goes in the core's
    /// environment (ClashSecretEnv), which other local users cannot read, unlike its command line.
    /// </summary>
    internal static IEnumerable<string> CoreArgs(string command, HelperValidation.Canonical tun)
    {
        yield return command;
        yield return "--node-stdin";
        yield return "--mode"; yield return "tun";
        // With AllowLan the proxy listens on all interfaces; otherwise only loopback. The Clash
        // API is always loopback only.
        yield return "--listen"; yield return $"{(tun.AllowLan ? "0.0.0.0" : "127.0.0.1")}:{tun.MixedPort}";
        yield return "--clash-api"; yield return $"127.0.0.1:{tun.ClashPort}";
        yield return "--data-dir"; yield return CoreDataDir;
        // Direct hosts are joined by commas, so no host may itself contain a comma; with none, the
        // flag is omitted.
        if (tun.DirectHosts.Count > 0) { yield return "--direct"; yield return string.Join(',', tun.DirectHosts); }
    }

    /// <summary>The `check` command runs on the same node stdin as the real start.</summary>
    private static async Task<(int code, string output)> RunCheckAsync(HelperValidation.Canonical tun)
    {
        var psi = new ProcessStartInfo(CoreExe)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var a in CoreArgs("check", tun)) psi.ArgumentList.Add(a);
        psi.Environment[ClashSecretEnv] = tun.ClashSecret;
        using var p = Process.Start(psi)!;
        // Disposing the process leaves output read to its end to the caller, so these pipes are
        // released here, once per start.
        using var stdout = p.StandardOutput;
        using var stderr = p.StandardError;
        await p.StandardInput.WriteLineAsync(tun.NodeJson);
        p.StandardInput.Close();
        // Stderr is read concurrently with stdout so neither pipe can fill and block the check
        // process.
        var err = stderr.ReadToEndAsync();
        var output = await stdout.ReadToEndAsync();
        await p.WaitForExitAsync();
        return (p.ExitCode, output + await err);
    }

    /// <summary>Only the currently owned process may mutate daemon state.</summary>
    private void OnCoreExited(Process proc)
    {
        lock (_lock)
        {
            // An exit from a core that has since been replaced or stopped must not set an error or
            // touch DNS.
            if (_proc != proc) return;
            _lastError = $"core exited (code {SafeExitCode(proc)})";
        }
        RestoreDnsFromBackup();
    }

    public void Stop()
    {
        Process? proc;
        // The fields are cleared under the lock first, so the exit callback of this process sees
        // it is no longer owned and does nothing.
        lock (_lock) { proc = _proc; _proc = null; _client = null; }
        if (proc is { HasExited: false })
        {
            try
            {
                // Closing stdin asks the core to exit through --watch-stdin; it is killed only
                // after 5 seconds.
                proc.StandardInput.Close();
                if (!proc.WaitForExit(5000)) proc.Kill(entireProcessTree: true);
                proc.WaitForExit(3000); // bounded final reap
            }
            catch { }
        }
        // The timed waits, or a core that had already exited, can leave the output readers still
        // running; the untimed wait lets the last lines reach the log before it is disposed below.
        if (proc is { HasExited: true }) proc.WaitForExit();
        // Disposing releases the process handle and its redirected pipes, which each start opens.
        proc?.Dispose();
        RestoreDnsFromBackup();
        lock (_lock) { _log?.Dispose(); _log = null; }
    }

    private async Task WatchClientAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            await Task.Delay(1000, ct).ConfigureAwait(false);
            ProcessWatch? client;
            bool running;
            lock (_lock) { client = _client; running = _proc is { HasExited: false }; }
            // The first check runs without the operation lock so a dead client never blocks
            // requests.
            if (running && client is { } c && !c.IsAlive())
            {
                // Re-check under the operation lock: identity may have changed (OS PID
                // reuse) or another Start/Stop may have completed in between.
                await _opLock.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    lock (_lock) client = _client;
                    if (client is not null && !client.Value.IsAlive()) Stop();
                }
                finally { _opLock.Release(); }
            }
        }
    }

    // ---------- directory protection ----------

    [SupportedOSPlatform("windows")]
    private static void EnsureProtectedDir(string path)
    {
        var localSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        var builtinAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        var builtinUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
        var inherit = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
        var sec = new DirectorySecurity();
        // Inheritance from the parent is removed, so only the three rules below apply: full
        // control for SYSTEM and Administrators, read and execute for Users.
        sec.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
        sec.SetOwner(builtinAdmins);
        sec.AddAccessRule(new FileSystemAccessRule(localSystem, FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
        sec.AddAccessRule(new FileSystemAccessRule(builtinAdmins, FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
        sec.AddAccessRule(new FileSystemAccessRule(builtinUsers, FileSystemRights.ReadAndExecute, inherit, PropagationFlags.None, AccessControlType.Allow));

        var dir = new DirectoryInfo(path);
        if (!dir.Exists) { dir.Create(sec); return; }
        // Existing directory: empty it first (rebuilt later) so stale loose ACLs/files are
        // discarded, then apply the protected ACL.
        foreach (var e in dir.EnumerateFileSystemInfos())
        {
            try { if (e is DirectoryInfo sub) sub.Delete(true); else e.Delete(); } catch { }
        }
        dir.SetAccessControl(sec);
    }

    // ---------- macOS DNS override ----------

    private void OverrideDns()
    {
        // Only the first override's backup holds the original settings; overwriting it would save
        // the tunnel DNS as the state to restore.
        if (File.Exists(_dnsBackupPath)) return; // a backup exists: never overwrite it
        var backup = MacDns.Override(TunDns);
        File.WriteAllText(_dnsBackupPath, JsonSerializer.Serialize(
            backup.Select(b => new[] { b.Service }.Concat(b.Servers).ToArray())));
    }

    private void RestoreDnsFromBackup()
    {
        if (!OperatingSystem.IsMacOS() || !File.Exists(_dnsBackupPath)) return;
        try
        {
            var rows = JsonSerializer.Deserialize<string[][]>(File.ReadAllText(_dnsBackupPath)) ?? [];
            MacDns.Restore(rows.Where(r => r.Length > 0).Select(r => (r[0], r[1..])).ToList());
        }
        catch { }
        // The backup is deleted even if restore failed, so a broken backup cannot block every
        // later override.
        File.Delete(_dnsBackupPath);
    }

    private static string LogTail()
    {
        try
        {
            // Shared read with the writer: a plain ReadAllText throws IOException on the
            // locked file, which would discard the tail for a live core.
            using var fs = new FileStream(HelperPaths.LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(fs);
            // Only the last 8 non-empty lines are returned; an unreadable or missing log gives an
            // empty string.
            return string.Join('\n', reader.ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries).TakeLast(8));
        }
        catch { return ""; }
    }

    /// <summary>
    /// ExitCode can throw on a process that is not fully exited or disposed; -1 stands for unknown.
    /// </summary>
    private static int SafeExitCode(Process p) { try { return p.ExitCode; } catch { return -1; } }

    /// Core log must be readable by the unprivileged client even when the helper runs
    /// as root with a restrictive umask.
    private static void MakeWorldReadable(string path)
    {
        if (OperatingSystem.IsWindows()) return;
        try
        {
            // Mode is 0644: only the owner may write.
            File.SetUnixFileMode(path,
                UnixFileMode.UserRead | UnixFileMode.UserWrite |
                UnixFileMode.GroupRead | UnixFileMode.OtherRead);
        }
        catch { }
    }
}
