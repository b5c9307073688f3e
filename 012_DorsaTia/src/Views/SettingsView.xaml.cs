/*
 * Code-behind for a settings panel built from expanders. Once the panel is loaded, it listens on
 * the default messenger for three kinds of request and answers each by opening one expander and
 * collapsing others, so the requested section is in view. It also retypes DataContext as
 * SettingsViewModel and hands that view model the application's main window when the context
 * changes. Mouse-wheel scrolling over the panel's left strip moves faster than the default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Casts base.DataContext; null passes through, and a value of any other type makes the
        /// getter throw InvalidCastException.
        /// </summary>
        public new SettingsViewModel DataContext
        {
            get { return (SettingsViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public SettingsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registration happens on Loaded rather than in the constructor, so messages sent before
        /// the control is loaded are not received here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Messages.SetHomeLocationRequestedMessage>(this, new Action<Messages.SetHomeLocationRequestedMessage>(this.OnSetHomeLocationRequested));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Messages.InstallGpsBabelRequestedMessage>(this, new Action<Messages.InstallGpsBabelRequestedMessage>(this.OnInstallGpsBabelRequested));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Messages.OpenSettingsMessage>(this, new Action<Messages.OpenSettingsMessage>(this.OnOpenSettingsRequested));
        }

        /// <summary>
        /// A message without a section is ignored and leaves every expander as it is; otherwise all
        /// thirteen expanders are collapsed first, so at most one stays open.
        /// </summary>
        private void OnOpenSettingsRequested(Messages.OpenSettingsMessage message)
        {
            if (!message.ActiveSection.HasValue)
            {
                return;
            }

            this.expanderUserProfile.IsExpanded = false;
            this.expanderGeneralSettings.IsExpanded = false;
            this.expanderRouting.IsExpanded = false;
            this.expanderDevice.IsExpanded = false;
            this.expanderEBooks.IsExpanded = false;
            this.expanderImportExport.IsExpanded = false;
            this.expanderTrackAnimation.IsExpanded = false;
            this.expanderVideoRendering.IsExpanded = false;
            this.expanderInfo.IsExpanded = false;
            this.expanderDiagnostics.IsExpanded = false;
            this.expanderGarage.IsExpanded = false;
            this.expanderDatabase.IsExpanded = false;
            this.expanderOfflineMaps.IsExpanded = false;

            // Each handled section opens its matching expander: Ads opens expanderEBooks,
            // AnimateRoute opens expanderTrackAnimation and RenderVideo opens
            // expanderVideoRendering. A value with no case leaves every expander collapsed.
            switch (message.ActiveSection.Value)
            {
                case SettingsActiveSectionEnum.OfflineMaps:
                    this.expanderOfflineMaps.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.UserProfile:
                    this.expanderUserProfile.IsExpanded = true;
                    break;
                    
                case SettingsActiveSectionEnum.GeneralSettings:
                    this.expanderGeneralSettings.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Routing:
                    this.expanderRouting.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Device:
                    this.expanderDevice.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Ads:
                    this.expanderEBooks.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.ImportExport:
                    this.expanderImportExport.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.AnimateRoute:
                    this.expanderTrackAnimation.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.RenderVideo:
                    this.expanderVideoRendering.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Info:
                    this.expanderInfo.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Diagnostics:
                    this.expanderDiagnostics.IsExpanded = true;
                    break;

                case SettingsActiveSectionEnum.Database:
                    this.expanderDatabase.IsExpanded = true;
                    break;
                    
                case SettingsActiveSectionEnum.Garage:
                    this.expanderGarage.IsExpanded = true;
                    break;
            }
        }

        /// <summary>
        /// Opens the general settings expander and collapses seven others; the user profile,
        /// diagnostics, garage, database and offline maps expanders keep their current state. The
        /// message content is not read.
        /// </summary>
        private void OnSetHomeLocationRequested(Messages.SetHomeLocationRequestedMessage message)
        {
            this.expanderGeneralSettings.IsExpanded = true;
            this.expanderRouting.IsExpanded = false;
            this.expanderDevice.IsExpanded = false;
            this.expanderEBooks.IsExpanded = false;
            this.expanderImportExport.IsExpanded = false;
            this.expanderTrackAnimation.IsExpanded = false;
            this.expanderVideoRendering.IsExpanded = false;
            this.expanderInfo.IsExpanded = false;
        }

        /// <summary>
        /// Follows the same pattern as the home-location handler but opens the import/export
        /// expander instead of the general settings one.
        /// </summary>
        private void OnInstallGpsBabelRequested(Messages.InstallGpsBabelRequestedMessage message)
        {
            this.expanderImportExport.IsExpanded = true;
            this.expanderGeneralSettings.IsExpanded = false;
            this.expanderRouting.IsExpanded = false;
            this.expanderDevice.IsExpanded = false;
            this.expanderEBooks.IsExpanded = false;
            this.expanderTrackAnimation.IsExpanded = false;
            this.expanderVideoRendering.IsExpanded = false;
            this.expanderInfo.IsExpanded = false;
        }

        /// <summary>
        /// Only wheel events whose pointer lies less than 300 units from the control's left edge
        /// are handled. Each notch scrolls eight lines whatever the size of Delta, and marking the
        /// event handled keeps the default wheel scrolling from also running. A Delta of zero is
        /// left unhandled.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var pos = e.GetPosition(this);
            if (pos.X >= 300)
            {
                return;
            }

            if (e.Delta > 0)
            {
                this.scrollViewer.LinesUp(8);
                e.Handled = true;
            }
            else if (e.Delta < 0)
            {
                this.scrollViewer.LinesDown(8);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on each data context change; the view model receives Application.Current.MainWindow
        /// rather than this control, and a null context is skipped.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                this.DataContext.View = Application.Current.MainWindow;
            }
        }
    }
}
