/*
 * View model for a small collapse/expand toggle whose collapsed state can be driven three ways: by
 * its own commands, by matching settings values, and by CollapseMessage broadcasts from elsewhere.
 * The constructor sets name, orientation and message name, sizes the control from the orientation,
 * reads the initial state from settings, and then subscribes to the messenger. The commands flip
 * IsCollapsed locally and then broadcast the new state under this control's Name. Incoming
 * messages change the state only when their name equals CollapseMessageExternalName, so one
 * control can follow another control or another part of the UI.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Properties;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class CollapseControlViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Bound collapsed/expanded state; set by the commands, by settings lookup and by incoming
        /// messages, whichever runs last.
        /// </summary>
        private bool isCollapsed;
        /// <summary>
        /// Key that both selects which setting seeds the state and filters which incoming
        /// CollapseMessage instances apply.
        /// </summary>
        private string collapseMessageExternalName;

        private double width;
        private double height;
        private string name;
        private Orientation orientation;

        private ICommand collapseCommand;
        private ICommand expandCommand;

        #endregion

        #region Public Properties

        public bool IsCollapsed
        {
            get { return this.isCollapsed; }
            set { this.SetProperty(ref this.isCollapsed, value); }
        }

        public string CollapseMessageExternalName
        {
            get => this.collapseMessageExternalName;
            set
            {
                // Re-reads settings only when the name really changed, so assigning the same name
                // again keeps a state set by a command or message.
                if (this.SetProperty(ref this.collapseMessageExternalName, value))
                {
                    this.ApplyCollapsedStateFromSettings();
                }
            }
        }

        public CollapseControlViewModel(string name, Orientation orientation, string collapseMessageExternalName)
        {
            this.Name = name;
            this.Orientation = orientation;
            this.CollapseMessageExternalName = collapseMessageExternalName;

            // Orientation's setter has already called ApplySize and raised both orientation
            // notifications; these calls repeat that work after every field is assigned.
            this.ApplySize();
            this.ApplyCollapsedStateFromSettings();

            this.OnPropertyChanged("IsOrientationVertical");
            this.OnPropertyChanged("IsOrientationHorizontal");

            // Passing false for keepTargetAlive means the messenger does not hold this view model
            // alive through its handler. Because the commands also send CollapseMessage, an
            // instance whose Name equals its own external name receives its own broadcast and
            // re-applies the same value.
            Messenger.Default.Register<CollapseMessage>(this, this.OnCollapseExternal, false);
        }

        /// <summary>
        /// A vertical control is 16 wide and 60 tall, and a horizontal one is 60 wide and 16 tall:
        /// a thin strip along the axis it collapses on.
        /// </summary>
        private void ApplySize()
        {
            if (this.Orientation == Orientation.Vertical)
            {
                this.Width = 16;
                this.Height = 60;
            }
            else
            {
                this.Width = 60;
                this.Height = 16;
            }
        }

        /// <summary>
        /// Only two setting names are recognised. A side menu that is not visible counts as
        /// collapsed, while full-screen mode maps to collapsed directly. Any other name leaves
        /// IsCollapsed as it was.
        /// </summary>
        private void ApplyCollapsedStateFromSettings()
        {
            if (this.CollapseMessageExternalName == nameof(Settings.IsSideMenuVisible))
            {
                this.IsCollapsed = !Settings.Default.IsSideMenuVisible;
            }

            if (this.CollapseMessageExternalName == nameof(Settings.IsFullScreen))
            {
                this.IsCollapsed = Settings.Default.IsFullScreen;
            }
        }

        private void OnCollapseExternal(CollapseMessage message)
        {
            // Messages meant for other controls are ignored; a match copies the sender's collapsed
            // flag.
            if (message.Name == this.CollapseMessageExternalName)
            {
                this.IsCollapsed = message.IsCollapse;
            }
        }

        public double Width
        {
            get { return this.width; }
            set { this.SetProperty(ref this.width, value); }
        }

        public double Height
        {
            get { return this.height; }
            set { this.SetProperty(ref this.height, value); }
        }

        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        public Orientation Orientation
        {
            get => this.orientation;
            set
            {
                // ApplySize and the two derived notifications run even when the value is
                // unchanged, because SetProperty's result is not checked here.
                this.SetProperty(ref this.orientation, value);

                this.ApplySize();
                this.OnPropertyChanged("IsOrientationVertical");
                this.OnPropertyChanged("IsOrientationHorizontal");
            }
        }

        /// <summary>
        /// Derived flags with no backing field; they update the view only through the notifications
        /// raised in the Orientation setter.
        /// </summary>
        public bool IsOrientationVertical => this.Orientation == Orientation.Vertical;

        public bool IsOrientationHorizontal => this.Orientation == Orientation.Horizontal;

        #endregion

        #region CollapseCommand

        public ICommand CollapseCommand
        {
            get { return this.collapseCommand ?? (this.collapseCommand = new CommandHandler(() => this.ExecuteCollapseCommand(), () => true)); }
        }

        private void ExecuteCollapseCommand()
        {
            try
            {
                // The local state is set before the broadcast, so the message carries the new
                // value. Any exception is traced rather than rethrown to the UI.
                this.IsCollapsed = true;
                Messenger.Default.Send(new CollapseMessage(this.Name, this.IsCollapsed));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CollapseControlViewModel.ExecuteCollapseCommand failed: {ex}", "Error");
            }
        }

        #endregion

        #region ExpandCommand

        public ICommand ExpandCommand
        {
            get { return this.expandCommand ?? (this.expandCommand = new CommandHandler(() => this.ExecuteExpandCommand(), () => true)); }
        }

        private void ExecuteExpandCommand()
        {
            try
            {
                this.IsCollapsed = false;
                Messenger.Default.Send(new CollapseMessage(this.Name, this.IsCollapsed));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CollapseControlViewModel.ExecuteExpandCommand failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
