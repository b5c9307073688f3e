/*
 * Backs a URL text box. SearchCommand opens a modal browser seeded with the current Url and two
 * feature flags, and takes the browser's final address back only when the dialog returns true.
 * DeleteCommand sets Url to null. Both commands are built on first access, cached and always
 * enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class SearchWebTextboxViewModel : ViewModelBase
    {
        public SearchWebTextboxViewModel(string url) 
		{
			Url = url;
		}

		public override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}

		#region Url
		private string url;
		public string Url
		{
			get { return url; }
			set { SetProperty(ref url, value); }
		}
		#endregion

		#region IsCopyUrlAndExitEnabled
		private bool isCopyUrlAndExitEnabled;
		public bool IsCopyUrlAndExitEnabled
		{
			get { return isCopyUrlAndExitEnabled; }
			set { SetProperty(ref isCopyUrlAndExitEnabled, value); }
		}
		#endregion

		#region IsCreatePOIEnabled
		private bool isCreatePOIEnabled;
		public bool IsCreatePOIEnabled
		{
			get { return isCreatePOIEnabled; }
			set { SetProperty(ref isCreatePOIEnabled, value); }
		}
		#endregion

		#region SearchCommand

		private ICommand searchCommand;

		public ICommand SearchCommand
		{
			get
			{
				// The command is created once and reused, so every binding gets the same command
				// instance.
				if(searchCommand == null)
					searchCommand = new CommandHandler(() => ExecuteSearchCommand(), () => IsSearchCommandEnabled);

				return searchCommand;
			}
		}

		private bool IsSearchCommandEnabled => true;

		private void ExecuteSearchCommand()
		{
			try
			{
				var window = new ModalBrowserView2("SearchWebTextboxView");
				window.Title = "Dorsatia";
				window.Url = this.Url;
				window.IsCopyUrlAndExitEnabled = IsCopyUrlAndExitEnabled;
				window.IsCreatePOIEnabled = IsCreatePOIEnabled;
				// The window binds to its own properties, which is why its Url and flags are set
				// directly rather than through this view model.
				window.DataContext = window;
				// ShowDialog returns a nullable bool and GetValueOrDefault treats null as false,
				// so a cancelled or closed dialog leaves Url unchanged.
				if(window.ShowDialog().GetValueOrDefault())
				{
					Url = window.CurrentUrl;
				}
			}
			catch(Exception ex)
			{
				// Any failure while creating or showing the window is shown to the user in a
				// message box instead of propagating out of the command.
				MessageBoxEx.Show("ExecuteSearchCommand failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion // SearchCommand

		#region DeleteCommand

		private ICommand deleteCommand;

		public ICommand DeleteCommand
		{
			get
			{
				if(deleteCommand == null)
					deleteCommand = new CommandHandler(() => ExecuteDeleteCommand(), () => IsDeleteCommandEnabled);

				return deleteCommand;
			}
		}

		private bool IsDeleteCommandEnabled => true;

		private void ExecuteDeleteCommand()
		{
			Url = null;
		}
		#endregion // DeleteCommand
	}
}
