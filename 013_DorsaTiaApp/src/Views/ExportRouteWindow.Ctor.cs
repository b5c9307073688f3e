namespace DorsaTia.App.Views;

public partial class ExportRouteWindow
{
    /// <summary>Only for the XAML loader; the program opens the window with its options and routes.</summary>
    public ExportRouteWindow()
    {
        InitializeComponent();
    }
}
