using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Data;

namespace DorsaTia.App.Views.HashTags;

/// <summary>
/// Zeigt Hash-Tags als pillenförmige Buttons in einem WrapPanel an.
/// Ein Handler, der im Button-Click aufgerufen wird.
/// </summary>
public partial class HashTagLinkView : UserControl
{
    /// <summary>
    /// Wird für jeden Tag-Button registriert; ruft den Hash-Tag und die ActionType
    /// auf, damit der Consumer den Filter ausführen kann.
    /// </summary>
    public static Action<string, HashTagLinkAction>? ClickHandler { get; set; }

    /// <summary>
    /// Hash-Tags, wie sie in einem Tracks- oder Routes-String stehen.
    /// </summary>
    public static readonly StyledProperty<string?> HashTagsProperty =
        AvaloniaProperty.Register<HashTagLinkView, string?>(nameof(HashTags));

    /// <summary>
    /// Welche Aktion beim Click auf einen Tag ausgeführt wird.
    /// Default: Track- und Route-Filter auf den geklickten Tag setzen.
    /// </summary>
    public static readonly StyledProperty<HashTagLinkAction> ActionTypeProperty =
        AvaloniaProperty.Register<HashTagLinkView, HashTagLinkAction>(
            nameof(ActionType),
            HashTagLinkAction.FilterTracksAndRoutes);

    /// <summary>
    /// Zentriert die Tags horizontal in der verfügbaren Breite.
    /// </summary>
    public static readonly StyledProperty<bool> IsCenteredProperty =
        AvaloniaProperty.Register<HashTagLinkView, bool>(nameof(IsCentered));

    /// <summary>
    /// Wenn aktiv, werden Tags auf max. 14 Zeichen gekürzt.
    /// </summary>
    public static readonly StyledProperty<bool> CompactProperty =
        AvaloniaProperty.Register<HashTagLinkView, bool>(nameof(Compact));

    public string? HashTags
    {
        get => GetValue(HashTagsProperty);
        set => SetValue(HashTagsProperty, value);
    }

    public HashTagLinkAction ActionType
    {
        get => GetValue(ActionTypeProperty);
        set => SetValue(ActionTypeProperty, value);
    }

    public bool IsCentered
    {
        get => GetValue(IsCenteredProperty);
        set => SetValue(IsCenteredProperty, value);
    }

    public bool Compact
    {
        get => GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    /// <summary>
    /// Setzt die FlowDirection des WrapPanel, ohne den App-Kontext zu beeinflussen.
    /// </summary>
    public static readonly StyledProperty<FlowDirection> CustomFlowDirectionProperty =
        AvaloniaProperty.Register<HashTagLinkView, FlowDirection>(
            nameof(CustomFlowDirection),
            FlowDirection.LeftToRight);

    public FlowDirection CustomFlowDirection
    {
        get => GetValue(CustomFlowDirectionProperty);
        set => SetValue(CustomFlowDirectionProperty, value);
    }

    /// <summary>
    /// Maximale Anzahl Zeichen pro Tag im Compact-Modus.
    /// </summary>
    public const int CompactMaxChars = 14;

    public HashTagLinkView()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Changing the tag string or Compact rebuilds all chips. IsCentered and
        // CustomFlowDirection only adjust the existing panel.
        if (change.Property == HashTagsProperty || change.Property == CompactProperty)
        {
            RebuildChips();
        }
        else if (change.Property == IsCenteredProperty)
        {
            ChipPanel.HorizontalAlignment = IsCentered
                ? HorizontalAlignment.Center
                : HorizontalAlignment.Left;
        }
        else if (change.Property == CustomFlowDirectionProperty)
        {
            ChipPanel.FlowDirection = CustomFlowDirection;
        }
    }

    private void RebuildChips()
    {
        // All old buttons and their click handlers are discarded before the rebuild.
        ChipPanel.Children.Clear();

        // Tags are sorted with the current culture, so the chip order can differ between UI
        // languages.
        var tags = HashTagHelper.Parse(HashTags)
            .OrderBy(t => t, StringComparer.CurrentCulture);
        foreach (var tag in tags)
        {
            // Example: a 20-character tag shows its first 14 characters when Compact is on, while
            // Tag, the tooltip and the click still use the full tag.
            var displayText = Compact && tag.Length > CompactMaxChars
                ? tag[..CompactMaxChars]
                : tag;

            var button = new Button
            {
                Content = displayText,
                Tag = tag,
                FlowDirection = FlowDirection.LeftToRight
            };
            button.Classes.Add(Compact ? "chipflat" : "chip");

            ToolTip.SetTip(button, tag);

            button.Click += (_, _) =>
            {
                // ActionType is read when the chip is clicked, not when it was built. ClickHandler
                // is static, so one handler serves every HashTagLinkView, and clicks are ignored
                // while it is null.
                ClickHandler?.Invoke(tag, ActionType);
            };

            ChipPanel.Children.Add(button);
        }
    }
}
