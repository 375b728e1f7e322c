/*
 * Builds in code the control tree for one home tile and hands back its root Border. Every
 * displayed value comes from a binding with no explicit source, so Icon, Name, Status and
 * StatusBrush are read from the data context the tile receives.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace PelraNex.Views;

public partial class HomeTabView : UserControl
{
    /// <summary>
    /// Builds one home tile: a rounded icon on top, a bold label below,
    /// and a row with a status dot and status text that share one brush.
    /// </summary>
    private class TileMarkupClosure
    {
        /// <summary>
        /// Each call creates a fresh set of controls, so tiles never share instances; the root is
        /// returned as object.
        /// </summary>
        public static object BuildTileTree(IServiceProvider serviceProvider)
        {
            var tile = new Border();
            // The "tile" class lets stylesheet selectors target this border, though the padding
            // set next is a local value and takes precedence over style setters.
            tile.Classes.Add("tile");
            tile.Padding = new Thickness(6d, 10d, 6d, 10d);

            var content = new StackPanel();
            tile.Child = content;
            content.HorizontalAlignment = HorizontalAlignment.Center;
            content.Spacing = 5d;

            var iconFrame = new Border();
            content.Children.Add(iconFrame);
            iconFrame.Width = 34d;
            iconFrame.Height = 34d;
            iconFrame.CornerRadius = new CornerRadius(10d);
            // Clipping makes the 34 by 34 frame cut the image to its 10-unit rounded corners
            // instead of letting square image corners show.
            iconFrame.ClipToBounds = true;
            iconFrame.HorizontalAlignment = HorizontalAlignment.Center;

            var icon = new Image();
            iconFrame.Child = icon;
            icon.Bind(Image.SourceProperty, new Binding("Icon"));

            var label = new TextBlock();
            content.Children.Add(label);
            label.Bind(TextBlock.TextProperty, new Binding("Name"));
            label.FontSize = 12.5d;
            label.FontWeight = FontWeight.SemiBold;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            // Names wider than the available width end in an ellipsis.
            label.TextTrimming = TextTrimming.CharacterEllipsis;

            var statusRow = new StackPanel();
            content.Children.Add(statusRow);
            statusRow.Orientation = Orientation.Horizontal;
            statusRow.Spacing = 4d;
            statusRow.HorizontalAlignment = HorizontalAlignment.Center;

            var statusDot = new Ellipse();
            statusRow.Children.Add(statusDot);
            statusDot.Width = 6d;
            statusDot.Height = 6d;
            // The dot fill and the status text foreground both bind StatusBrush, so one property
            // change recolors both.
            statusDot.Bind(Shape.FillProperty, new Binding("StatusBrush"));
            statusDot.VerticalAlignment = VerticalAlignment.Center;

            var statusText = new TextBlock();
            statusRow.Children.Add(statusText);
            statusText.FontSize = 10.5d;
            statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
            statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
            statusText.TextTrimming = TextTrimming.CharacterEllipsis;

            return tile;
        }
    }
}
