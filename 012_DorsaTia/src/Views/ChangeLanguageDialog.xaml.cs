/*
 * Code-behind for a borderless language-selection dialog. When loaded, it fits itself to the
 * screen, creates its own ChangeLanguageViewModel and gives it a reference back to the window,
 * copies the edition flag from the license manager, and focuses the language list. Cancel closes
 * the dialog, and dragging on the root grid or the window surface moves it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// ChangeLanguageDialog.xaml 的交互逻辑
	/// </summary>
	public partial class ChangeLanguageDialog : Window
	{
		public ChangeLanguageViewModel DataContext
		{
			get { return (ChangeLanguageViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}
		/// <summary>
		/// Defaults to true until OnLoaded replaces it with the value from LicenseManager.
		/// </summary>
		public static readonly DependencyProperty IsFreeEditionProperty = DependencyProperty.Register("IsFreeEdition", typeof(bool), typeof(ChangeLanguageDialog), new PropertyMetadata(true));
		public bool IsFreeEdition
		{
			get { return (bool)GetValue(IsFreeEditionProperty); }
			set { SetValue(IsFreeEditionProperty, value); }
		}

		public ChangeLanguageDialog()
		{
			InitializeComponent();

			if (MainViewModel.Current != null)
				this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.FitToScreen();

			DataContext = new ChangeLanguageViewModel();
			DataContext.View = this;

			IsFreeEdition = LicenseManager.Current.IsFreeEdition;

			cboLanguages.Focus();
		}
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.Source as Grid)?.Name == "layoutRoot")
				this.DragMove();
			else if ((e.Source as Window)?.Name == "this")
				this.DragMove();
		}
	}
}
