/*
 * Code-behind for the icon editor that forwards mouse clicks on its tool and color elements to an
 * IconEditorViewModel. The view model is created only when the canvas raises Loaded. It wraps the
 * inkCanvas and gets the nearest ancestor Window as its View, so every handler depends on that
 * event having fired. Exit asks for confirmation, then unloads the view model and raises Closed so
 * the host can remove the view.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DorsaTia.Common.Messages;
using DorsaTia.Controls.ViewModels;

namespace DorsaTia.Controls.Views
{
    public partial class IconEditorView : UserControl
    {
        #region Private properties

        /// <summary>
        /// Hides the inherited DataContext with a typed wrapper; the cast throws if something other
        /// than an IconEditorViewModel is assigned through the base property.
        /// </summary>
        private IconEditorViewModel DataContext
        {
            get { return (IconEditorViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        #endregion

        #region Public methods

        public IconEditorView()
        {
            InitializeComponent();
        }

        public event EventHandler Closed;

        private void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region Methods

        private void ChooseBrushColor(object sender, MouseButtonEventArgs e)
        {
            // The handler only works for Ellipse senders; the Ellipse's Name is what the view
            // model receives to pick the color.
            Ellipse ellipse = (Ellipse)sender;
            DataContext.ChooseBrushColor(ellipse.Name);
        }

        private void ChooseBackgroundBrushColor(object sender, MouseButtonEventArgs e)
        {
            Ellipse ellipse = (Ellipse)sender;
            DataContext.ChooseBackgroundBrushColor(ellipse.Name);
        }

        #endregion

        #region Event handlers

        private void IconCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // A new view model is created each time the canvas raises Loaded, replacing any
            // earlier one.
            DataContext = new IconEditorViewModel(inkCanvas);
            DataContext.View = FindParentWindow(this);
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the first Window found. It
        /// returns null when the chain ends without one, for example if the control is not yet in a
        /// window's tree.
        /// </summary>
        public Window FindParentWindow(DependencyObject child)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            if (parent is Window) return parent as Window;

            return FindParentWindow(parent);
        }

        private void Undo(object sender, MouseButtonEventArgs e)
        {
            DataContext.Undo();
        }

        private void Exit(object sender, MouseButtonEventArgs e)
        {
            // Cancel leaves everything as it is; only OK hides the cursor, unloads the view model
            // and raises Closed, in that order.
            if (MessageBox.Show("Exit IconCanvas?", "Exit", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                Cursor = Cursors.None;
                DataContext.Unload();
                OnClosed();
            }
        }

        private void Delete(object sender, MouseButtonEventArgs e)
        {
            // Only a Yes answer deletes; closing the dialog or answering No does nothing.
            if (MessageBox.Show("Do you want to delete all sketches?", "Caution", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                DataContext.Delete();
        }

        private void Clear(object sender, MouseButtonEventArgs e)
        {
            DataContext.Clear();
        }

        private void EraseByStroke(object sender, MouseButtonEventArgs e)
        {
            DataContext.EraseByStroke();
        }

        private void EraseByPoint(object sender, MouseButtonEventArgs e)
        {
            DataContext.EraseByPoint();
        }

        private void Pencil(object sender, MouseButtonEventArgs e)
        {
            DataContext.SetBrushPencil();
        }

        private void Caligraphy(object sender, MouseButtonEventArgs e)
        {
            DataContext.SetBrushCaligraphy();
        }

        private void Marker(object sender, MouseButtonEventArgs e)
        {
            DataContext.SetBrushMarker();
        }

        private void Highlighter(object sender, MouseButtonEventArgs e)
        {
            DataContext.SetBrushHighlighter();
        }

        /// <summary>
        /// Lets the host unload the view model directly, without the confirmation dialog or the
        /// Closed event that Exit involves.
        /// </summary>
        public void Unload()
        {
            DataContext.Unload();
        }

        #endregion
    }
}
