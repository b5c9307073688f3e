/*
 * Shows a modal dialog that asks what to do with a route whose name is already present, and
 * returns that choice together with a name the user may have edited. Show builds the window, seeds
 * both name properties with the incoming name and blocks in ShowDialog. The combo box choice lands
 * in SelectedAction, which enables the name box only for inserting as a new element. Ok copies
 * SelectedAction into Action and Cancel sets Action to Undefined. After the dialog closes, Show
 * pairs Action with ModifiedName in the returned AddRouteToDatabaseAction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Models;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views {
    public partial class AddRouteToDatabaseView : Window {
        public static readonly DependencyProperty OriginalNameProperty = DependencyProperty.Register("OriginalName", typeof(string), typeof(AddRouteToDatabaseView));
        public static readonly DependencyProperty ModifiedNameProperty = DependencyProperty.Register("ModifiedName", typeof(string), typeof(AddRouteToDatabaseView));

        public static AddRouteToDatabaseAction Show(MainWindow owner, string originalName) {

            // Replaces any application-wide cursor override with the arrow so the dialog shows a
            // normal pointer; the override is not restored here.
            Mouse.OverrideCursor = Cursors.Arrow;
            var dialog = new AddRouteToDatabaseView();
            dialog.Owner = owner;
			dialog.OriginalName = originalName;
			// ModifiedName starts equal to the original, so if the user never edits it the
			// returned name is the original one.
			dialog.ModifiedName = originalName;
			dialog.ShowDialog();
            // ShowDialog blocks until the window closes, so Action and ModifiedName already hold
            // the user's final choice here.
            return new AddRouteToDatabaseAction(dialog.Action, dialog.ModifiedName);
			
		}

		public AddItemToDatabaseActionEnum Action { get; private set; }
        private Dictionary<AddItemToDatabaseActionEnum, string> actions = null;
        /// <summary>
        /// Built lazily on first read and reused afterwards; it maps each choice to its localized
        /// combo box label.
        /// </summary>
        public Dictionary<AddItemToDatabaseActionEnum, string> Actions {
            get {
                if(actions == null) {
                    actions = new Dictionary<AddItemToDatabaseActionEnum, string>();
                    actions.Add(AddItemToDatabaseActionEnum.Ignore, Properties.Resources.ComboboxItem_IgnoreDoNothing);
                    actions.Add(AddItemToDatabaseActionEnum.Replace, Properties.Resources.ComboboxItem_ReplaceExistingElement);
                    actions.Add(AddItemToDatabaseActionEnum.InsertAsNewElement, Properties.Resources.ComboboxItem_InsertAsNewElement);
                }
                return actions;
            }
        }
		private AddItemToDatabaseActionEnum selectedAction;
		public AddItemToDatabaseActionEnum SelectedAction {
            get { return selectedAction; }
            set {
                selectedAction = value;
                // Before initialization the named text box may not be wired up yet, so only the
                // value is stored.
                if(IsInitialized) {
					txtModifiedName.IsEnabled = selectedAction == AddItemToDatabaseActionEnum.InsertAsNewElement;
					if (txtModifiedName.IsEnabled) {
						txtModifiedName.Focus();
					}
                }
            }
        }

		public string OriginalName {
			get { return (string)GetValue(OriginalNameProperty); }
			set { SetValue(OriginalNameProperty, value); }
		}

		public string ModifiedName {
			get { return (string)GetValue(ModifiedNameProperty); }
			set { SetValue(ModifiedNameProperty, value); }
		}

		public AddRouteToDatabaseView() {
            InitializeComponent();
            if (MainViewModel.Current != null) {
             this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            }
        }

		private void OnLoaded(object sender, RoutedEventArgs e) {
            // Starts disabled whatever the initial action is; only a later SelectedAction of
            // InsertAsNewElement enables it.
            txtModifiedName.IsEnabled = false;
		}

		private void buttonOk_Click(object sender, RoutedEventArgs e) {
			Close();
		}

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            // Only clicks that land directly on the root grid or on the window itself start a
            // drag, so clicks on controls keep working.
            if ((e.Source as Grid)?.Name == "layoutRoot") {
                DragMove();
                return;
            }


            // this allows us to drag the borderless window around
            if ((e.Source as Window)?.Name == "this") {
                DragMove();
            }
        }

		private void Cancel_Click(object sender, RoutedEventArgs e) {
			Action = AddItemToDatabaseActionEnum.Undefined;
			Close();
		}

		private void Ok_Click(object sender, RoutedEventArgs e) {
			Action = SelectedAction;
            Close();
		}

		
	}
}
