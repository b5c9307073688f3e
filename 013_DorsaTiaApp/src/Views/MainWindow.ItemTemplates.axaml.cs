/*
 * Two static item templates, shared by every instance of the window, render any list item as a
 * plain text block.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private static readonly FuncDataTemplate<object> DisplayNameItemTemplate = new((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DisplayName")
        });

    /// <summary>
    /// With no path, the binding passes the whole item to the converter, which produces the
    /// displayed text.
    /// </summary>
    private static readonly FuncDataTemplate<object> RoutingProfileItemTemplate = new((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding { Converter = RoutingProfileNameConverter.Instance }
        });
}
