/*
 * Code-behind for a user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views.Video;

public partial class CockpitView : UserControl
{
    public CockpitView()
    {
        InitializeComponent();
    }
}
