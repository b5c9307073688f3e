/*
 * Keeps one AI info window and its view model, creates both on first use, and sends location,
 * point-of-interest, track, route and weather requests into them. Most instance methods call Show
 * first so the window is visible. They then either pass coordinates or names to the view model, or
 * show a modal options dialog, have a prompt built and answered, and add the resulting item to the
 * view model's list. The static helpers wrap prompt building and the cloud request in a three-step
 * progress window that is closed in a finally block. Open must run before the view or view model
 * is first touched, because both read MainViewModel, which is null until then.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using DorsaTia.Extensions;
using BingMapsRESTToolkit;
using DorsaTia.Managers;
using DorsaTia.Routing;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Single instance reached through Current; the private constructor prevents any other
    /// instance.
    /// </summary>
    public class AIManager
    {
        /// <summary>
        /// Set by Open and cleared by Close; each call does nothing when the flag already has the
        /// state it would set.
        /// </summary>
        public bool IsOpen { get; set; } 

        /// <summary>
        /// Assigned only by Open, and only when the manager is not already open, so a second Open
        /// while open keeps the first main view model.
        /// </summary>
        private MainViewModel MainViewModel { get; set; }

        private AIInfoView? aiView;

        /// <summary>
        /// Built on the first get, owned by the main window and bound to AIViewModel; later gets
        /// return the same window, since neither Close nor any other member clears the field.
        /// </summary>
        public AIInfoView AIView
        {
            get
            {
                if (this.aiView == null)
                {
                    this.aiView = new AIInfoView();
                    // A direct cast, so a Parent that is not a Window throws InvalidCastException;
                    // a null Parent leaves the window without an owner.
                    this.aiView.Owner = (Window?)MainViewModel.Parent;
                    this.aiView.DataContext = this.AIViewModel;
                }

                return this.aiView;
            }
        }

        private AIInfoViewModel? aiViewModel;

        /// <summary>
        /// Created once from MainViewModel and kept across Close and Open, so items already
        /// generated stay in its list.
        /// </summary>
        public AIInfoViewModel AIViewModel
        {
            get
            {
                if (this.aiViewModel == null)
                {
                    this.aiViewModel = new AIInfoViewModel(MainViewModel);
                }

                return this.aiViewModel;
            }
        }

        private static AIManager? current;

        /// <summary>
        /// Created lazily on first access without locking; every later access returns that same
        /// instance.
        /// </summary>
        public static AIManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new AIManager();
                }

                return current;
            }
        }

        private AIManager()
        {
        }

        public void Open(MainViewModel mainViewModel)
        {
            if (!IsOpen)
            {
                IsOpen = true;
                MainViewModel = mainViewModel;
            }
        }

        /// <summary>
        /// Lets the view model run its close callback; the cached view, view model and
        /// IsShowViewComplete are kept, so a later Show reuses the same window.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                Current.AIViewModel.CloseAction();
            }
        }

        /// <summary>
        /// Becomes true after the first successful Window.Show; after that, Show only makes the
        /// existing window visible and brings it forward.
        /// </summary>
        private bool IsShowViewComplete { get; set; }

        public void Show()
        {
            try
            {
                if (!this.IsShowViewComplete)
                {
                    this.AIView.Show();
                    this.IsShowViewComplete = true;
                }
                else
                {
                    this.AIView.Visibility = Visibility.Visible;
                    this.AIView.Activate();
                    Debug.WriteLine($"AIManager.Show: View visible: {this.AIView.Visibility}, isFocused {this.AIView.IsFocused}");

                    // Setting Topmost to true and then straight back to false raises the window
                    // above other windows without leaving it permanently on top.
                    this.AIView.Topmost = true;
                    this.AIView.Topmost = false;
                    this.AIView.Focus();
                }

            
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AiHelper.Show failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Show runs first so the window exists before the view model loads the coordinates; the
        /// outer try also logs failures thrown by the view model.
        /// </summary>
        public void ShowLocationInfo(double latitude, double longitude)
        {
            try
            {
                Show();
                this.AIViewModel.ShowLocationInfo(latitude, longitude);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.ShowLocationInfo failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Same order as ShowLocationInfo: show the window, then let the view model look up the
        /// named place and its address.
        /// </summary>
        public void ShowPOIInfos(string name, string address)
        {
            try
            {
                Show();
                this.AIViewModel.ShowPOIInfos(name, address);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.ShowPOIInfos failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its exceptions; anything thrown inside
        /// the try is only traced.
        /// </summary>
        public async void GetAiTrackDescription(TrackViewModel? track)
        {
            if (track != null && this.IsOpen && track != null && !track.TrackPoints.IsNullOrEmpty())
            {
                var pointCount = track.TrackPoints.Count;
            }
                
            try
            {
                Show();

                // set up common options
                var aiDescriptionOptionsViewModel = new AIDescriptionOptionsViewModel(track);


                // The options dialog is owned by the AI window, so it opens on top of that window
                // rather than the main window.
                var aiOptionsView = new AIDescriptionOptionsView
                {
                    Owner = this.AIView,
                    DataContext = aiDescriptionOptionsViewModel
                };

                // ShowDialog returns false or null when the dialog is dismissed; GetValueOrDefault
                // treats null as false, so both end the request without generating anything.
                bool? success = aiOptionsView.ShowDialog();

                if (!success.GetValueOrDefault())
                {
                    return;
                }

                // A null result means no item was produced, and the list is left unchanged.
                var aiItemViewModel = await AIViewModel.GenerateTrackDescription(track, aiDescriptionOptionsViewModel);

                if (aiItemViewModel != null)
                {
                    // With ascending order the newest item goes at the end, otherwise at index 0.
                    // Either way ScrollToItemAction then brings the new item into view.
                    if (AIViewModel.SortOrderAscending)
                    {
                        AIViewModel.AIItems.Add(aiItemViewModel);
                    }
                    else
                    {
                        AIViewModel.AIItems.Insert(0, aiItemViewModel);
                    }

                    AIViewModel.ScrollToItemAction();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetAiTrackDescription failed: {exc}", "Error");
            }
        }


        /// <summary>
        /// The options dialog is shown inside CreateAiRouteDescriptionAsync, owned by the AI
        /// window. A returned text is then labelled with the locality and country of the route's
        /// start point.
        /// </summary>
        public async Task GetAiRouteDescriptionAsync(RouteViewModel? route)
        {
            if (route != null && this.IsOpen && route != null && !route.RoutePoints.IsNullOrEmpty())
            {

                var pointCount = route.RoutePoints.Count;
            }

            try
            {
                Show();

                string? description = await CreateAiRouteDescriptionAsync(this.MainViewModel, this.AIView, route);

                if (description != null)
                {
                    WayPointResolver resolver = new WayPointResolver();
                    // The lookup may give no address; the null-conditional reads below then pass
                    // null for locality and country instead of throwing.
                    Address address = await resolver.TryFindAddressAsync(route.StartPoint.Location);
                    var aiItemViewModel = new AIItemViewModel(address?.Locality, address?.CountryRegion, AIInfoViewModel.LocalizedCategoryRouteInformation, description);

                   
                    if (aiItemViewModel != null)
                    {
                        if (AIViewModel.SortOrderAscending)
                        {
                            AIViewModel.AIItems.Add(aiItemViewModel);
                        }
                        else
                        {
                            AIViewModel.AIItems.Insert(0, aiItemViewModel);
                        }

                        AIViewModel.ScrollToItemAction();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetAiRouteDescription failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Unlike the other route methods, this one returns at once unless the manager is open and
        /// the route has at least two points. For example, a route with one point adds nothing.
        /// </summary>
        public async Task GetWeatherAlongRouteAsync(RouteViewModel? route)
        {
            if (!this.IsOpen || route == null ||  route.RoutePoints.IsNullOrEmpty() ||
                route.RoutePoints.Count < 2)
            {
                return;
            }

            try
            {
                Show();

                // No options dialog is shown on this path; the options come from the view model
                // constructed from the route.
                string? description = await CreateAiWeatherForecastAsync(this.MainViewModel, this.AIView, route);

                if (description != null)
                {
                    WayPointResolver resolver = new WayPointResolver();
                    Address address = await resolver.TryFindAddressAsync(route.StartPoint.Location);
                    var aiItemViewModel = new AIItemViewModel(address?.Locality, address?.CountryRegion, AIInfoViewModel.LocalizedCategoryRouteInformation, description);


                    if (aiItemViewModel != null)
                    {
                        if (AIViewModel.SortOrderAscending)
                        {
                            AIViewModel.AIItems.Add(aiItemViewModel);
                        }
                        else
                        {
                            AIViewModel.AIItems.Insert(0, aiItemViewModel);
                        }

                        AIViewModel.ScrollToItemAction();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetWeatherAlongRoute failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Returns the generated item to the caller instead of adding it to the AI window's list.
        /// It does not call Show, and the options dialog is owned by the given parent.
        /// </summary>
        public async Task<AIItemViewModel?> GetAiTrackDescriptionItem(Window? parent, TrackViewModel? track)
        {
            if (track!= null && this.IsOpen && track != null && !track.TrackPoints.IsNullOrEmpty())
            {
                var pointCount = track.TrackPoints.Count;
            }

            try
            {
                // set up common options
                var aiDescriptionOptionsViewModel = new AIDescriptionOptionsViewModel(track);


                var aiOptionsView = new AIDescriptionOptionsView
                {
                    Owner = parent,
                    DataContext = aiDescriptionOptionsViewModel
                };

                bool? success = aiOptionsView.ShowDialog();

                if (!success.GetValueOrDefault())
                {
                    return null;
                }

                // Any exception from generation is traced and the method falls through to return
                // null.
                var aiItemViewModel = await AIViewModel.GenerateTrackDescription(track, aiDescriptionOptionsViewModel);
                return aiItemViewModel;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetAiTrackDescriptionItem failed: {exc}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Builds a route description item for the caller without showing the AI window. An empty
        /// description is treated like null, so no item is returned for it.
        /// </summary>
        public async Task<AIItemViewModel?> GetAiRouteDescriptionItemAsync(Window? parent, RouteViewModel? route)
        {

            if (route != null && this.IsOpen && route != null && !route.RoutePoints.IsNullOrEmpty())
            {

                var pointCount = route.RoutePoints.Count;
            }

            try
            {
                string? description = await CreateAiRouteDescriptionAsync(this.MainViewModel, parent, route);

                if (!string.IsNullOrEmpty(description))
                {
                    WayPointResolver resolver = new WayPointResolver();
                    // Reverse-geocodes the route's start location only to name the item; the
                    // description itself is already complete.
                    Address address = await resolver.TryFindAddressAsync(route.StartPoint.Location);
                    return new AIItemViewModel(address?.Locality, address?.CountryRegion, AIInfoViewModel.LocalizedCategoryRouteInformation, description);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetAiRouteDescriptionItem failed: {exc}", "Error");
            }

            return null;
        }

        /// <summary>
        /// A null route point throws before the try, so that exception reaches the caller, unlike
        /// failures during generation. If the manager is closed it opens itself with
        /// MainViewModel.Current, so AIViewModel can be created.
        /// </summary>
        public async Task<AIItemViewModel?> GetAiSectionDescriptionAsync(AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel, EditGpxRoutePointViewModel routePoint)
        {
            if (routePoint == null)
                throw new ArgumentNullException(nameof(routePoint));
            if (!this.IsOpen)
            {
                this.Open(MainViewModel.Current);
            }

            try
            {
                // The options are supplied by the caller, so no dialog is shown here.
                var aiItemViewModel = await AIViewModel.GenerateRouteDescription(routePoint, aiDescriptionOptionsViewModel);
                return aiItemViewModel;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.GetAiSectionDescriptionItem failed: {exc}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Shows the options dialog over the main window, builds the route prompt and copies it to
        /// the clipboard without sending it anywhere. It returns the prompt, or null when the
        /// dialog is cancelled or anything fails.
        /// </summary>
        public static async Task<String?> CreateAiRoutePrompt(MainViewModel mainViewModel, RouteViewModel route)
        {
            try
            {
                // set up common options
                AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel = new AIDescriptionOptionsViewModel(route);

                var aiOptionsView = new AIDescriptionOptionsView();
                var parent = (Window?)mainViewModel.Parent;
                aiOptionsView.Owner = parent;
                aiOptionsView.DataContext = aiDescriptionOptionsViewModel;

                bool? success = aiOptionsView.ShowDialog();

                if (!success.GetValueOrDefault())
                {
                    return null;
                }

                var prompt = await AIInfoViewModel.CreateAiRoutePromptV2(mainViewModel, route, aiDescriptionOptionsViewModel);

                if (prompt != null)
                {
                    // A clipboard failure is caught below, and the method then returns null even
                    // though the prompt was built.
                    Clipboard.SetText(prompt);
                }


                return prompt;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AIManager.CreateAiRoutePromptCommand failed: {exc}", "Error");
            }

            return null;
        }

        /// <summary>
        /// The progress window runs from 0 to 3. It steps to 1 before the prompt is built and to 2
        /// after, so it stays at 2 of 3 while the cloud answer is awaited.
        /// </summary>
        public static async Task<String?> CreateAiRouteDescriptionAsync(MainViewModel mainViewModel, Window? parent, RouteViewModel route)
        {

            var parentWindow = parent;
            try
            {
                // set up common options
                AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel = new AIDescriptionOptionsViewModel(route);

                var aiOptionsView = new AIDescriptionOptionsView
                {
                    Owner = parentWindow,
                    DataContext = aiDescriptionOptionsViewModel
                };

                bool? success = aiOptionsView.ShowDialog();

                if (!success.GetValueOrDefault())
                {
                    // This return still runs the finally block, so ProgressInfoManager.Close is
                    // called with this key even though the progress window was never opened.
                    return null;
                }

                // A separate view model instance handles the request, so the shared AIViewModel
                // and its list are not touched here.
                var aiInfoViewModel = new AIInfoViewModel(mainViewModel);
                ProgressInfoManager.Current.Open(parentWindow, 0, 3, 0, Resources.Progress_AidenIsWorkingForYou, null,
                    nameof(CreateAiRouteDescriptionAsync));
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRouteDescriptionAsync));
                var prompt = await AIInfoViewModel.CreateAiRoutePromptV2(mainViewModel, route, aiDescriptionOptionsViewModel);
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRouteDescriptionAsync));

                // Cancellation is checked only between building the prompt and sending it; once
                // the request is sent it is awaited to the end.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                return await aiInfoViewModel.SendMessageToCloudService(prompt!, aiDescriptionOptionsViewModel, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AiManager.CreateAiRouteDescriptionAsync failed: {exc}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(true, nameof(CreateAiRouteDescriptionAsync));
            }
            return null;
        }

        /// <summary>
        /// Same progress steps and cancellation check as the route description, but it builds a
        /// weather prompt and shows no options dialog.
        /// </summary>
        public static async Task<String?> CreateAiWeatherForecastAsync(MainViewModel mainViewModel, Window? parent, RouteViewModel route)
        {
            try
            {
                // set up common options
                AIDescriptionOptionsViewModel aiDescriptionOptionsViewModel = new AIDescriptionOptionsViewModel(route);

                var aiOptionsView = new AIDescriptionOptionsView();
                aiOptionsView.Owner = parent;
                aiOptionsView.DataContext = aiDescriptionOptionsViewModel;

                var aiInfoViewModel = new AIInfoViewModel(mainViewModel);
                ProgressInfoManager.Current.Open(parent, 0, 3, 0, Resources.Progress_AidenIsWorkingForYou, null,
                    nameof(CreateAiWeatherForecastAsync));
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiWeatherForecastAsync));
                var prompt = await AIInfoViewModel.CreateAiWeatherPromptAsync(mainViewModel, route, aiDescriptionOptionsViewModel);
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiWeatherForecastAsync));

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                return await aiInfoViewModel.SendMessageToCloudService(prompt!, aiDescriptionOptionsViewModel, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AiManager.CreateAiRouteDescriptionAsync failed: {exc}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(true, nameof(CreateAiWeatherForecastAsync));
            }
            return null;
        }

        /// <summary>
        /// Takes ready-made options, so no dialog is shown and the progress window opens straight
        /// away.
        /// </summary>
        public static async Task<String?> CreateAiRouteDescriptionAsync(MainViewModel mainViewModel, Window? parent, RouteViewModel route, AIDescriptionOptionsViewModel aiOptions)
        {
            try
            {
                var aiInfoViewModel = new AIInfoViewModel(mainViewModel);
                ProgressInfoManager.Current.Open(parent, 0, 3, 0, Resources.Progress_AidenIsWorkingForYou, null,
                    nameof(CreateAiRouteDescriptionAsync));
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRouteDescriptionAsync));
                var prompt = await AIInfoViewModel.CreateAiRoutePromptV2(mainViewModel, route, aiOptions);
                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRouteDescriptionAsync));

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                return await aiInfoViewModel.SendMessageToCloudService(prompt!, aiOptions, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"AiManager.CreateAiRouteDescriptionAsync failed: {exc}", "Error");
            }
            finally
            {
                // Passes false as the first argument to Close, where the other two helpers pass
                // true.
                ProgressInfoManager.Current.Close(false, nameof(CreateAiRouteDescriptionAsync));
            }
            return null;
        }
    }
}
