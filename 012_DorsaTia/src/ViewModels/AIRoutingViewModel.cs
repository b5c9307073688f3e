/*
 * Sends a route request to a cloud AI service and shows the returned text in a window; the request
 * names a start, an end and optional vias. It can also turn that result into a new route in the
 * main view model. The editable Prompt template has its [START], [END], [VIAS] and [LANGUAGE]
 * markers replaced before it is posted. Prompts are read from and written to .txt files in the AI
 * routing directory, and choosing a saved name loads that file through the OnPropertyChanged
 * override. While a request runs, a background task eases ProgressValue upward until StopProgress
 * cancels it. The current result is written as JSON on application shutdown and read back whenever
 * a view is attached. A static helper builds a separate description prompt from an existing
 * route's points and nearby POIs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Holds the window's inputs, prompt text, current result and progress state. MainViewModel
    /// supplies the offline flag, the edition, the cloud base URL and the Routes list that imports
    /// are added to.
    /// </summary>
    public class AIRoutingViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Template used until a saved prompt is chosen, and restored by ResetPromptCommand. [VIAS]
        /// is kept on a line of its own because ExecuteStartCreateAiRouteCommand removes that whole
        /// line when no vias are entered. The other markers are replaced in place.
        /// </summary>
        public static string DefaultPrompt =
            "Create a scenic motorcycle route from [START] to [END] starting this week.\n" +
            "\n" +
            "ROUTING STRATEGY:\n" +
            " - First calculate a logical primary driving corridor from START to END.\n" +
            " - The route must follow a continuous forward geographic progression.\n" +
            " - Each stop must lie further along the route direction than the previous stop.\n" +
            " - Distance from START must strictly increase with every stop.\n" +
            " - Do NOT include backtracking, detours longer than 15 km, or U-turns.\n" +
            " - All additional stops must be located directly on or within a maximum deviation of 15 km from the calculated main route.\n" +
            "\n" +
            "Integrate these mandatory stops into the forward progression: [VIAS]\n" +
            "If necessary, reorder them logically to avoid backtracking while still travelling from START to END.\n" +
            "\n" +
            "Add the following stops with full, standardized addresses and average GPS coordinates:\n" +
            " - Scenic points of interest\n" +
            " - Highlights for taking pictures\n" +
            " - Mid price restaurants for breakfast (placed in the first third of the route)\n" +
            " - Mid price restaurants for lunch (placed around the middle of the route)\n" +
            " - Mid price restaurants for dinner (placed in the final third of the route)\n" +
            " - Mid price hotels with private parking (only if total distance exceeds 300 kilometres, placed between 300–400 km from START)\n" +
            " - Gas stations approximately every 200 kilometres from START (allowed deviation ±30 km, must be directly on or max 5 km off the route)\n" +
            "\n" +
            "ADDRESS FORMATTING RULES:\n" +
            " - Provide full clean postal address in the format: Street + House number, Postal Code City, Region, Country\n" +
            " - Do not include the name or components like parking area, viewpoint, museum entrance etc.\n" +
            " - Avoid ambiguous or partial addresses (no just 'city center' or 'road LZ-202')\n" +
            " - Ensure the address matches the GPS coordinates given\n" +
            " - Use proper diacritics and correct local spelling\n" +
            "\n" +
            "ACCESSIBILITY VALIDATION RULES:\n" +
            " - Ensure that all stops can be reached step by step without detours or U-turns.\n" +
            " - Ensure that each coordinate lies directly on a publicly accessible road.\n" +
            " - Do NOT place coordinates on hiking trails, cliffs, water, private property or off-road terrain.\n" +
            " - Coordinates must correspond to a motorbike-accessible paved road or official parking area.\n" +
            " - Ensure that a road vehicle can legally reach each stop.\n" +
            " - Avoid panoramic viewpoint coordinates that are not directly road-accessible.\n" +
            "\n" +
            "OUTPUT REQUIREMENTS:\n" +
            " - Sort all stops strictly by increasing distance from START.\n" +
            " - Ensure each stop has a unique integer Id.\n" +
            " - Format all results as an HTML table with the columns: Id | Name | Latitude | Longitude | Address.\n" +
            " - Format the result as a complete HTML web page in a dark design.\n" +
            "\n" +
            "Append additional information on:\n" +
            " - Vignettes\n" +
            " - Tolls\n" +
            " - Seasonal closures\n" +
            " - Best time of year for this route\n" +
            "\n" +
            "Create the response in language: [LANGUAGE]\n" +
            "Do not ask any questions.";

        /// <summary>
        /// Backing field for IsMapFullscreen, which also drives FullScreenRowSpan.
        /// </summary>
        private bool isMapFullscreen;
        private AIRouteViewModel aiRoute;
        private bool isViewEnabled;
        private string start;
        private string vias;
        private string end;
        private string prompt;
        private int progressValue;
        private bool isRunning;
        /// <summary>
        /// Created lazily by the SavedPrompts getter. RefreshAiPrompts fills it with file names
        /// that have no extension.
        /// </summary>
        private ObservableCollection<string> savedPrompts;
        private ICommand showAiRoutingOnlineHelpCommand;
        private ICommand decreaseFontSizeCommand;
        private ICommand increaseFontSizeCommand;
        private ICommand startCreateAiRouteCommand;
        private ICommand cancelCreateAiRouteCommand;
        private ICommand clearAiRouteCommand;
        private ICommand importAiRouteCommand;
        private ICommand closeCommand;
        private ICommand saveItemCommand;
        private ICommand deleteItemCommand;
        private ICommand resetPromptCommand;
        private ICommand openPromptCommand;
        private ICommand savePromptCommand;
        /// <summary>
        /// Owned by StartProgress and StopProgress. It is non-null only while a progress animation
        /// exists, and StopProgress uses that to decide whether to reset IsRunning and
        /// ProgressValue.
        /// </summary>
        private CancellationTokenSource progressCts;

        /// <summary>
        /// Name under which the window position is stored through the IWindowPersistance contract.
        /// </summary>
        string IWindowPersistance.PersistanceName => "AIRoutingView";

        /// <summary>
        /// Set by the view. ExecuteCloseCommand invokes it without a null check, so it must be
        /// assigned before CloseCommand runs.
        /// </summary>
        public Action CloseAction { get; set; }
        public Action ScrollToItemAction { get; set; }
        public MainViewModel MainViewModel { get; }

        //--------------------------------------------------------------------------------------
        public AIRoutingViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            IsViewEnabled = true;
            // The constructor always starts from DefaultPrompt. A previously selected saved prompt
            // is read only when AIRoutingSelectedPrompt later changes value.
            Prompt = DefaultPrompt;

            // The last start, vias and end entered come back from settings. ExecuteCloseCommand
            // writes them there.
            Start = Settings.Default.AiRoutingStart;
            Vias = Settings.Default.AiRoutingVias;
            End = Settings.Default.AiRoutingEnd;

            // Lets PersistItems run when the application shuts down. OnViewClosed removes this
            // registration, so a closed window no longer saves its result at shutdown.
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        //--------------------------------------------------------------------------------------------
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // A new AIRoute changes AidenOpacity. It also changes the CanExecute of Clear and
            // Import, which read AIRoute?.HasResult, so WPF is told to query commands again.
            if (propertyName == nameof(AIRoute))
            {
                OnPropertyChanged(nameof(AidenOpacity));
                CommandManager.InvalidateRequerySuggested();
            }

            if (propertyName == nameof(IsRunning))
            {
                CommandManager.InvalidateRequerySuggested();
            }

            // Choosing a saved prompt name replaces Prompt with that file's text. These side
            // effects run before the base class raises the event for the property itself.
            if (propertyName == nameof(AIRoutingSelectedPrompt))
            {
                ReadPrompt(AIRoutingSelectedPrompt);
            }

            base.OnPropertyChanged(propertyName);
        }

        //--------------------------------------------------------------------------------------
        private void ReadPrompt(string filename)
        {
            // Looks for filename plus ".txt" in the AI routing directory. A missing directory or
            // file leaves Prompt as it is, and a read failure is only traced. For the null set by
            // ExecuteResetPromptCommand, the name becomes just ".txt".
            var directory = PathHelper.GetAiRoutingDirectory();
            if (Directory.Exists(directory))
            {
                var filepath = Path.Combine(directory, filename + ".txt");
                if (File.Exists(filepath))
                {
                    try
                    {
                        Prompt = File.ReadAllText(filepath);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"AIRoutingViewModel.ReadPrompt failed: {ex}", "Error");
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------------
        public override void OnViewChanged(Window view)
        {
            // Every time a non-null view is attached, the persisted result is reloaded and
            // replaces whatever AIRoute currently holds.
            if (view != null)
            {
                RestoreLastLoadedRoute();
            }

            base.OnViewChanged(view);
        }

        //--------------------------------------------------------------------------------------------
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            try
            {
                // The window position is saved only while the window is shown. The result is saved
                // in every case.
                if (View?.IsVisible == true)
                {
                    PersistWindowPosition();
                }

                PersistItems();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.OnApplicationShutdownRequest failed: {ex}", "Error");
            }
        }

        //--------------------------------------------------------------------------------------
        private void PersistItems()
        {
            try
            {
                var path = PathHelper.GetAiRoutingLastResultFilename();
                // A null AIRoute serializes as the JSON text null. RestoreLastLoadedRoute reads
                // that back as null and keeps its current route.
                var json = JsonConvert.SerializeObject(AIRoute, Formatting.Indented);

                // The old file is removed before writing. If the write then fails, no earlier
                // result is left behind, and the failure is only traced.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.PersistItems failed: {ex}", "Error");
            }
        }

        //--------------------------------------------------------------------------------------
        private void RestoreLastLoadedRoute()
        {
            try
            {
                var path = PathHelper.GetAiRoutingLastResultFilename();
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    var route = JsonConvert.DeserializeObject<AIRouteViewModel>(json);
                    // A file that deserializes to null leaves AIRoute unchanged, so restoring an
                    // empty result never clears a route already shown.
                    if (route != null)
                    {
                        AIRoute = route;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.PersistItems failed: {ex}", "Error");
            }
        }

        //--------------------------------------------------------------------------------------
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            // Mirrors the registration in the constructor, and takes the view out of
            // WindowObserver's tracking before the base close handling runs.
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
            WindowObserver.Current.Remove(View);

            base.OnViewClosed(sender, e);
        }

        //--------------------------------------------------------------------------------------
        public bool IsMapFullscreen
        {
            get => isMapFullscreen;
            set
            {
                // FullScreenRowSpan is computed from this flag, so its change is raised here: 8
                // rows in fullscreen, 1 otherwise.
                SetProperty(ref isMapFullscreen, value);
                OnPropertyChanged(nameof(FullScreenRowSpan));
            }
        }

        //--------------------------------------------------------------------------------------
        public int FullScreenRowSpan => IsMapFullscreen ? 8 : 1;

        //--------------------------------------------------------------------------------
        public AIRouteViewModel AIRoute
        {
            get => aiRoute;
            // Goes through SetProperty, so the OnPropertyChanged override also refreshes
            // AidenOpacity and command states.
            set => SetProperty(ref aiRoute, value);
        }

        /// <summary>
        /// Fully opaque while there is no route, and dimmed to 0.2 once any route object exists,
        /// even one without a result yet.
        /// </summary>
        public double AidenOpacity
        {
            get
            {
                if (AIRoute == null)
                {
                    return 1;
                }

                return 0.2;
            }
        }

        //--------------------------------------------------------------------------------
        public bool IsViewEnabled
        {
            get => isViewEnabled;
            set => SetProperty(ref isViewEnabled, value);
        }

        //--------------------------------------------------------------------------------
        public string Start
        {
            get => start;
            set => SetProperty(ref start, value);
        }

        //--------------------------------------------------------------------------------
        public string Vias
        {
            get => vias;
            set => SetProperty(ref vias, value);
        }

        //--------------------------------------------------------------------------------
        public string End
        {
            get => end;
            set => SetProperty(ref end, value);
        }

        //--------------------------------------------------------------------------------
        public string Prompt
        {
            get => prompt;
            set => SetProperty(ref prompt, value);
        }

        //--------------------------------------------------------------------------------
        public int ProgressValue
        {
            get => progressValue;
            set => SetProperty(ref progressValue, value);
        }

        //--------------------------------------------------------------------------------
        public bool IsRunning
        {
            get => isRunning;
            set => SetProperty(ref isRunning, value);
        }

        //--------------------------------------------------------------------------------
        public double AIRoutingBrowserZoomFactor
        {
            get
            {
                // Stored values outside 0.1 to 10.0 are reset to 1.0 on read. The setter stores
                // any value, so stepping down from 0.1 gives about 0, and the next read returns
                // 1.0.
                if (Settings.Default.AIRoutingBrowserZoomFactor < 0.1 || Settings.Default.AIRoutingBrowserZoomFactor > 10.0)
                {
                    Settings.Default.AIRoutingBrowserZoomFactor = 1.0;
                }

                return Settings.Default.AIRoutingBrowserZoomFactor;
            }
            set
            {
                Settings.Default.AIRoutingBrowserZoomFactor = value;
                // Raised by hand because the value lives in Settings rather than in a field
                // handled by SetProperty.
                OnPropertyChanged(nameof(AIRoutingBrowserZoomFactor));
            }
        }

        //--------------------------------------------------------------------------------
        public ObservableCollection<string> SavedPrompts
        {
            get
            {
                // The field is assigned before RefreshAiPrompts runs. The SavedPrompts access
                // inside that method then returns this instance instead of entering the getter's
                // creation branch again.
                if (savedPrompts == null)
                {
                    savedPrompts = new ObservableCollection<string>();
                    RefreshAiPrompts();
                }

                return savedPrompts;
            }
        }

        //--------------------------------------------------------------------------------------
        private void RefreshAiPrompts()
        {
            try
            {
                // The selection is read before the list is emptied and written back after it is
                // refilled, so it ends as it began. The setter only acts on a real change, so
                // restoring the same name does not re-read the file.
                var savedSelection = AIRoutingSelectedPrompt;

                SavedPrompts.Clear();

                var directory = PathHelper.GetAiRoutingDirectory();
                if (Directory.Exists(directory))
                {
                    // Only .txt files are listed, and only their names without extension, which
                    // matches how ReadPrompt adds ".txt" back. Directory.GetFiles does not
                    // guarantee any order.
                    var files = Directory.GetFiles(directory, "*.txt");
                    foreach (var file in files)
                    {
                        savedPrompts.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }

                // The collection instance does not change, yet a change for SavedPrompts is still
                // raised after the refill.
                OnPropertyChanged(nameof(SavedPrompts));
                AIRoutingSelectedPrompt = savedSelection;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.RefreshAiPrompts failed: {ex}", "Error");
            }
        }

        //--------------------------------------------------------------------------------
        public string AIRoutingSelectedPrompt
        {
            // Has no field of its own and reads and writes the settings value directly. A real
            // change raises the event, and the override answers that by calling ReadPrompt.
            get => Settings.Default.AIRoutingSelectedPromptFilename;
            set
            {
                if (Settings.Default.AIRoutingSelectedPromptFilename != value)
                {
                    Settings.Default.AIRoutingSelectedPromptFilename = value;
                    OnPropertyChanged(nameof(AIRoutingSelectedPrompt));
                }
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand ShowAiRoutingOnlineHelpCommand
        {
            // Always executable. It opens a fixed online help topic.
            get { return showAiRoutingOnlineHelpCommand ?? (showAiRoutingOnlineHelpCommand = new CommandHandler(() => ExecuteShowAiRoutingOnlineHelpCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteShowAiRoutingOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.routeplanner.example/ai-routing");
        }

        //----------------------------------------------------------------------------------
        public ICommand DecreaseFontSizeCommand
        {
            get { return decreaseFontSizeCommand ?? (decreaseFontSizeCommand = new CommandHandler(() => ExecuteDecreaseFontSizeCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteDecreaseFontSizeCommand()
        {
            // Goes through the property, so an out-of-range stored value is first reset to 1.0 and
            // then reduced to 0.9.
            AIRoutingBrowserZoomFactor -= 0.1;
        }

        //----------------------------------------------------------------------------------
        public ICommand IncreaseFontSizeCommand
        {
            get { return increaseFontSizeCommand ?? (increaseFontSizeCommand = new CommandHandler(() => ExecuteIncreaseFontSizeCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteIncreaseFontSizeCommand()
        {
            AIRoutingBrowserZoomFactor += 0.1;
        }

        //----------------------------------------------------------------------------------
        public ICommand StartCreateAiRouteCommand
        {
            // Runs only while offline mode is off and both Start and End are non-empty. Vias may
            // be left empty.
            get { return startCreateAiRouteCommand ?? (startCreateAiRouteCommand = new CommandHandler(() => ExecuteStartCreateAiRouteCommand(), () => !MainViewModel.IsOfflineModeActive && !string.IsNullOrEmpty(Start) && !string.IsNullOrEmpty(End))); }
        }

        /// <summary>
        /// Async void command handler. Every exception is caught inside, so none escapes to the
        /// dispatcher.
        /// </summary>
        private async void ExecuteStartCreateAiRouteCommand()
        {
            try
            {
                IsRunning = true;

                // A fresh AIRoute without a result replaces the previous one before the call.
                // Clear and Import are disabled, and the dimmed opacity shows while waiting.
                AIRoute = new AIRouteViewModel(Start, End, Vias);

                StartProgress();

                // [LANGUAGE] becomes the display name of the current UI culture, so the answer
                // comes back in the interface language.
                var replacedPrompt = Prompt
                                    .Replace("[START]", Start)
                                    .Replace("[END]", End)
                                    .Replace("[LANGUAGE]", UiCulture.CurrentCulture.DisplayName);

                if (!string.IsNullOrEmpty(Vias))
                {
                    replacedPrompt = replacedPrompt.Replace("[VIAS]", Vias);
                }
                else
                {
                    // With DefaultPrompt and no vias, the line "Integrate these mandatory stops
                    // into the forward progression: [VIAS]" is dropped. The next line, about
                    // reordering them, stays. Only the first line containing [VIAS] is removed.
                    var lines = replacedPrompt.Split(new char[] { '\n' }).ToList();

                    var viasLine = lines.FirstOrDefault(l => l.Contains("[VIAS]"));
                    if (viasLine != null)
                    {
                        lines.Remove(viasLine);
                        replacedPrompt = string.Join("\n", lines);
                    }
                }

                // SendMessageToCloudService returns null on any failure. That case leaves the
                // empty AIRoute in place and shows no error message.
                var result = await SendMessageToCloudService(replacedPrompt, maxTokens: 2048, temperature: 1.0);
                if (!string.IsNullOrEmpty(result))
                {
                    // The text returned becomes the result of a new AIRoute, which enables Clear
                    // and Import.
                    AIRoute = new AIRouteViewModel(Start, End, Vias, result);
                }
            }
            catch (Exception ex)
            {
                // Reached only for exceptions raised in this method itself. The return still lets
                // the finally block run.
                MessageBoxEx.Show($"Failed to ask Aiden: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // StopProgress also sets IsRunning to false and ProgressValue to 0, whether the
                // request succeeded or failed.
                StopProgress();
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand CancelCreateAiRouteCommand
        {
            get { return cancelCreateAiRouteCommand ?? (cancelCreateAiRouteCommand = new CommandHandler(() => ExecuteCancelCreateAiRouteCommand(), () => !MainViewModel.IsOfflineModeActive)); }
        }

        /// <summary>
        /// StopProgress cancels only the progress animation token and resets IsRunning and
        /// ProgressValue. When no animation is active it does nothing.
        /// </summary>
        private void ExecuteCancelCreateAiRouteCommand()
        {
            try
            {
                if (IsRunning)
                {
                    StopProgress();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to cancel Aiden: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand ClearAiRouteCommand
        {
            // Enabled only while the current AIRoute holds a result.
            get { return clearAiRouteCommand ?? (clearAiRouteCommand = new CommandHandler(() => ExecuteClearAiRouteCommand(), () => AIRoute?.HasResult == true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteClearAiRouteCommand()
        {
            // Keeps the start, end and vias of the current route but drops its result. The
            // command's CanExecute ensures AIRoute is non-null whenever the command invokes this.
            AIRoute = new AIRouteViewModel(AIRoute.Start, AIRoute.End, AIRoute.Vias);
            ProgressValue = 0;
        }

        //----------------------------------------------------------------------------------
        public ICommand ImportAiRouteCommand
        {
            // The async lambda awaits the import, so exceptions are handled inside
            // ExecuteImportAiRouteCommand.
            get { return importAiRouteCommand ?? (importAiRouteCommand = new CommandHandler(async () => await ExecuteImportAiRouteCommand(), () => AIRoute?.HasResult == true)); }
        }

        //----------------------------------------------------------------------------------
        private async Task ExecuteImportAiRouteCommand()
        {
            try
            {
                if (AIRoute == null || string.IsNullOrEmpty(AIRoute.Result))
                {
                    return;
                }

                // The free edition shows the upgrade prompt and imports nothing.
                if (MainViewModel.IsFreeEdition)
                {
                    EditionHelper.ShowGoPro(View);
                    return;
                }

                var waypoints = AIRoute.GetWaypoints();
                if (!waypoints.IsNullOrEmpty())
                {
                    // The new route sorts after every existing one. With SortingIds 1, 4 and 2 the
                    // new Id is 5, and with no routes it is 1.
                    int nextSortingId = 1;
                    if (MainViewModel.Routes.Any())
                    {
                        nextSortingId = MainViewModel.Routes.Select(r => r.SortingId).Max() + 1;
                    }

                    var color = ColorHelper.GetNewRouteColor(MainViewModel.Routes);
                    // The color is picked from the colors already in use, before the route is
                    // added.
                    var route = new RouteViewModel(nextSortingId, AIRoute, color);

                    var wayPointResolver = new WayPointResolver();
                    // Locations are resolved before duplicates are removed, so the comparison runs
                    // on resolved data.
                    await wayPointResolver.ResolveLocationsAsync(route);
                    LocationHelper.RemoveDuplicates(route);

                    // Every existing selection is cleared before the new route is added and
                    // selected, leaving it as the only selected route.
                    RouteViewModel.ClearSelection(MainViewModel.Routes);
                    MainViewModel.Routes.Add(route);
                    route.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to import route: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true)); }
        }

        private void ExecuteCloseCommand()
        {
            // The current inputs are copied into settings, where the constructor reads them the
            // next time the window opens.
            Settings.Default.AiRoutingStart = Start;
            Settings.Default.AiRoutingVias = Vias;
            Settings.Default.AiRoutingEnd = End;
            Settings.Default.AIRoutingSelectedPromptFilename = AIRoutingSelectedPrompt;

            ProgressValue = 0;
            // The progress bar is reset before the view is asked to close.
            CloseAction.Invoke();
        }

        //----------------------------------------------------------------------------------
        public ICommand SaveItemCommand
        {
            // The command parameter is cast to AIRouteViewModel. A null parameter reaches
            // ExecuteSaveItemCommand and returns there.
            get { return saveItemCommand ?? (saveItemCommand = new CommandHandler(item => ExecuteSaveItemCommand((AIRouteViewModel)item), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteSaveItemCommand(AIRouteViewModel item)
        {
            try
            {
                if (item == null)
                {
                    return;
                }

                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Title = Resources.Title_SaveToFile,
                    Filter = Resources.Filter_TextFilesTxtAllFiles,
                    DefaultExt = "txt",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastAidenFolder),
                };

                // GetValueOrDefault turns a cancelled or closed dialog into false, and then
                // nothing is written.
                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    // The chosen folder is remembered and settings are saved at once, so the next
                    // save dialog opens there.
                    Settings.Default.LastAidenFolder = Path.GetDirectoryName(dlg.FileName);
                    Settings.Default.Save();

                    // The raw result text is written as it is, without conversion.
                    var text = item.Result;
                    File.WriteAllText(dlg.FileName, text);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to save the selected item: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand DeleteItemCommand
        {
            get { return deleteItemCommand ?? (deleteItemCommand = new CommandHandler(item => ExecuteDeleteItemCommand((AIRouteViewModel)item), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteDeleteItemCommand(AIRouteViewModel item)
        {
            try
            {
                // Ignores the item passed in and always clears AIRoute. That restores full opacity
                // and disables Clear and Import, and a null result is written on the next
                // shutdown.
                AIRoute = null;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Failed to delete the selected item: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand ResetPromptCommand
        {
            get { return resetPromptCommand ?? (resetPromptCommand = new CommandHandler(() => ExecuteResetPromptCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteResetPromptCommand()
        {
            try
            {
                // The selection is cleared first. The ReadPrompt that this triggers cannot then
                // override the default, because Prompt is set after it.
                AIRoutingSelectedPrompt = null;
                Prompt = DefaultPrompt;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.ExecuteResetPromptCommand failed: {ex}", "Error");
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand OpenPromptCommand
        {
            get { return openPromptCommand ?? (openPromptCommand = new CommandHandler(() => ExecuteOpenPromptCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteOpenPromptCommand()
        {
            try
            {
                // Any file can be read into Prompt. The saved prompt selection stays as it is.
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Resources.Title_SaveToFile,
                    Filter = Resources.Filter_TextFilesTxtAllFiles,
                    DefaultExt = "txt",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetAiRoutingDirectory(),
                };

                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    Prompt = File.ReadAllText(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.ExecuteOpenPromptCommand failed: {ex}", "Error");
            }
        }

        //----------------------------------------------------------------------------------
        public ICommand SavePromptCommand
        {
            get { return savePromptCommand ?? (savePromptCommand = new CommandHandler(() => ExecuteSavePromptCommand(), () => true)); }
        }

        //----------------------------------------------------------------------------------
        private void ExecuteSavePromptCommand()
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Title = Resources.Title_SaveToFile,
                    Filter = Resources.Filter_TextFilesTxtAllFiles,
                    DefaultExt = "txt",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetAiRoutingDirectory(),
                };

                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    // The prompt list is rebuilt after the write. Only files saved in the AI
                    // routing directory appear in it, because RefreshAiPrompts lists only that
                    // folder.
                    File.WriteAllText(dlg.FileName, Prompt);
                    RefreshAiPrompts();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.ExecuteSavePromptCommand failed: {ex}", "Error");
            }
        }

        //----------------------------------------------------------------------------------
        public async Task<string> SendMessageToCloudService(string prompt, int maxTokens, double? temperature = 1.0, bool displayProgressInfo = false)
        {
            // This token source serves only to stop the optional progress thread. The HTTP request
            // itself runs without a token.
            var cts = new CancellationTokenSource();

            try
            {
                if (displayProgressInfo)
                {
                    // Starts only when displayProgressInfo is set, as a lowest-priority STA
                    // thread. The token is passed as the thread start argument and cast back
                    // inside.
                    var thread = new Thread(new ParameterizedThreadStart(obj =>
                    {
                        DispatcherHelper.Execute(() =>
                        {
                            try
                            {
                                var token = (CancellationToken)obj;

                                // while (sec-- > 0) runs 30 times, for sec values 30 down to 1, so
                                // the display advances once a second for up to about 30 seconds.
                                // It stops early when the token is cancelled.
                                var sec = 30;
                                ProgressInfoManager.Current.Open(null, 0, sec, 0, Resources.Text_WaitingForAiResults, 200, nameof(SendMessageToCloudService));
                                while (sec-- > 0)
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    ProgressInfoManager.Current.IncrementProgress(nameof(SendMessageToCloudService));
                                    Thread.Sleep(1000);
                                }
                            }
                            finally
                            {
                                // The progress display is closed under the same key it was opened
                                // with, whether the loop finished or was cancelled.
                                ProgressInfoManager.Current.Close(false, nameof(SendMessageToCloudService));
                            }
                        });
                    }))
                    {
                        Priority = ThreadPriority.Lowest,
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(cts.Token);
                }

                // CloudBaseUrl is joined to "api/ai/" by plain concatenation, so it needs a
                // trailing slash.
                var uri = new Uri(MainViewModel.CloudBaseUrl + "api/ai/");

                var licenseKey = LicenseManager.Current.GetLicenseKey();
                // The free cloud license is sent only by the free edition. Otherwise
                // KeyFreeEdition stays null.
                var freeLicenseKey = MainViewModel.IsFreeEdition ? LicenseManager.Current.GetFreeCloudLicense() : null;

                var request = new AiRequest
                {
                    Key = licenseKey?.GetSHA1(),
                    KeyFreeEdition = freeLicenseKey,
                    Action = AiRequest.ActionEnum.ProcessPrompt,
                    MaxTokens = maxTokens,
                    Temperature = temperature,
                    Prompt = prompt,
                    ISOCode = UiCulture.CurrentCulture.ISOCode,
                };

                var response = await PostAiRequestAsync(uri, request);
                // The answer is used only when the response carries a result. Its Base64 text is
                // decoded back into a string.
                if (response != null && response.HasResult)
                {
                    return response.ResultBase64.FromBase64String();
                }
            }
            catch (Exception)
            {
                // ignore
            }
            finally
            {
                if (displayProgressInfo)
                {
                    // Cancelling stops the progress thread's loop, whether the request succeeded
                    // or failed.
                    cts.Cancel();
                    cts.Dispose();
                }
            }

            return null;
        }

        //----------------------------------------------------------------------------------
        private async Task<AiResponse> PostAiRequestAsync(Uri uri, AiRequest request)
        {
            // A new HttpClient is created for each call. After three minutes the request fails and
            // the caller's catch handles it.
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(3);

                // Newtonsoft turns the request into JSON text, and PostAsJsonAsync encodes that
                // text again. The body sent is therefore a JSON string literal that contains the
                // request JSON.
                var requestContent = JsonConvert.SerializeObject(request);
                var response = await client.PostAsJsonAsync(uri, requestContent);

                // The body is parsed without checking the status code. The as cast yields null
                // when the parsed object is not an AiResponse.
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(AiResponse));
                    return dataContractJsonSerializer.ReadObject(stream) as AiResponse;
                }
            }
        }

        //--------------------------------------------------------------------------------------
        public void StartProgress()
        {
            // Any earlier animation is cancelled first, so only one progress loop updates
            // ProgressValue at a time.
            StopProgress();

            progressCts = new CancellationTokenSource();
            var token = progressCts.Token;

            // Fire-and-forget loop. It writes ProgressValue through View.Dispatcher, so a view
            // must be attached while it runs.
            _ = Task.Run(async () =>
            {
                try
                {
                    var total = 100.0;

                    var k = 0.05;

                    var t = 0.0;
                    const double dt = 1.0;

                    await View.Dispatcher.InvokeAsync(() => ProgressValue = 0);

                    while (!token.IsCancellationRequested)
                    {
                        // p = 100·(1 − e^(−0.05·t)) with t counted in steps. p is 0 at t=0, about
                        // 4.9 at t=1, 39.3 at t=10, 63.2 at t=20 and 95.0 at t=60. It approaches
                        // 100 but never reaches it.
                        var p = total * (1 - Math.Exp(-k * t));
                        var p2 = p;

                        // The cast truncates, so 4.88 shows as 4.
                        await View.Dispatcher.InvokeAsync(() => ProgressValue = (int)p2);

                        // The wait grows as 100·e^(0.05·p) milliseconds. At p=0 it is 100 ms, at
                        // p≈39 about 715 ms, at p≈63 about 2.4 s and at p=95 about 11.6 s, so the
                        // bar slows down as it fills.
                        var delay = total * Math.Exp(0.05 * p);

                        // Task.Delay throws TaskCanceledException when StopProgress cancels the
                        // token. That ends the loop through the silent catch below.
                        await Task.Delay((int)delay, token);

                        t += dt;
                    }
                }
                catch (TaskCanceledException)
                {
                    // ignore
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"AIRoutingViewModel.StartProgress failed: {ex}", "Error");
                }
            });
        }

        //--------------------------------------------------------------------------------------
        public void StopProgress()
        {
            try
            {
                // Acts only when an animation exists. A second call, such as Cancel followed by
                // the finally in ExecuteStartCreateAiRouteCommand, therefore does nothing.
                if (progressCts != null)
                {
                    // The token is cancelled before the source is disposed, and the field is
                    // cleared, so the next StartProgress creates a fresh one.
                    progressCts.Cancel();
                    progressCts.Dispose();
                    progressCts = null;

                    IsRunning = false;
                    ProgressValue = 0;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.StopProgress failed: {ex}", "Error");
            }
        }

        //--------------------------------------------------------------------------------------
        public static async Task<string> CreateAiRoutePromptV2(MainViewModel mainViewModel, RouteViewModel route, AIDescriptionOptionsViewModel options)
        {
            try
            {
                var total = route.RoutePoints.Count + mainViewModel.POIs.Count;
                // Progress is tracked under this method's name, and the finally block closes it
                // whether the method returns, is cancelled or fails.
                ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, route.RoutePoints.Count, 1, Resources.Progress_AidenIsWorkingForYou, 200, nameof(CreateAiRoutePromptV2));

                var waypointResolver = new WayPointResolver();

                // Called before any AIOptions.GetPrompt or FormatPrompt calls below.
                AIOptions.Open();

                // Route point addresses are fetched only when some are missing. The prompt parts
                // are built from these addresses.
                if (!route.IsAdressDataComplete)
                {
                    await route.RequestAddressData();
                }

                // This call updates POI distances to the route and fills in missing nearby
                // addresses. The loop below filters POIs by those values.
                await RequestPOIAddressDataAsync(mainViewModel, route, waypointResolver);

                // stopIndex numbers stops from 0. Real route points and included POIs take the
                // current value and then advance it, while shaping points take it without
                // advancing. Example: A is a stop, one near POI lies after A, then S is a shaping
                // point and B a stop. A gets 0, the POI 1, S 2 and B 2.
                var stopIndex = 0;
                var promptParts = new List<string>();

                // The summary part comes first when enabled. Its FormatPrompt call passes the
                // start and end addresses, the English perspective and language names and
                // MaxTokens, with empty strings for the remaining slots.
                if (options.IsAiCreateSummaryEnabled)
                {
                    var promptSummary = AIOptions.GetPrompt(AIOption.AIOptionType.IsSummary);
                    if (!string.IsNullOrEmpty(promptSummary))
                    {
                        promptSummary = AIOptions.FormatPrompt(promptSummary, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptSummary);
                    }
                }

                // The intro part follows the summary, filled from the same start, end,
                // perspective, language and token values.
                if (options.IsAiCreateIntroEnabled)
                {
                    var promptIntro = AIOptions.GetPrompt(AIOption.AIOptionType.IsIntro);
                    if (!string.IsNullOrEmpty(promptIntro))
                    {
                        promptIntro = AIOptions.FormatPrompt(promptIntro, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptIntro);
                    }
                }

                foreach (var point in route.RoutePoints)
                {
                    // Each route point advances the progress display. A cancel there ends the
                    // method with null, and the finally block closes the display.
                    ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRoutePromptV2));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }

                    // A null prompt part means this point adds no text, although it still counts
                    // toward stopIndex and collects its POIs.
                    var promptPart = AIOptions.GetPrompt(point, options);
                    if (promptPart != null)
                    {
                        // A point is snapped to the road only once. A point that already has
                        // SnappedPoint is not snapped again.
                        if (point.SnappedPoint == null)
                        {
                            point.SnappedPoint = await WayPointResolver.SnapPointToRoadAsync(point.Location);
                        }

                        // duration is null when the pause has no length in minutes.
                        var duration = point.PauseViewModel.DurationInMinutes != null ? $"{point.PauseViewModel.DurationInMinutes}" : null;
                        // Distance from start is rounded to two decimals. A point without a
                        // DistanceFromStart throws at .Value, and the outer catch turns that into
                        // a null result.
                        promptParts.Add(AIOptions.FormatPrompt(promptPart, point.Address, point.Next?.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, stopIndex.ToString(), Math.Round(point.DistanceFromStart.Value, 2).ToString(), duration));
                    }

                    // A null IsShapingPoint counts as a stop, because only an explicit true skips
                    // the increment.
                    if (point.IsShapingPoint != true)
                    {
                        stopIndex++;
                    }

                    // POIs are assigned to the half-open distance range [this point, next point).
                    // The final point has no Next, so it takes every POI at or beyond its distance.
                    var poisBetweenPoints = mainViewModel.POIs.Where(p => p.DistanceToTrackOrRouteStart >= point.DistanceFromStart && (point.Next == null || p.DistanceToTrackOrRouteStart < point.Next.DistanceFromStart)).ToList();
                    // POIs with no distance value never match the filter above, since lifted
                    // comparisons with null are false.
                    if (poisBetweenPoints.Any())
                    {
                        // With POIs turned off, the matched POIs add no text, no progress steps
                        // and no stop numbers.
                        if (options.IsAiIncludePOIsEnabled)
                        {
                            foreach (var poi in poisBetweenPoints)
                            {
                                ProgressInfoManager.Current.IncrementProgress(nameof(CreateAiRoutePromptV2));
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    return null;
                                }

                                // Includes POIs up to 1.0 from the route, such as 0.4 but not 1.5.
                                // The negated form also admits a value for which > 1.0 is false
                                // without being ≤ 1.0, such as a null or NaN.
                                if (!(poi.DistanceToRoute > 1.0))
                                {
                                    var promptPartPoi = AIOptions.GetPrompt(poi);
                                    if (promptPartPoi != null)
                                    {
                                        if (poi.SnappedPoint == null)
                                        {
                                            poi.SnappedPoint = await WayPointResolver.SnapPointToRoadAsync(poi.Location);
                                        }

                                        promptParts.Add(AIOptions.FormatPrompt(promptPartPoi, poi.Address, string.Empty, poi.RoadName, string.Empty, string.Empty, string.Empty, poi.Name, poi.Description, stopIndex.ToString(), Math.Round(poi.DistanceToTrackOrRouteStart.Value, 2).ToString(), null));
                                    }

                                    // A nearby POI takes a stop number even when it has no prompt
                                    // text.
                                    stopIndex++;
                                }
                            }
                        }
                    }
                }

                // The outro uses the intro flag, so intro and outro appear together or not at all.
                if (options.IsAiCreateIntroEnabled)
                {
                    var promptOutro = AIOptions.GetPrompt(AIOption.AIOptionType.IsOutro);
                    if (!string.IsNullOrEmpty(promptOutro))
                    {
                        promptOutro = AIOptions.FormatPrompt(promptOutro, route.StartPoint.Address, route.EndPoint.Address, string.Empty, AIDescriptionPerspectives.GetDisplayNameEnglish(options.Perspective), options.Language.DisplayNameEnglish, options.MaxTokens.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        promptParts.Add(promptOutro);
                    }
                }

                // Parts are joined with single spaces in the order built: summary, intro, points
                // with their POIs, outro.
                return string.Join(" ", promptParts);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.CreateAiRoutePrompt failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CreateAiRoutePromptV2));
            }

            // Reached after an exception, which is only traced, so callers get null both on
            // failure and on cancel.
            return null;
        }

        //--------------------------------------------------------------------------------------
        private static async Task RequestPOIAddressDataAsync(MainViewModel mainViewModel, RouteViewModel route, WayPointResolver waypointResolver)
        {
            try
            {
                // Runs only when POIs exist and are visible. Otherwise distances and addresses
                // stay as they were.
                if (mainViewModel.POIs.Any() && mainViewModel.IsPOIsVisible)
                {
                    // This progress display has its own key, separate from the one opened by
                    // CreateAiRoutePromptV2.
                    ProgressInfoManager.Current.Open(null, 0, mainViewModel.POIs.Count, 0, Resources.Progress_ProcessingAddressData, null, nameof(RequestPOIAddressDataAsync));

                    foreach (var poi in mainViewModel.POIs)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(RequestPOIAddressDataAsync));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        // The distance is updated for every POI visited, including those that
                        // already have an address.
                        poi.UpdateDistanceToRoute(route);
                        // Only POIs near the route (see the 1.0 test in CreateAiRoutePromptV2)
                        // that still lack an address are geocoded, which limits lookups to POIs
                        // that can end up in the prompt.
                        if (!(poi.DistanceToRoute > 1.0) && !poi.HasAddress)
                        {
                            var address = await waypointResolver.TryFindAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
                            if (address != null)
                            {
                                // The address is built as "AddressLine, PostalCode Locality". A
                                // failed lookup returning null leaves the POI without an address.
                                poi.Address = address.AddressLine + ", " + address.PostalCode + " " + address.Locality;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"AIRoutingViewModel.RequestPOIAddressData failed: {ex}", "Error");
            }
            finally
            {
                // Closes this helper's progress display after normal completion, a cancel or a
                // traced error.
                ProgressInfoManager.Current.Close(false, nameof(RequestPOIAddressDataAsync));
            }
        }
    }
}
