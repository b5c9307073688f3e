/*
 * Shows the start page window and backs its settings checkbox and its help, terms, quick-start and
 * video commands. The static ShowDialog first opens the export route manager if needed and runs
 * the device selector. It then creates a new view and view model each time the page is shown.
 * Command failures are only traced, while a failure in ShowDialog is also shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class StartPageDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The page appears when the DisplayStartPage setting is on or forceShowDialog is true, and
        /// it opens with Show, so this method does not wait for it to close. The device selector is
        /// always called with forceShowDialog false, whatever the caller passed.
        /// </summary>
        public static void ShowDialog(Window owner, bool forceShowDialog = false)
        {
            try
            {
                if (!ExportRouteManager.Current.IsOpen)
                {
                    ExportRouteManager.Current.Open();
                }
                DeviceSelectorViewModel.ShowDialog(owner, MainViewModel.Current, forceShowDialog: false);
                if (Settings.Default.DisplayStartPage || forceShowDialog)
                {
                    var startPageDialogView = new StartPageDialogView { Owner = owner, DataContext = new StartPageDialogViewModel() };
                    startPageDialogView.Show();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StartPageDialogViewModel.ShowDialog faield: {ex}", "Error");
                MessageBox.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void OnViewChanged(Window view)
        {
            base.OnViewChanged(view);
        }

        /// <summary>
        /// Reads and writes the setting directly and saves it at once, so turning it off stops
        /// later non-forced ShowDialog calls from showing the page.
        /// </summary>
        public bool IsDisplayStartPageEnabled
        {
            get => Settings.Default.DisplayStartPage;
            set
            {
                Settings.Default.DisplayStartPage = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(IsDisplayStartPageEnabled));
            }
        }

        #region ShowTermsOfUseCommand

        private ICommand showTermsOfUseCommand;
        /// <summary>
        /// Can execute only while offline mode is off, since the topic is a web page.
        /// </summary>
        public ICommand ShowTermsOfUseCommand => showTermsOfUseCommand ?? (showTermsOfUseCommand = new CommandHandler(() => ExecuteShowTermsOfUseCommand(), () => !MainViewModel.Current.IsOfflineModeActive));

        void ExecuteShowTermsOfUseCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.route-planner.example/terms-of-use");
        }
        #endregion

        #region ShowOnlineHelpCommand

        private ICommand showOnlineHelpCommand;
        public ICommand ShowOnlineHelpCommand => showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => true));

        /// <summary>
        /// A UI culture of de-DE selects the German help topic, and every other culture gets the
        /// English one.
        /// </summary>
        void ExecuteShowOnlineHelpCommand()
        {
            if (UiCulture.CurrentCulture.ISOCode == "de-DE")
            {
                HelpManager.DisplayHelpTopic("https://www.route-planner.example/help-de");
            }
            else
            {
                HelpManager.DisplayHelpTopic("https://www.route-planner.example/help-en");
            }
        }
        #endregion

        #region OpenJumpstartCommand

        private ICommand openJumpstartCommand;
        public ICommand OpenJumpstartCommand => openJumpstartCommand ?? (openJumpstartCommand = new CommandHandler(() => ExecuteOpenJumpstartCommand(), () => true));

        /// <summary>
        /// The quick-start view is owned by the main window, not by this start page.
        /// </summary>
        void ExecuteOpenJumpstartCommand()
        {
            try
            {
                JumpStartViewModel.Show(MainViewModel.GetMainWindow(), forceShowDialog: true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StartPageDialogViewModel.ExecuteOpenJumpstartCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region OpenVideoCommand

        private ICommand openVideoCommand;
        /// <summary>
        /// The command parameter is cast to string in the lambda, outside the try below, so a
        /// non-string parameter throws there instead of being traced.
        /// </summary>
        public ICommand OpenVideoCommand => openVideoCommand ?? (openVideoCommand = new CommandHandler(name => ExecuteOpenVideoCommand((string)name), () => true));

        void ExecuteOpenVideoCommand(string name)
        {
            try
            {
                JumpStartViewModel.ShowVideo(MainViewModel.GetMainWindow(), name);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StartPageDialogViewModel.ExecuteOpenVideoCommand failed: {ex}", "Error");
            }
        }
        #endregion
    }
}
