/*
 * Shows a modal dialog that asks how routes are added to the database, offering to ignore, replace
 * an existing element or insert a new element with the same name. Show opens the dialog over the
 * main window and then wraps the chosen value in an AddRouteToDatabaseAction. SelectedAction holds
 * the current choice, Ok_Click copies it into Action and Cancel_Click sets Undefined, so the
 * caller reads Action only after ShowDialog returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for AddRoutesToDatabaseView.xaml
    /// </summary>
    public partial class AddRoutesToDatabaseView
    {
        #region Variables

        /// <summary>
        /// Backing field for Actions, filled on first access.
        /// </summary>
        private Dictionary<AddItemToDatabaseActionEnum, string> actions;

        private AddItemToDatabaseActionEnum selectedAction;
        #endregion Variables

        #region Constructor

        public AddRoutesToDatabaseView()
        {
            this.InitializeComponent();

            // The user's zoom factor is applied only when a main view model exists.
            if (MainViewModel.Current is not null)
            {
                WindowExtensions.SetScaleFactor(this, this, Settings.Default.UIZoomFactor);
            }
        }

        #endregion Constructor

        #region Properties

        public AddItemToDatabaseActionEnum Action { get; private set; }

        /// <summary>
        /// Maps each offered action to its localised label; Undefined is not in the map, so it
        /// cannot be chosen from this list.
        /// </summary>
        public Dictionary<AddItemToDatabaseActionEnum, string> Actions =>
                    actions ??= new Dictionary<AddItemToDatabaseActionEnum, string>
                        {
                        { AddItemToDatabaseActionEnum.Ignore, Properties.Resources.ComboboxItem_IgnoreDoNothing },
                        { AddItemToDatabaseActionEnum.Replace, Properties.Resources.ComboboxItem_ReplaceExistingElement },
                        { AddItemToDatabaseActionEnum.InsertAsNewElement, Properties.Resources.ComboboxItem_InsertAsNewElementWithSameName },
                        };

        /// <summary>
        /// Raises no change notification and reaches Action only when Ok_Click runs.
        /// </summary>
        public AddItemToDatabaseActionEnum SelectedAction
        {
            get => this.selectedAction;
            set => this.selectedAction = value;
        }

        #endregion Properties

        #region Events handlers

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion Events handlers

        #region Methods

        public static AddRouteToDatabaseAction Show(MainWindow owner)
        {
            // Replaces any application-wide cursor override, so the dialog shows the normal arrow
            // while it is open.
            Mouse.OverrideCursor = Cursors.Arrow;

            var dialog = new AddRoutesToDatabaseView { Owner = owner };
            // ShowDialog blocks until the window closes, so Action below already holds what
            // Ok_Click or Cancel_Click stored.
            dialog.ShowDialog();

            return new AddRouteToDatabaseAction(dialog.Action);
        }

        /// <summary>
        /// This method will handle the left mouse button and allow the user to drag the window by clicking anywhere on
        /// the window
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands on the root grid or on the window itself,
            // so clicks on inner controls keep their normal behaviour.
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                this.DragMove();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Undefined tells the caller the user cancelled rather than picking an action.
            this.Action = AddItemToDatabaseActionEnum.Undefined;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Action = this.SelectedAction;
            this.Close();
        }

        #endregion Methods
    }
}
