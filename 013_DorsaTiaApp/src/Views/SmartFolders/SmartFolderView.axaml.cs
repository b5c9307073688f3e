/*
 * Code-behind for a user control that only loads its XAML.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views.SmartFolders;

public partial class SmartFolderView : UserControl
{
    public SmartFolderView()
    {
        InitializeComponent();
    }
}
