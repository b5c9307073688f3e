#pragma warning disable 1591

using DorsaTia.Extensions;

namespace DorsaTia.Views {
    
    
    /// <summary>
    /// AIDescriptionOptionsView
    /// </summary>
    public partial class AIDescriptionOptionsView : System.Windows.Window {
        
        /// <summary>
        /// Gets or sets the DataContext
        /// </summary>
        public new DorsaTia.ViewModels.AIDescriptionOptionsViewModel DataContext {
            get {
                return (DorsaTia.ViewModels.AIDescriptionOptionsViewModel)base.DataContext;
            }
            set {
                base.DataContext = value;
            }
        }
        
        public AIDescriptionOptionsView() {
            this.InitializeComponent();
            
            if(DorsaTia.ViewModels.MainViewModel.Current != null) {
            	this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            this.DataContext.View = this;
        }
        
        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }
        
        private void OnCancel(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
        
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot") {
                this.DragMove();
            } else if ((e.Source as System.Windows.Window)?.Name == "this") {
                this.DragMove();
            }
        }
    }
}

#pragma warning restore 1591
