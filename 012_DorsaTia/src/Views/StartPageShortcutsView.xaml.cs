/*
 * Lets the start page shortcuts view open the keyboard shortcut help topic through HelpManager via
 * a bindable command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    public partial class StartPageShortcutsView : UserControl
    {
        private ICommand showShortcutHelp;

        public StartPageShortcutsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created lazily on first read and then cached. Its can-execute delegate returns true, so
        /// the command is never disabled.
        /// </summary>
        public ICommand ShowShortcutHelp
        {
            get
            {
                return showShortcutHelp ?? (showShortcutHelp = new CommandHandler(() => { ExecuteShowShortcutHelp(); }, () => true));
            }
        }

        private void ExecuteShowShortcutHelp()
        {
            HelpManager.DisplayHelpTopic("https://www.product-site.example/tastaturbefehle");
        }
    }
}
