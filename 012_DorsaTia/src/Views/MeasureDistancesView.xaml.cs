/*
 * Code-behind for a window that is hidden instead of destroyed when its Closing event fires, so
 * the same instance can be shown again. On load it fits itself to the screen, hands itself and a
 * close action to its view model, and subscribes to zoom-change messages until unloaded. Display
 * setting changes also refit it. Both the CloseCommand path and the Closing handler let the view
 * model run BeforeClose first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class MeasureDistancesView
    {
        #region Public properties

        /// <summary>
        /// Gets the ViewModel
        /// </summary>
        public new MeasureDistancesViewModel DataContext
        {
            get => (MeasureDistancesViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        #region CloseCommand

        /// <summary>
        /// Specifies the command to close the dialog
        /// </summary>
        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // Created once on first access and cached in closeCommand; CanExecute always
                // returns true, so the command is never disabled.
                return closeCommand ??= new CommandHandler(() => { ExecuteCloseCommand(); }, () => { return true; });
            }
        }

        /// <summary>
        /// Executes the CloseCommand
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // Marks the view model hidden and lets it run BeforeClose before the window goes.
            // Close then raises Closing, which OnClosing, as a Closing handler, cancels and turns
            // into a Hide.
            if (DataContext != null)
            {
                DataContext.IsVisible = false;
                DataContext.BeforeClose(null);
            }

            Close();
        }
        #endregion

        #endregion
        #region Constructor

        public MeasureDistancesView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

            //// Register to the SystemEvents DisplaySettingsChanged
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        #endregion

        #region Private Event handlers

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            //// Attach the view to the viewmodel
            if (DataContext != null)
            {
                DataContext.View = this;
                // Set only when the view model has no close action yet, so an action supplied
                // elsewhere is kept.
                DataContext.CloseAction ??= () => ExecuteCloseCommand();
            }

            #region MessengerInstance.Register

            // Lets later UIZoomFactorChangedMessage broadcasts rescale the open window; OnUnloaded
            // removes this registration.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            #endregion

        }

        #region Unloaded

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            #region MessengerInstance.Unregister

            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            #endregion
        }
        #endregion

        #region OnUiZoomFactorChanged

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        #endregion

        #region OnMouseLeftButtonDown

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
            else if (e.Source is DockPanel)
            {
                DragMove();
            }
            else if (e.Source is TextBlock)
            {
                DragMove();
            }
        }

        #endregion

        #region OnClosing

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.BeforeClose(null);
            }

            // Cancelling the close and hiding keeps the window object and its view model alive, so
            // the same instance can be shown again.
            e.Cancel = true;
            Hide();
        }
        #endregion
        #endregion
    }
}
