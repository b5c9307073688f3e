/*
 * Backs a dialog for editing garage data, passing through the garage and routing profile view
 * models held by the shared MainViewModel. Closing sends a SettingsChangedMessage through the MVVM
 * Light messenger and then calls CloseAction, which the view must assign first.
 */
using System;
using System.Windows.Input;

using Action = System.Action;

using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Messages;

using GalaSoft.MvvmLight.Messaging;

namespace DorsaTia.ViewModels
{
    public class GarageEditDialogViewModel : ViewModelBase, IWindowPersistance
    {
        private ICommand closeCommand;

        #region Properties

        // Action to close the dialog
        public Action CloseAction { get; set; }

        // IWindowPersistance
        public string PersistanceName => "GarageEditDialogView";

        // MainViewModel
        public MainViewModel MainViewModel { get; }

        #endregion Properties

        #region Constructor

        public GarageEditDialogViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        #endregion Constructor

        #region Bindings

        /// <summary>
        /// Read on each access, so it follows whatever GarageViewModel the routing options hold at
        /// that moment.
        /// </summary>
        public GarageViewModel GarageViewModel => MainViewModel.RoutingOptionsViewModel.GarageViewModel;

        public RoutingProfilesViewModel RoutingProfilesViewModel => MainViewModel.RoutingOptionsViewModel.RoutingProfilesViewModel;

        #endregion Bindings

        #region Commands

        public ICommand CloseCommand
        => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
        /// <summary>
        /// The message is sent before the window closes; an unset CloseAction throws here, after
        /// the message has already gone out.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // Save settings
            Messenger.Default.Send(new SettingsChangedMessage());

            // Close window
            CloseAction();
        }

        #endregion Commands
    }
}
