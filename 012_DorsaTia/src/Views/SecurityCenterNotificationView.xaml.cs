namespace DorsaTia.Views
{
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Input;

	using DorsaTia.Commands;
	using DorsaTia.Extensions;
	using DorsaTia.Helpers;
	using DorsaTia.ViewModels;

	/// <summary>
	///   The security center notification dialog.
	/// </summary>
	public partial class SecurityCenterNotificationView
	{
		private ICommand showOnlineHelpCommand;

		/// <summary>
		/// Without an explicit owner the main window becomes the owner, so the notice stays in
		/// front of the application.
		/// </summary>
		public static void Show(Window owner)
		{
			(new SecurityCenterNotificationView
			{
				Owner = owner ?? MainViewModel.GetMainWindow()
			}).Show();
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="SecurityCenterNotificationView" /> class.
		/// </summary>
		public SecurityCenterNotificationView()
		{
			this.InitializeComponent();

			// Scaling is skipped while no main view model exists, so the notice shows at its
			// unscaled size.
			if (MainViewModel.Current != null)
			{
				this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
			}
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="SecurityCenterNotificationView" /> control.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   The <see cref="RoutedEventArgs" /> instance containing the event data.
		/// </param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Focus on OK lets Enter dismiss the notice right away.
			this.buttonOk.Focus();
		}

		#region  Private members - ---------------------------------------------------------
		/// <summary>
		///   Show help.
		/// </summary>
		public ICommand ShowOnlineHelpCommand
		{
			get
			{
				// The command is created once on first access and cached, so bindings always get
				// the same instance.
				return this.showOnlineHelpCommand ?? (this.showOnlineHelpCommand = new CommandHandler(() => this.ExecuteShowOnlineHelpCommand(), () => true));
			}
		}

		// ReSharper disable once UnusedMember.Local
		// ReSharper disable once InconsistentNaming
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		///   Execute show help.
		/// </summary>
		private void ExecuteShowOnlineHelpCommand()
		{
			OfflineHelpHelper.OpenInDefaultBrowser("installation");
		}

		/// <summary>
		/// OnClick buttonShowSecurityCenter_Click : Action when buttonShowSecurityCenter is clicked
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private void buttonShowSecurityCenter_Click(object sender, RoutedEventArgs e)
		{
			// The ms-settings URI is handled by the shell, which opens the Windows security
			// settings page.
			Process.Start("ms-settings:windowsdefender");
		} // buttonShowSecurityCenter_Click


		#endregion // Private members --------------------------------------------------------
	}
}
