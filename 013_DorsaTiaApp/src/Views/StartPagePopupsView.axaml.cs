using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class StartPagePopupsView : UserControl
{
  public StartPagePopupsView()
  {
    InitializeComponent();
  }
}
