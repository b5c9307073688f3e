using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Views;

public class StartPagePopupsView : UserControl
{
  public StartPagePopupsView()
  {
    InitializeComponent();
  }

  [ExcludeFromCodeCoverage]
  [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.7.0")]
  public void InitializeComponent(bool loadXaml = true)
  {
    if (loadXaml)
      AvaloniaXamlLoader.Load(this);
  }
}
