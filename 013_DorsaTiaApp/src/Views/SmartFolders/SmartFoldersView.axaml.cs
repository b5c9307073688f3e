/*
 * Adjusts the layout to the view's own width and to the hint panel's width through the width rules
 * in the other partial part, and scrolls the folder list to a newly selected folder. The view
 * model is taken from DataContext when the control is attached to the visual tree. Scrolling is
 * skipped while the view is hidden.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorsaTia.App.ViewModels.SmartFolders;

namespace DorsaTia.App.Views.SmartFolders
{
    public partial class SmartFoldersView : UserControl
    {
        /// <summary>
        /// Null until attached, or when DataContext is not a SmartFoldersViewModel; Zoom then falls
        /// back to 1.0.
        /// </summary>
        private SmartFoldersViewModel _vm;

        public SmartFoldersView()
        {
            InitializeComponent();
        }
        
        private void UserControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyWidthRules(e.NewSize.Width);
        }

        private void HintPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyHintWidthRule(e.NewSize.Width);
        }

        private void UserControl_OnAttachedToVisualTree(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
        {
            AttachViewModel();
        }

        private void AttachViewModel()
        {
            // Unsubscribing first keeps a second attachment from adding a duplicate handler.
            if (_vm != null)
            {
                _vm.PropertyChanged -= OnViewModelPropertyChanged;
            }

            _vm = DataContext as SmartFoldersViewModel;

            if (_vm != null)
            {
                _vm.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a selection change can require scrolling, so every other property is ignored.
            if (e.PropertyName != nameof(SmartFoldersViewModel.SelectedFolder))
            {
                return;
            }

            SmartFolderViewModel selected = _vm?.SelectedFolder;

            if (selected != null && IsVisible)
            {
                FolderList.ScrollIntoView(selected);
            }
        }
    }
}
