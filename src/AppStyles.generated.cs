/*
 * Fills an Avalonia Styles collection, in code, with the app's look: text classes, cards, icons,
 * input fields, several button variants, the power button with its halo and animations, tabs,
 * tags, settings rows and plan widgets. PopulateAppStyles is the single entry point; it builds
 * each Style through small helpers that make selectors (Of, PresenterOf, BorderElementOf), setters
 * (Set, Resource, Solid), styles (CreateStyle) and key frames (Frame), then appends it. The order
 * of the Add calls matters, because when two styles in one collection match the same control and
 * set the same property, the later one wins. Colours come either from dynamic resource keys or
 * from fixed ARGB brushes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

[EditorBrowsable(EditorBrowsableState.Never)]
public partial class AppStyles
{
    /// <summary>
    /// Appends every style in a fixed order, grouped by the widget it serves. Moving a block can
    /// change which value wins where selectors overlap, such as the base "power" and "power on"
    /// pairs further down. The caller owns the styles collection, and nothing here clears it first,
    /// so calling this twice adds each style again.
    /// </summary>
    public static void PopulateAppStyles(IServiceProvider serviceProvider, Styles styles)
    {
        // Text
        styles.Add(CreateStyle(Of(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Resource("TextPrimaryBrush"))));
        // The text classes below are matched after the plain TextBlock style, so their foreground
        // overrides TextPrimaryBrush. If one TextBlock carries two of them, the later style wins
        // for any shared property: with both "caption" and "meta", the font size is 13.5, not
        // 12.5.
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("caption"),
            Set(TextBlock.FontSizeProperty, 12.5),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("meta"),
            Set(TextBlock.FontSizeProperty, 13.5),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("muted"),
            Set(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("body"),
            Set(TextBlock.FontSizeProperty, 15d)));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("section"),
            Set(TextBlock.FontSizeProperty, 17d),
            Set(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("error"),
            Set(TextBlock.ForegroundProperty, Resource("DangerBrush")),
            Set(TextBlock.FontSizeProperty, 12.5),
            Set(TextBlock.TextWrappingProperty, TextWrapping.Wrap)));

        // Cards and icons
        styles.Add(CreateStyle(Of(typeof(Border)).Class("card"),
            Set(Border.BackgroundProperty, Resource("SurfaceBrush")),
            Set(Border.CornerRadiusProperty, new CornerRadius(14)),
            Set(Decorator.PaddingProperty, new Thickness(16))));
        styles.Add(CreateStyle(Of(typeof(Path)).Class("icon"),
            Set(Shape.StrokeProperty, Resource("TextSecondaryBrush")),
            Set(Shape.StrokeThicknessProperty, 1.8),
            Set(Shape.StrokeLineCapProperty, PenLineCap.Round),
            Set(Shape.StrokeJoinProperty, PenLineJoin.Round),
            Set(Shape.StretchProperty, Stretch.Uniform),
            Set(Layoutable.WidthProperty, 20d),
            Set(Layoutable.HeightProperty, 20d)));
        styles.Add(CreateStyle(Of(typeof(Path)).Class("icon").Class("accent"),
            Set(Shape.StrokeProperty, Resource("PrimaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(Path)).Class("icon").Class("warn"),
            Set(Shape.StrokeProperty, Resource("WarningBrush"))));
        styles.Add(CreateStyle(Of(typeof(Path)).Class("icon").Class("chevron"),
            Set(Layoutable.WidthProperty, 13d),
            Set(Layoutable.HeightProperty, 13d),
            Set(Shape.StrokeProperty, Resource("TextMutedBrush"))));

        // Input fields
        styles.Add(CreateStyle(Of(typeof(TextBox)).Class("field"),
            Set(Layoutable.MinHeightProperty, 48d),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(14)),
            Set(TemplatedControl.PaddingProperty, new Thickness(14, 0, 14, 0)),
            Set(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            Set(TemplatedControl.FontSizeProperty, 15d),
            Set(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            Set(TemplatedControl.BorderBrushProperty, Resource("LineBrush"))));
        // Hover and focus styles target the TextBox's template Border named PART_BorderElement
        // rather than the TextBox itself. Focus is added after hover, so a field that is hovered
        // and focused takes the focus setters, including the 1.5 border thickness.
        styles.Add(CreateStyle(BorderElementOf(Of(typeof(TextBox)).Class("field"), ":pointerover"),
            Set(Border.BackgroundProperty, Resource("SurfaceBrush")),
            Set(Border.BorderBrushProperty, Resource("PrimaryBrush"))));
        styles.Add(CreateStyle(BorderElementOf(Of(typeof(TextBox)).Class("field"), ":focus"),
            Set(Border.BackgroundProperty, Resource("SurfaceBrush")),
            Set(Border.BorderBrushProperty, Resource("PrimaryBrush")),
            Set(Border.BorderThicknessProperty, new Thickness(1.5))));

        // Primary buttons
        styles.Add(CreateStyle(Of(typeof(Button)).Class("primary"),
            Set(TemplatedControl.BackgroundProperty, Resource("PrimaryGradient")),
            Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
            Set(TemplatedControl.FontSizeProperty, 16d),
            Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            Set(Layoutable.HeightProperty, 52d),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(26)),
            Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
        // The :pointerover, :pressed and :disabled states set the named ContentPresenter inside
        // the Button's template, so the values apply to that element directly. A pressed button is
        // usually also hovered. Because :pressed is added later, its opacity of 0.85 wins over the
        // 0.92 set for hover.
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Resource("PrimaryGradient")),
            Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF)),
            Set(Visual.OpacityProperty, 0.92)));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary"), ":pressed"),
            Set(ContentPresenter.BackgroundProperty, Resource("PrimaryGradient")),
            Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF)),
            Set(Visual.OpacityProperty, 0.85)));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary"), ":disabled"),
            Set(ContentPresenter.BackgroundProperty, Resource("PrimaryGradient")),
            Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF)),
            Set(Visual.OpacityProperty, 0.55)));
        // An outline button also carries "primary", so it keeps primary's height, radius, font and
        // alignment and only swaps its colours and border. The primary presenter styles still
        // match it. For example, a pressed outline button takes its background from the later
        // outline :pressed style but keeps the 0.85 opacity set by the primary :pressed style.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("primary").Class("outline"),
            Set(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            Set(TemplatedControl.ForegroundProperty, Resource("PrimaryDarkBrush")),
            Set(TemplatedControl.BorderBrushProperty, Resource("PrimaryBrush")),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(1.5))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary").Class("outline"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Resource("SurfaceBrush")),
            Set(ContentPresenter.ForegroundProperty, Resource("PrimaryDarkBrush")),
            Set(ContentPresenter.BorderBrushProperty, Resource("PrimaryBrush"))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary").Class("outline"), ":pressed"),
            Set(ContentPresenter.BackgroundProperty, Resource("SurfaceBrush")),
            Set(ContentPresenter.ForegroundProperty, Resource("PrimaryDarkBrush"))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("primary").Class("outline"), ":disabled"),
            Set(ContentPresenter.BackgroundProperty, Resource("SurfaceBrush")),
            Set(ContentPresenter.ForegroundProperty, Resource("PrimaryDarkBrush")),
            Set(ContentPresenter.BorderBrushProperty, Resource("PrimaryBrush"))));

        // Secondary, text, plain and row buttons
        styles.Add(CreateStyle(Of(typeof(Button)).Class("secondary"),
            Set(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            Set(TemplatedControl.BorderBrushProperty, Resource("LineBrush")),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
            Set(Layoutable.HeightProperty, 48d),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(24)),
            Set(TemplatedControl.FontSizeProperty, 15d),
            Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
        // One rule for three classes gives "text", "row" and "plain" buttons a fully transparent
        // background (the leading alpha byte is 00) and no border. The per-class styles after it
        // then add their own padding, foreground or hover background on top.
        styles.Add(CreateStyle(
            Selectors.Or(
                Of(typeof(Button)).Class("text"),
                Of(typeof(Button)).Class("row"),
                Of(typeof(Button)).Class("plain")),
            Set(TemplatedControl.BackgroundProperty, Solid(0x00FFFFFF)),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(0))));
        // Text buttons get small padding and a 13.5 font. On hover, the presenter switches
        // foreground to PrimaryBrush and keeps a transparent background.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("text"),
            Set(TemplatedControl.ForegroundProperty, Resource("PrimaryDarkBrush")),
            Set(TemplatedControl.FontSizeProperty, 13.5),
            Set(TemplatedControl.PaddingProperty, new Thickness(6, 4, 6, 4))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("text"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Solid(0x00FFFFFF)),
            Set(ContentPresenter.ForegroundProperty, Resource("PrimaryBrush"))));
        // Plain buttons keep a transparent presenter background while hovered and while pressed.
        // No foreground is set here, so the text colour comes from elsewhere.
        styles.Add(CreateStyle(
            Selectors.Or(
                PresenterOf(Of(typeof(Button)).Class("plain"), ":pointerover"),
                PresenterOf(Of(typeof(Button)).Class("plain"), ":pressed")),
            Set(ContentPresenter.BackgroundProperty, Solid(0x00FFFFFF))));
        // Row buttons stretch both the button and its content across the full width and use square
        // corners. This lets a row's content lay out edge to edge, and only hover adds a
        // SurfaceMutedBrush background.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("row"),
            Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            Set(TemplatedControl.PaddingProperty, new Thickness(16, 13, 16, 13)),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(0))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("row"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Resource("SurfaceMutedBrush"))));

        // Power button
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power"),
            Set(Layoutable.WidthProperty, 176d),
            Set(Layoutable.HeightProperty, 176d),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(88)),
            Set(TemplatedControl.BackgroundProperty, Resource("PowerIdleBrush")),
            Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(0))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("power"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Resource("PowerIdleBrush")),
            Set(Visual.OpacityProperty, 0.9)));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("power"), ":disabled"),
            Set(ContentPresenter.BackgroundProperty, Resource("PowerIdleBrush"))));
        // A disabled power button matches the plain :disabled style above. When it also has "on",
        // this later style overrides it, so the button keeps the gradient instead of falling back
        // to the idle brush.
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("power").Class("on"), ":disabled"),
            Set(ContentPresenter.BackgroundProperty, Resource("PrimaryGradient"))));
        // The style is added after the base "power" style, so when the "on" class is present the
        // gradient replaces PowerIdleBrush as the button's background.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power").Class("on"),
            Set(TemplatedControl.BackgroundProperty, Resource("PrimaryGradient"))));
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("power").Class("on"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Resource("PrimaryGradient"))));
        // Descendant matches icon Paths at any depth inside the power button. It enlarges them
        // from the base 20 × 20 to 48 × 48, thickens the stroke from 1.8 to 2.6 and colours it
        // with PrimaryBrush. The "on" rule that follows replaces only the stroke, with a fixed
        // brush.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power").Descendant().OfType(typeof(Path)).Class("icon"),
            Set(Layoutable.WidthProperty, 48d),
            Set(Layoutable.HeightProperty, 48d),
            Set(Shape.StrokeThicknessProperty, 2.6),
            Set(Shape.StrokeProperty, Resource("PrimaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power").Class("on").Descendant().OfType(typeof(Path)).Class("icon"),
            Set(Shape.StrokeProperty, Solid(0xFFFFFFFF))));
        // Text inside the power button uses the secondary text brush. The following "on" style
        // replaces it with a fixed brush, so the label's colour follows the button's state.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power").Descendant().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("power").Class("on").Descendant().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Solid(0xFFFFFFFF))));
        // The halo Ellipse is filled with PowerHaloBrush, and SoftBrush once it has the "on"
        // class. These two styles are independent of the button's own classes, so the halo's "on"
        // must be toggled separately.
        styles.Add(CreateStyle(Of(typeof(Ellipse)).Class("halo"),
            Set(Shape.FillProperty, Resource("PowerHaloBrush"))));
        styles.Add(CreateStyle(Of(typeof(Ellipse)).Class("halo").Class("on"),
            Set(Shape.FillProperty, Resource("SoftBrush"))));

        // A conic brush sweeps once around the ellipse's centre. Every stop keeps the same RGB,
        // and only the leading alpha byte changes: 00 at the start, 30 at 0.55, FF at 0.97, then
        // back to 00 at 1. The result is a faint tail that brightens into a solid head and ends
        // sharply at the seam.
        var cometBrush = new ConicGradientBrush { Angle = 0d };
        cometBrush.GradientStops.Add(new GradientStop { Offset = 0d, Color = Color.FromUInt32(0x002D7FF9) });
        cometBrush.GradientStops.Add(new GradientStop { Offset = 0.55, Color = Color.FromUInt32(0x302D7FF9) });
        cometBrush.GradientStops.Add(new GradientStop { Offset = 0.97, Color = Color.FromUInt32(0xFF2D7FF9) });
        cometBrush.GradientStops.Add(new GradientStop { Offset = 1d, Color = Color.FromUInt32(0x002D7FF9) });
        // Each "comet" Ellipse gets a 5-unit round-capped stroke painted with that brush. The
        // style is held in a variable so its rotation animation can be attached before it is
        // added.
        var comet = CreateStyle(Of(typeof(Ellipse)).Class("comet"),
            Set(Shape.StrokeThicknessProperty, 5d),
            Set(Shape.StrokeLineCapProperty, PenLineCap.Round),
            Set(Shape.StrokeProperty, cometBrush));
        // Rotates from 0 to 360 degrees every 1.2 seconds with the default linear easing, and
        // repeats forever while an Ellipse matches "comet".
        comet.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromSeconds(1.2),
            IterationCount = IterationCount.Infinite,
            Children =
            {
                Frame("0%", Set(RotateTransform.AngleProperty, 0d)),
                Frame("100%", Set(RotateTransform.AngleProperty, 360d))
            }
        });
        styles.Add(comet);

        // Every ripple starts with an opacity of 0. While the late ripple waits out its delay,
        // this base value keeps it invisible, and it also hides the ellipse whenever no animation
        // is running.
        styles.Add(CreateStyle(Of(typeof(Ellipse)).Class("ripple"),
            Set(Shape.FillProperty, Resource("PrimaryBrush")),
            Set(Visual.OpacityProperty, 0d)));
        // Ripples without the "late" class animate at once. The Not selector stops an Ellipse with
        // both classes from matching both animated styles and running two ripple animations.
        var ripple = CreateStyle(Of(typeof(Ellipse)).Class("ripple").Not(Selectors.Class(null, "late")));
        ripple.Animations.Add(CreateRippleAnimation(TimeSpan.Zero));
        styles.Add(ripple);
        // With a 2-second cycle and a 1-second delay, the late ripple runs half a cycle behind the
        // first. Two ellipses therefore spread out alternately, one starting each second.
        var lateRipple = CreateStyle(Of(typeof(Ellipse)).Class("ripple").Class("late"));
        lateRipple.Animations.Add(CreateRippleAnimation(TimeSpan.FromSeconds(1)));
        styles.Add(lateRipple);

        // This style has no setters and exists only to carry the animation. It matches icons
        // inside a power button that has both "busy" and "on" or just "busy". The opacity swings
        // from 1 to 0.35 and back every 2.8 seconds, because Alternate plays each 1.4-second pass
        // in reverse order on the next iteration.
        var busyIcon = CreateStyle(Of(typeof(Button)).Class("power").Class("busy").Descendant().OfType(typeof(Path)).Class("icon"));
        busyIcon.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromSeconds(1.4),
            IterationCount = IterationCount.Infinite,
            Easing = new SineEaseInOut(),
            PlaybackDirection = PlaybackDirection.Alternate,
            Children =
            {
                Frame("0%", Set(Visual.OpacityProperty, 1d)),
                Frame("100%", Set(Visual.OpacityProperty, 0.35))
            }
        });
        styles.Add(busyIcon);

        // Tabs
        styles.Add(CreateStyle(Of(typeof(Button)).Class("tab"),
            Set(TemplatedControl.BackgroundProperty, Solid(0x00FFFFFF)),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Set(TemplatedControl.PaddingProperty, new Thickness(0, 8, 0, 8))));
        // Keeps hovered and pressed tab presenters transparent, so a tab never gets a filled
        // background.
        styles.Add(CreateStyle(
            Selectors.Or(
                PresenterOf(Of(typeof(Button)).Class("tab"), ":pointerover"),
                PresenterOf(Of(typeof(Button)).Class("tab"), ":pressed")),
            Set(ContentPresenter.BackgroundProperty, Solid(0x00FFFFFF))));
        // Inside a tab, icons grow to 22 × 22 and labels shrink to 11, both in the muted brush.
        // The "active" styles added after them override only the colour with PrimaryBrush.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("tab").Descendant().OfType(typeof(Path)).Class("icon"),
            Set(Layoutable.WidthProperty, 22d),
            Set(Layoutable.HeightProperty, 22d),
            Set(Shape.StrokeProperty, Resource("TextMutedBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("tab").Descendant().OfType(typeof(TextBlock)),
            Set(TextBlock.FontSizeProperty, 11d),
            Set(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("tab").Class("active").Descendant().OfType(typeof(Path)).Class("icon"),
            Set(Shape.StrokeProperty, Resource("PrimaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("tab").Class("active").Descendant().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Resource("PrimaryBrush"))));

        // Tags
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag"),
            Set(Border.CornerRadiusProperty, new CornerRadius(6)),
            Set(Decorator.PaddingProperty, new Thickness(5, 2, 5, 2)),
            Set(Border.BackgroundProperty, Resource("SurfaceMutedBrush"))));
        // Child matches only a TextBlock that is the Border's direct child. A TextBlock nested
        // inside a panel within the tag keeps the ordinary text styles.
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Child().OfType(typeof(TextBlock)),
            Set(TextBlock.FontSizeProperty, 11d),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"))));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("danger"),
            Set(Border.BackgroundProperty, Resource("DangerBgBrush"))));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("danger").Child().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Resource("DangerBrush"))));
        // The "warn" tag drops the fill and draws a 1-unit coloured border instead. It also
        // changes the radius from 6 to 9 and the padding from 5,2 to 6,1, overriding the base tag
        // values because it is added later.
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("warn"),
            Set(Border.BackgroundProperty, Solid(0x00FFFFFF)),
            Set(Border.BorderBrushProperty, Solid(0xFFFFA24A)),
            Set(Border.BorderThicknessProperty, new Thickness(1)),
            Set(Border.CornerRadiusProperty, new CornerRadius(9)),
            Set(Decorator.PaddingProperty, new Thickness(6, 1, 6, 1))));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("warn").Child().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Solid(0xFFFF8617))));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("accent"),
            Set(Border.BackgroundProperty, Resource("SoftBrush"))));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tag").Class("accent").Child().OfType(typeof(TextBlock)),
            Set(TextBlock.ForegroundProperty, Resource("PrimaryDarkBrush"))));

        // Settings rows
        styles.Add(CreateStyle(Of(typeof(Border)).Class("icon-badge"),
            Set(Layoutable.WidthProperty, 34d),
            Set(Layoutable.HeightProperty, 34d),
            Set(Border.CornerRadiusProperty, new CornerRadius(10)),
            Set(Border.BackgroundProperty, Resource("SoftBrush")),
            Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("icon-badge").Child().OfType(typeof(Path)).Class("icon"),
            Set(Layoutable.WidthProperty, 18d),
            Set(Layoutable.HeightProperty, 18d),
            Set(Shape.StrokeProperty, Resource("PrimaryBrush")),
            Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
            Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));
        // The negative bottom margin of −4 pulls whatever follows a group heading 4 units closer
        // to it.
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("group"),
            Set(TextBlock.FontSizeProperty, 12.5),
            Set(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush")),
            Set(Layoutable.MarginProperty, new Thickness(6, 4, 0, -4))));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("row-title"),
            Set(TextBlock.FontSizeProperty, 14d),
            Set(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("row-sub"),
            Set(TextBlock.FontSizeProperty, 11.5),
            Set(TextBlock.ForegroundProperty, Resource("TextMutedBrush")),
            Set(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)));
        // Values longer than 150 units wide are cut and end in an ellipsis rather than widening
        // the row.
        styles.Add(CreateStyle(Of(typeof(TextBlock)).Class("row-value"),
            Set(TextBlock.FontSizeProperty, 12.5),
            Set(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush")),
            Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            Set(Layoutable.MaxWidthProperty, 150d),
            Set(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)));
        // A radius of 999 is far above half of any pill's height, so the ends stay fully round
        // however tall the padding and text make it.
        styles.Add(CreateStyle(Of(typeof(Border)).Class("pill"),
            Set(Border.CornerRadiusProperty, new CornerRadius(999)),
            Set(Decorator.PaddingProperty, new Thickness(8, 3, 8, 3)),
            Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("pill").Child().OfType(typeof(TextBlock)),
            Set(TextBlock.FontSizeProperty, 11.5),
            Set(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        styles.Add(CreateStyle(Of(typeof(Border)).Class("tile"),
            Set(Border.BackgroundProperty, Resource("PageBrush")),
            Set(Border.CornerRadiusProperty, new CornerRadius(12)),
            Set(Decorator.PaddingProperty, new Thickness(8)),
            Set(Layoutable.MarginProperty, new Thickness(3))));
        styles.Add(CreateStyle(Of(typeof(Grid)).Class("setting"),
            Set(Layoutable.MarginProperty, new Thickness(16, 6, 16, 6)),
            Set(Layoutable.MinHeightProperty, 40d)));
        // A 1-unit-high filled rectangle inset 48 on the left and 16 on the right, so the line
        // stops short of the row's leading edge.
        styles.Add(CreateStyle(Of(typeof(Rectangle)).Class("divider"),
            Set(Layoutable.HeightProperty, 1d),
            Set(Shape.FillProperty, Resource("LineBrush")),
            Set(Layoutable.MarginProperty, new Thickness(48, 0, 16, 0))));

        // Plans and top-up
        styles.Add(CreateStyle(Of(typeof(Border)).Class("plan-card"),
            Set(Border.BackgroundProperty, Resource("SurfaceBrush")),
            Set(Border.BorderBrushProperty, Resource("LineBrush")),
            Set(Border.BorderThicknessProperty, new Thickness(1.5)),
            Set(Border.CornerRadiusProperty, new CornerRadius(14)),
            Set(Decorator.PaddingProperty, new Thickness(16, 14, 16, 14))));
        // Added after the base plan-card style, so a card with "selected" replaces the LineBrush
        // border with PrimaryBrush and the surface fill with SoftBrush, while keeping the 1.5
        // thickness.
        styles.Add(CreateStyle(Of(typeof(Border)).Class("plan-card").Class("selected"),
            Set(Border.BorderBrushProperty, Resource("PrimaryBrush")),
            Set(Border.BackgroundProperty, Resource("SoftBrush"))));
        styles.Add(CreateStyle(Of(typeof(Button)).Class("chip"),
            Set(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            Set(TemplatedControl.BorderBrushProperty, Resource("LineBrush")),
            Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(16)),
            Set(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)),
            Set(TemplatedControl.FontSizeProperty, 13.5)));
        // Chips stay the same shape when selected. Only the border and text colour change, and the
        // background stays SurfaceBrush.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("chip").Class("selected"),
            Set(TemplatedControl.BorderBrushProperty, Resource("PrimaryBrush")),
            Set(TemplatedControl.ForegroundProperty, Resource("PrimaryDarkBrush"))));
        // Height 34 with radius 17, half the height, gives the button fully round ends. Its
        // colours are fixed ARGB brushes rather than resource keys, so they do not follow resource
        // changes.
        styles.Add(CreateStyle(Of(typeof(Button)).Class("topup"),
            Set(TemplatedControl.BackgroundProperty, Solid(0xFFFF9D4D)),
            Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
            Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(17)),
            Set(Layoutable.HeightProperty, 34d),
            Set(TemplatedControl.PaddingProperty, new Thickness(16, 0, 16, 0)),
            Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
        // On hover, the presenter swaps to a second fixed fill and repeats the foreground so the
        // text colour stays the same.
        styles.Add(CreateStyle(PresenterOf(Of(typeof(Button)).Class("topup"), ":pointerover"),
            Set(ContentPresenter.BackgroundProperty, Solid(0xFFFFA85C)),
            Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
    }

    /// <summary>
    /// Builds one ripple cycle, given how long to wait before the first run. Every call returns a
    /// new Animation, so each ripple style owns its own instance.
    /// </summary>
    private static Animation CreateRippleAnimation(TimeSpan delay)
    {
        // Over 2 seconds, with cubic ease-out, the ellipse grows from 0.95 to 1.18 scale while
        // fading from 0.22 to 0 opacity. Most of the growth happens early in the cycle, and then
        // it snaps back and repeats.
        return new Animation
        {
            Duration = TimeSpan.FromSeconds(2),
            IterationCount = IterationCount.Infinite,
            Easing = new CubicEaseOut(),
            Delay = delay,
            Children =
            {
                Frame("0%",
                    Set(ScaleTransform.ScaleXProperty, 0.95),
                    Set(ScaleTransform.ScaleYProperty, 0.95),
                    Set(Visual.OpacityProperty, 0.22)),
                Frame("100%",
                    Set(ScaleTransform.ScaleXProperty, 1.18),
                    Set(ScaleTransform.ScaleYProperty, 1.18),
                    Set(Visual.OpacityProperty, 0d))
            }
        };
    }

    /// <summary>
    /// Starts a selector chain with no previous selector. OfType matches the exact type only, so a
    /// subclass of Button or TextBlock is not styled by these rules.
    /// </summary>
    private static Selector Of(Type type) => Selectors.OfType(null, type);

    /// <summary>
    /// Adds the given pseudo-class, such as ":pointerover", to the owner, then crosses into its
    /// template to select the ContentPresenter named PART_ContentPresenter. If the control's
    /// template has no element of that type and name, the style matches nothing.
    /// </summary>
    private static Selector PresenterOf(Selector owner, string pseudoClass) =>
        owner.Class(pseudoClass).Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter");

    /// <summary>
    /// Works the same way for TextBox, selecting the template Border named PART_BorderElement while
    /// the owner has the given pseudo-class.
    /// </summary>
    private static Selector BorderElementOf(Selector owner, string pseudoClass) =>
        owner.Class(pseudoClass).Template().OfType(typeof(Border)).Name("PART_BorderElement");

    /// <summary>
    /// The value may be a plain object, a brush or a dynamic resource extension, because Setter
    /// accepts any object.
    /// </summary>
    private static Setter Set(AvaloniaProperty property, object value) => new Setter(property, value);

    /// <summary>
    /// Wraps the key in a DynamicResourceExtension, so each styled control looks the key up in the
    /// resources it can reach and follows later changes, for example a theme switch.
    /// </summary>
    private static object Resource(string key) => new DynamicResourceExtension(key);

    /// <summary>
    /// The uint is read as ARGB, with alpha in the top byte. An immutable brush can be shared by
    /// every setter and control that uses it.
    /// </summary>
    private static IBrush Solid(uint color) => new ImmutableSolidColorBrush(color);

    /// <summary>
    /// Copies the setters into a new Style in the order given. With no setters, the style carries
    /// only the selector and any animations added afterwards, as the ripple and busy-icon styles
    /// do.
    /// </summary>
    private static Style CreateStyle(Selector selector, params SetterBase[] setters)
    {
        var style = new Style { Selector = selector };
        foreach (var setter in setters)
        {
            style.Setters.Add(setter);
        }
        return style;
    }

    private static KeyFrame Frame(string cue, params IAnimationSetter[] setters)
    {
        // The cue text, such as "0%" or "100%", is parsed with the invariant culture, so the
        // result does not depend on the user's regional number format.
        var frame = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
        foreach (var setter in setters)
        {
            frame.Setters.Add(setter);
        }
        return frame;
    }
}
