/*
 * Hosts the smart folders view in a separate dockable window, saved under a fixed persistence
 * name. When the view model's IsUndocked turns false while the window is shown, the window closes
 * itself. Every close re-docks and notifies the view model.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorsaTia.App.ViewModels.SmartFolders;

namespace DorsaTia.App.Views.SmartFolders
{
    public partial class SmartFoldersWindow : DockableWindow
    {
        private readonly SmartFoldersViewModel _vm;
        /// <summary>
        /// Set just before a close caused by re-docking, so OnClosed can tell it apart from a close
        /// started by the user.
        /// </summary>
        private bool _closingByDock;

        public override string PersistanceName => "SmartFoldersWindow";

        public SmartFoldersWindow()
        {
            InitializeComponent();
            Closed += OnClosed;
        }

        public SmartFoldersWindow(SmartFoldersViewModel vm) : this()
        {
            _vm = vm;
            DataContext = vm;

            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(SmartFoldersViewModel.IsUndocked))
                {
                    return;
                }

                // Checking IsVisible avoids calling Close on a window that is not currently shown.
                if (!vm.IsUndocked && IsVisible)
                {
                    _closingByDock = true;
                    Close();
                }
            };
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Dock.Dock();
            _vm?.OnUndockedWindowClosed();

            // Schliesst der Nutzer das Fenster selbst (Kreuz/ALT+F4), kehrt die
            // Ansicht in die Hauptleiste zurueck.
            if (!_closingByDock)
            {
                _vm?.Main.ShowSmartFoldersView();
            }
        }
    }
}
