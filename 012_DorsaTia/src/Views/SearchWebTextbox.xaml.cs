/*
 * Gives a web search box a Url dependency property and a typed data context. Setting the context
 * through the typed property copies the view model's Url once; later changes on the view model are
 * not followed by this code.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Diagnostics;
using System.Windows.Markup;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for SearchWebTextbox.xaml
    /// </summary>
    public partial class SearchWebTextbox : UserControl
    {
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(nameof(Url), typeof(string), typeof(SearchWebTextbox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The copy into Url happens only when assigning through this typed property. A context set
        /// via the base FrameworkElement property or inherited from a parent skips it, and a null
        /// context leaves Url unchanged.
        /// </summary>
        public new SearchWebTextboxViewModel DataContext
        {
            get => (SearchWebTextboxViewModel)base.DataContext;
            set
            {
                base.DataContext = value;
                if (base.DataContext != null)
                {
                    Url = ((SearchWebTextboxViewModel)base.DataContext).Url;
                }
            }
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public SearchWebTextbox()
        {
            InitializeComponent();
        }
    }
}
