/*
 * Shows an end user license agreement dialog and loads its text from a culture-specific file. The
 * static ShowDialog builds the view model and view, decides whether cancelling is allowed, loads
 * the text, and blocks until the dialog closes. Changing the selected culture reloads the text
 * through the OnPropertyChanged override. Closing runs CloseAction, while cancelling asks for
 * confirmation, runs CancelAction and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class EulaViewModel : ViewModelBase
    {
        private string eulaText;
        private UiCulture currentUiCulture;
        private ICommand closeCommand;
        private ICommand cancelCommand;

        /// <summary>
        /// Nothing is shown when the persisted DisplayEulaView setting is off, unless
        /// forceShowDialog is set. A forced dialog also disables cancel, so the user can only close
        /// it.
        /// </summary>
        public static void ShowDialog(Window owner, MainViewModel mainViewModel, bool forceShowDialog = false)
        {
            if (Settings.Default.DisplayEulaView || forceShowDialog)
            {
                EulaViewModel viewModel = new EulaViewModel(mainViewModel);
                EulaView eulaView = new EulaView();
                eulaView.Owner = owner;
                eulaView.DataContext = viewModel;
                viewModel.IsCancelEnabled = !forceShowDialog;
                // The text is loaded before ShowDialog because ShowDialog blocks until the window
                // closes.
                viewModel.RefreshEula();
                eulaView.ShowDialog();
                MainViewModel.Current.EnsureMainWindowsOnTop();
            }
        }

        public EulaViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public MainViewModel MainViewModel { get; }

        public List<RouteViewModel> Routes { get; private set; }

        public Action CancelAction { get; set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Reloads the text when a notification for CurrentUiCulture passes through here, before
        /// the base notification is raised.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(CurrentUiCulture))
                RefreshEula();

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Tries the culture's file first, then Eula.txt in the same folder. If the folder or both
        /// files are missing, EulaText keeps its previous value. With no culture selected, the
        /// current UI culture is used.
        /// </summary>
        internal void RefreshEula()
        {
            try
            {
                var eulaFolder = PathHelper.GetEulaFolder();
                if (System.IO.Directory.Exists(eulaFolder))
                {
                    var culture = CurrentUiCulture != null ? CurrentUiCulture.ISOCode : UiCulture.CurrentCulture.ISOCode;
                    // For example, an ISOCode of fr gives EULA-[fr].txt.
                    var eulaPath = System.IO.Path.Combine(eulaFolder, $"EULA-[{culture}].txt");
                    if (System.IO.File.Exists(eulaPath))
                        EulaText = System.IO.File.ReadAllText(eulaPath);
                    else
                    {
                        var eulaDefaultPath = System.IO.Path.Combine(eulaFolder, $"Eula.txt");
                        if (System.IO.File.Exists(eulaDefaultPath))
                            EulaText = System.IO.File.ReadAllText(eulaDefaultPath);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading replaces the text with a fixed message instead of
                // propagating.
                EulaText = "Loading the end user license agreement failed.";
            }
        }

        private bool isCancelEnabled = true;

        public bool IsCancelEnabled
        {
            get { return isCancelEnabled; }
            set { SetProperty(ref isCancelEnabled, value); }
        }


        public string EulaText
        {
            get { return eulaText; }
            set { SetProperty(ref eulaText, value); }
        }

        /// <summary>
        /// Reads and writes the persisted setting directly, and saves and notifies only when the
        /// value actually changes.
        /// </summary>
        public bool IsDisplayEulaViewEnabled
        {
            get { return Settings.Default.DisplayEulaView; }
            set 
            {
                if(Settings.Default.DisplayEulaView != value)
                {
                    Settings.Default.DisplayEulaView = value;
                    Settings.Default.Save();

                    OnPropertyChanged(nameof(IsDisplayEulaViewEnabled));
                }
             }
        }

        /// <summary>
        /// A new list sorted by display name is built on every read.
        /// </summary>
        public List<UiCulture> UiCultures { get { return UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList(); } }

        public UiCulture CurrentUiCulture
        {
            get { return currentUiCulture; }
            set { SetProperty(ref currentUiCulture, value); }
        }
        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; })); }
        }

        private void ExecuteCloseCommand()
        {
            CloseAction.Invoke();
        }

        public ICommand CancelCommand
        {
            // Can-execute reads IsCancelEnabled, so a forced dialog leaves cancel disabled.
            get { return cancelCommand ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => { return IsCancelEnabled; })); }
        }

        private void ExecuteCancelCommand()
        {
            // Answering No keeps the dialog open and the application running.
            if (MessageBoxEx.Show(Resources.Text_SureToExitApplication, Resources.Text_ExitApplication, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No) 
                return;

            CancelAction.Invoke();
            // The process exits with code -1 right after CancelAction runs.
            Environment.Exit(-1);
        }
    }
}
