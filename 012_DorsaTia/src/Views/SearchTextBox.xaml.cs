/*
 * User control around a search text box that moves keyboard focus into the box whenever a
 * StartSearchMessage is sent on the MVVM Light default messenger, so other code can start a search
 * without a reference to the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class SearchTextbox : UserControl
    {
        public SearchTextBoxViewModel DataContext
        {
            // Hard cast: a data context of another non-null type throws InvalidCastException.
            get => (SearchTextBoxViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public SearchTextbox()
        {
            InitializeComponent();

            Messenger.Default.Register<StartSearchMessage>(this, OnStartSearch);
        }

        private void OnStartSearch(StartSearchMessage message)
        {
            // Focus returns false and has no effect if the box is not visible or not focusable at
            // that moment.
            searchText.Focus();
        }
    }
}
