/*
 * Backs a start-page launch dialog that shows a title, a URI and a list of actions, and records
 * which action the user picked. The constructor always appends a Close entry marked as cancel to
 * the given action list. Both commands set SelectedAction before closing the view, and a null
 * SelectedAction stands for closing without an action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class StartPageLaunchViewModel : ViewModelBase, IWindowPersistance
    {
        #region Fields

        private string _title;

        private Uri _uri;

        private StartPageActionViewModel _selectedAction;

        private ICommand _closeCommand;
        private ICommand _runActionCommand;

        #endregion Fields

        #region Constructors

        public StartPageLaunchViewModel(MainViewModel mainViewModel, string title, string url, List<StartPageActionViewModel> actions)
        {
            MainViewModel = mainViewModel;
            // Throws if url is null, malformed or relative.
            Uri = new Uri(url);
            Title = title;
            // Keeps the caller's list itself, so the Close entry added next also appears in that
            // list; passing the same list to two instances adds Close twice.
            Actions = actions;
            Actions.Add(
                new StartPageActionViewModel
                {
                    DisplayName = Resources.Content_Close,
                    Action = StartPageActionEnum.Close,
                    IsCancel = true
                });
        }
        #endregion Constructors

        #region Properties

        string IWindowPersistance.PersistanceName => "StartPageLaunchViewModel";

        public MainViewModel MainViewModel { get; }

        public List<StartPageActionViewModel> Actions { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value, "Title");
        }

        public Uri Uri
        {
            get => _uri;
            set => SetProperty(ref _uri, value, "Uri");
        }

        public StartPageActionViewModel SelectedAction
        {
            get => _selectedAction;
            set => SetProperty(ref _selectedAction, value, "SelectedAction");
        }

        #endregion Properties

        #region Commands

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));

        private void ExecuteCloseCommand()
        {
            SelectedAction = null;
            View.Close();
        }

        /// <summary>
        /// The command parameter is cast to StartPageActionEnum, so a null or non-enum parameter
        /// throws.
        /// </summary>
        public ICommand RunActionCommand => _runActionCommand ?? (_runActionCommand = new CommandHandler(action => ExecuteRunActionCommand((StartPageActionEnum)action), () => true));

        private void ExecuteRunActionCommand(StartPageActionEnum action)
        {
            // Close gives null rather than the appended Close entry, the same result as
            // CloseCommand.
            if (action == StartPageActionEnum.Close)
            {
                SelectedAction = null;
            }
            else
            {
                // With duplicate enum values the first entry wins; an unknown value also gives
                // null.
                SelectedAction = Actions.FirstOrDefault(a => a.Action == action);
            }

            View.Close();
        }

        #endregion Commands
    }
}
