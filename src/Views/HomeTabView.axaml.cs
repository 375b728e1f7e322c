using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PelraNex.Views;

/// <summary>
/// Code-behind for the home tab; layout comes from its markup file.
/// </summary>
public partial class HomeTabView : UserControl
{
    public HomeTabView()
    {
        // Must run before touching any named child controls.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
