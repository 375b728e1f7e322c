/*
 * Loads the view's markup, then sets the Tiles list to build one tile control per
 * ServiceItemViewModel item.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using PelraNex.ViewModels;

namespace PelraNex.Views;

public partial class HomeTabView : UserControl
{
    public HomeTabView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, since Tiles exists only after the markup loads.
        this.FindControl<ItemsControl>("Tiles")!.ItemTemplate =
            new FuncDataTemplate<ServiceItemViewModel>((_, _) => (Control)TileMarkupClosure.BuildTileTree(null!));
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
