namespace PelraNex.Services.Core;

using System.Diagnostics;

/// <summary>
/// Points the DNS servers of every enabled network service elsewhere, and puts them back.
/// </summary>
internal static class MacDns
{
    /// <summary>Sets every enabled network service's DNS to the given server; returns the old config.</summary>
    public static List<(string Service, string[] Servers)> Override(string dns)
    {
        var backup = new List<(string, string[])>();
        foreach (var svc in Networksetup.EnabledServices())
        {
            var current = Networksetup.Run("-getdnsservers", svc);
            // networksetup prints a sentence rather than addresses when a service has no DNS set;
            // that case is stored as an empty list.
            var servers = current.Contains("aren't any", StringComparison.OrdinalIgnoreCase)
                ? []
                : current.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            backup.Add((svc, servers));
            // The old servers are stored before the change, so Restore can undo even a run that
            // stops partway.
            Networksetup.Run("-setdnsservers", svc, dns);
        }
        return backup;
    }

    public static void Restore(List<(string Service, string[] Servers)> backup)
    {
        foreach (var (svc, servers) in backup)
        {
            // "Empty" is the networksetup argument that clears DNS servers, so services that had
            // none go back to none.
            if (servers.Length == 0) Networksetup.Run("-setdnsservers", svc, "Empty");
            else { var args = new List<string> { "-setdnsservers", svc }; args.AddRange(servers); Networksetup.Run(args.ToArray()); }
        }
    }
}

/// <summary>
/// Runs macOS's networksetup and scutil and reads their output.
/// </summary>
internal static class Networksetup
{
    public static string Run(params string[] args)
    {
        return RunTool("/usr/sbin/networksetup", args);
    }

    private static string RunTool(string tool, params string[] args)
    {
        try
        {
            var psi = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var output = p!.StandardOutput.ReadToEnd();
            // Output is read to the end first, so the wait only bounds the exit after the pipe has
            // closed; a failed start or read returns "".
            p.WaitForExit(5000);
            return output;
        }
        catch { return ""; }
    }

    /// <summary>Enabled service names; networksetup marks disabled ones with a leading asterisk.</summary>
    public static IEnumerable<string> EnabledServices() =>
        Run("-listallnetworkservices").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Skip(1)
            .Where(s => !s.StartsWith('*'));

    /// <summary>
    /// The services whose device scutil lists among its network interfaces, by name.
    /// </summary>
    public static HashSet<string> ActiveServices()
    {
        var nwi = RunTool("/usr/sbin/scutil", "--nwi");
        var line = nwi.Split('\n').FirstOrDefault(l => l.StartsWith("Network interfaces:"));
        // Without the "Network interfaces:" line the set is empty and no service counts as active.
        var up = line?["Network interfaces:".Length..].Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet()
                 ?? new HashSet<string>();
        return ParseServiceDevices(Run("-listnetworkserviceorder"))
            .Where(kv => up.Contains(kv.Value)).Select(kv => kv.Key).ToHashSet();
    }

    /// <summary>
    /// Parses "(1) Wi-Fi\n(Hardware Port: Wi-Fi, Device: en0)" pairs into name to device.
    /// A fallback service without "Device:" is skipped, not attributed to a neighbour.
    /// </summary>
    internal static Dictionary<string, string> ParseServiceDevices(string order)
    {
        var map = new Dictionary<string, string>();
        string? current = null;
        foreach (var raw in order.Split('\n'))
        {
            var line = raw.Trim();
            // Matches "(1) Wi-Fi" or "(*) Name"; the star form is a disabled service.
            var m = System.Text.RegularExpressions.Regex.Match(line, @"^\((\d+|\*)\)\s+(.+)$");
            if (m.Success) { current = m.Groups[2].Value; continue; }
            var dev = System.Text.RegularExpressions.Regex.Match(line, @"Device:\s*([^)\s]+)\)");
            if (current != null && dev.Success) map[current] = dev.Groups[1].Value;
            // The name is cleared after each detail line so a service without a device is never
            // paired with the next device line.
            current = null;
        }
        return map;
    }
}
