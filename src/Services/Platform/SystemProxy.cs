using System.Diagnostics;
using System.Runtime.Versioning;
using Microsoft.Win32;
using PelraNex.Services.Core;
using PelraNex.Services.Storage;

namespace PelraNex.Services.Platform;

/// <summary>The OS-wide HTTP/SOCKS proxy setting, pointed at the local mixed port.</summary>
public interface ISystemProxy
{
    void Enable(int port);

    /// <summary>
    /// Turns the system proxy off. Without force it is left alone when it no longer points at
    /// this program's port, so a proxy set by the user or another program since is kept.
    /// </summary>
    void Disable(bool force);
}

public static class SystemProxyFactory
{
    public static ISystemProxy Create(SettingsStore store)
    {
        if (OperatingSystem.IsWindows()) return new WindowsProxy(store.Settings.MixedPort);
        if (OperatingSystem.IsMacOS()) return new MacProxy(store.Settings.MixedPort);
        return new GnomeProxy(store.Settings.MixedPort);
    }

    internal static string Run(string tool, params string[] args)
    {
        try
        {
            var psi = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi)!;
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(5000);
            return output;
        }
        catch { return ""; }
    }
}

[SupportedOSPlatform("windows")]
internal sealed class WindowsProxy(int ownPort) : ISystemProxy
{
    private const string Key = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

    public void Enable(int port)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Key);
        key.SetValue("ProxyServer", $"127.0.0.1:{port}");
        key.SetValue("ProxyOverride", "localhost;127.*;<local>");
        key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
    }

    public void Disable(bool force)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Key);
        if (!force && key.GetValue("ProxyServer") as string != $"127.0.0.1:{ownPort}") return;
        key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
    }
}

/// <summary>networksetup on every service whose device is up.</summary>
internal sealed class MacProxy(int ownPort) : ISystemProxy
{
    private static readonly string[] Kinds = ["webproxy", "securewebproxy", "socksfirewallproxy"];

    public void Enable(int port)
    {
        foreach (var svc in Networksetup.ActiveServices())
            foreach (var kind in Kinds) Networksetup.Run($"-set{kind}", svc, "127.0.0.1", port.ToString());
    }

    public void Disable(bool force)
    {
        foreach (var svc in Networksetup.ActiveServices())
        {
            if (!force && !Networksetup.Run("-getwebproxy", svc).Contains($"Port: {ownPort}")) continue;
            foreach (var kind in Kinds) Networksetup.Run($"-set{kind}state", svc, "off");
        }
    }
}

/// <summary>GNOME's org.gnome.system.proxy through gsettings.</summary>
internal sealed class GnomeProxy(int ownPort) : ISystemProxy
{
    private const string Schema = "org.gnome.system.proxy";

    public void Enable(int port)
    {
        foreach (var kind in new[] { "http", "https", "socks" })
        {
            SystemProxyFactory.Run("gsettings", "set", $"{Schema}.{kind}", "host", "127.0.0.1");
            SystemProxyFactory.Run("gsettings", "set", $"{Schema}.{kind}", "port", port.ToString());
        }
        SystemProxyFactory.Run("gsettings", "set", Schema, "mode", "manual");
    }

    public void Disable(bool force)
    {
        if (!force && SystemProxyFactory.Run("gsettings", "get", $"{Schema}.http", "port").Trim() != ownPort.ToString()) return;
        SystemProxyFactory.Run("gsettings", "set", Schema, "mode", "none");
    }
}
