/*
 * Hosts language selection for a ChangeLanguageViewModel and lets that view model close the window
 * with a result.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
	/// <summary>
	/// Change Language Dialog.
	/// </summary>
	public partial class ChangeLanguageDialog : Window
	{
		public ChangeLanguageDialog()
		{
			InitializeComponent();
		}

		public ChangeLanguageDialog(ChangeLanguageViewModel vm) : this()
		{
			DataContext = vm;
			// The view model calls Schliessen to end the dialog, and its result becomes the
			// dialog's return value.
			vm.Schliessen = result => Close(result);
		}

		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
		}
	}

}
