/*
 * Shows the books list from a BooksViewModel and opens a clicked book's URL through
 * StartPageActionRunner.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    public partial class BooksSection : UserControl
    {
        public BooksSection()
        {
            DataContext = new BooksViewModel();
            InitializeComponent();
        }

        private void OnBookClick(object sender, RoutedEventArgs e)
        {
            // The clicked control's Tag must hold a BookViewModel; any other sender or Tag makes
            // the click do nothing.
            if ((sender as Control)?.Tag is BookViewModel book)
                StartPageActionRunner.OpenUrl(book.Url);
        }
    }
}
