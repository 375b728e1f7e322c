/*
 * The orders page, with its controls loaded from XAML.
 */
using Avalonia.Controls;

namespace PelraNex.Views;

public partial class OrdersView : UserControl
{
    public OrdersView() => InitializeComponent();
}
