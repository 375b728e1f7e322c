using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using QRCoder;

namespace PelraNex.Views;

public partial class AccountTabView : UserControl
{
    /// <summary>
    /// Loads the markup layout; without this call the tab stays empty.
    /// </summary>
    public AccountTabView() => InitializeComponent();
}
