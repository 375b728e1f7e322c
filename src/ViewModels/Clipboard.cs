/*
 * Copies text to the main window's clipboard, and does nothing when there is no desktop lifetime,
 * main window or clipboard to use.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace PelraNex.ViewModels;

internal static class Clipboard
{
    public static async Task SetTextAsync(string text)
    {
        if (Application.Current?.ApplicationLifetime
            is IClassicDesktopStyleApplicationLifetime d
            && d.MainWindow is { } window
            && window.Clipboard is { } cb)
            await cb.SetTextAsync(text);
    }
}
