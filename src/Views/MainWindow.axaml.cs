/*
 * The main window, with its controls loaded from XAML.
 */
using Avalonia.Controls;

namespace PelraNex.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
