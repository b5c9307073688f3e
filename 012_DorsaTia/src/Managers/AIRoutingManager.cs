/*
 * Keeps a single AI routing window and its view model, both created lazily on first access. Open
 * records the main view model and marks the feature open. The view and the view model both need
 * that main view model, so Open must come before Show. Show displays the window on the first call
 * and brings it back to the front on later calls. Close clears the open flag and invokes the view
 * model's CloseAction.
 */
using System;
using System.Windows;

using DorsaTia.Views;
using DorsaTia.ViewModels;
using DorsaTia.Helpers;
using DorsaTia.CustomControls;
using Resources = DorsaTia.Properties.Resources;
using System.Diagnostics;

namespace DorsaTia.Managers
{
    public class AIRoutingManager
    {
        /// <summary>
        /// True, if the AI routing feature is open
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Returns a reference to the main view model
        /// </summary>
        /// <returns></returns>
        private MainViewModel MainViewModel { get; set; }

        private AIRoutingView aiRoutingView;
        public AIRoutingView AIRoutingView
        {
            get
            {
                if (aiRoutingView == null)
                {
                    aiRoutingView = new AIRoutingView();
                    // Reading this before Open has set MainViewModel throws; the owner is the main
                    // view model's Parent, cast to Window.
                    aiRoutingView.Owner = (Window)MainViewModel.Parent;
                    aiRoutingView.DataContext = AIRoutingViewModel;
                }
                return aiRoutingView;
            }
        }

        private AIRoutingViewModel aiRoutingViewModel;
        public AIRoutingViewModel AIRoutingViewModel
        {
            get
            {
                if (aiRoutingViewModel == null)
                {
                    // Created once, with the main view model known at first access; later Open
                    // calls do not replace it.
                    aiRoutingViewModel = new AIRoutingViewModel(MainViewModel);
                }
                return aiRoutingViewModel;
            }
        }

        private static AIRoutingManager current;
        public static AIRoutingManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new AIRoutingManager();
                }
                return current;
            }
        }

        private AIRoutingManager()
        {
        }

        public void Open(MainViewModel mainViewModel)
        {
            if(!IsOpen)
            {
                IsOpen = true;
                MainViewModel = mainViewModel;
            }
        }

        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                // CloseAction is invoked without a null check, so the view model must have set it
                // by the time Close runs.
                Current.AIRoutingViewModel.CloseAction.Invoke();
            }
        }

        private bool IsShowViewComplete { get; set; } = false;
        public void Show()
        {
            try
            {
                if (!IsShowViewComplete)
                {
                    AIRoutingView.Show();
                    // The first call shows the window; later calls reuse it, since the view is
                    // created only once.
                    IsShowViewComplete = true;
                }
                else
                {
                    AIRoutingView.Visibility = Visibility.Visible;
                    AIRoutingView.Activate();
                    // Switching Topmost on and then off raises the window above the others without
                    // leaving it permanently on top.
                    AIRoutingView.Topmost = true;  // important
                    AIRoutingView.Topmost = false; // important
                    AIRoutingView.Focus();         // important
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{GetType().Name}.{nameof(Show)} failed: {ex}", "Error");
            }
        }
    }
}
