using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels;

public partial class ViewModelBase : ObservableObject
{
}
