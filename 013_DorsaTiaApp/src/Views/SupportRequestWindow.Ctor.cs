using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class SupportRequestWindow
{
    public SupportRequestWindow(SupportRequestViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        // The view model asks the view to close and to show the screenshot preview.
        viewModel.RequestClose += OnRequestClose;
        viewModel.RequestShowScreenshot += OnRequestShowScreenshot;
    }
}
