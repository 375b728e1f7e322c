using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using PelraNex.Services;
using PelraNex.ViewModels;
using PelraNex.Views;

namespace PelraNex;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // The generated styles come after the Fluent theme so that they override it.
        AppStyles.PopulateAppStyles(null!, Styles);
        Loc.Instance.Language = AppServices.Instance.Settings.Settings.Language;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var home = new HomeViewModel();
            desktop.MainWindow = new MainWindow { DataContext = home };
            // Quitting disconnects, so the core stops and the system proxy goes off with the window.
            desktop.Exit += (_, _) => Task.Run(home.Connection.DisconnectAsync).Wait();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
