/*
 * Assistant page hosted inside the start page dialog window. When it loads it builds its own view
 * model and points the view model's View at the enclosing StartPageDialogView. Its CloseAction
 * closes that parent window rather than the control.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for StartPageAssistantView.xaml
    /// </summary>
    public partial class StartPageAssistantView : UserControl
    {
        public StartPageAssistantViewModel DataContext
        {
            get { return (StartPageAssistantViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public StartPageAssistantView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A fresh view model is created on every Loaded, replacing any bound DataContext. View
            // becomes null if the control is not placed inside a StartPageDialogView.
            this.DataContext = new StartPageAssistantViewModel();
            {
                this.DataContext.View = this.FindParentOfType<StartPageDialogView>();
            }

            if (DataContext != null && DataContext.CloseAction == null)
            {
                // The parent is looked up again when the action runs, and a missing parent is
                // skipped through the null-conditional call.
                DataContext.CloseAction = () =>
                {
                    if (this.IsVisible)
                    {
                        StartPageDialogView parent = this.FindParentOfType<StartPageDialogView>();
                        parent?.Close();
                    }
                };
            }

        }
    }
}
