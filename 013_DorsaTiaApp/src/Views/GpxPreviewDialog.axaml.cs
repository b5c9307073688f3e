/*
 * Code-behind for a window that shows a GPX text in a text box. Buttons and a title-bar double tap
 * switch the window between maximized and normal. The IstVollbild property follows WindowState
 * through a PropertyChanged handler, so bound controls can react to the maximized state. The
 * window implements IWindowPersistance under a fixed name and is attached to the window position
 * manager.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Fenster zur Vorschau eines GPX-Texts. InitializeComponent wird vom
    /// axaml-Source-Generator ergänzt.
    /// </summary>
    public partial class GpxPreviewDialog : Window, IWindowPersistance
    {
        public string PersistanceName => "GpxPreviewDialogViewModel";

        /// <summary>
        /// Defaults to OneWay binding, since the value is derived from WindowState rather than set
        /// from outside.
        /// </summary>
        public static readonly StyledProperty<bool> IstVollbildProperty =
            AvaloniaProperty.Register<GpxPreviewDialog, bool>(
                nameof(IstVollbild),
                defaultValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// True = maximiert. Wird bei jeder Änderung von WindowState nachgeführt.
        /// </summary>
        public bool IstVollbild
        {
            get => GetValue(IstVollbildProperty);
            set => SetValue(IstVollbildProperty, value);
        }

        public GpxPreviewDialog()
        {
            InitializeComponent();
            DorsaTia.App.Services.WindowPositionManager.Current.Attach(this);

            PropertyChanged += (_, e) =>
            {
                if (e.Property == WindowStateProperty)
                {
                    // This also catches maximizing done by the system or by the user, not only by
                    // the buttons below.
                    IstVollbild = WindowState == WindowState.Maximized;
                }
            };
        }

        public GpxPreviewDialog(string gpx) : this()
        {
            // If no control named GpxBox is found, the text is not shown and no error is raised.
            var box = this.FindControl<TextBox>("GpxBox");
            if (box != null) box.Text = gpx;
        }

        private void OnFullScreen(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void OnQuitFullScreen(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
