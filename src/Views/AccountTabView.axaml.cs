/*
 * Avalonia user control whose content is defined in markup.
 */
using Avalonia.Controls;

namespace PelraNex.Views;

public partial class AccountTabView : UserControl
{
    /// <summary>
    /// Loads the markup-declared controls.
    /// </summary>
    public AccountTabView() => InitializeComponent();
}
