/*
 * Code-behind for a user control whose constructor just loads its markup layout.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class ManeuverListView : UserControl
{
    public ManeuverListView()
    {
        this.InitializeComponent();
    }
}
