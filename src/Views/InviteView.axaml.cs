/*
 * The invite page, with its controls loaded from XAML.
 */
using Avalonia.Controls;

namespace PelraNex.Views;

public partial class InviteView : UserControl
{
    public InviteView() => InitializeComponent();
}
