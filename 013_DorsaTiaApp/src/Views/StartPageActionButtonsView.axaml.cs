/*
 * Avalonia user control whose content is defined entirely by its markup.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class StartPageActionButtonsView : UserControl
{
    public StartPageActionButtonsView()
    {
        // Loads the paired markup into this control.
        InitializeComponent();
    }
}
