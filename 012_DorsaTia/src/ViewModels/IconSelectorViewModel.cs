/*
 * Backs an icon picker. It loads the icons held by POIIconManager into Icons, sorted by name, and
 * exposes a copy filtered by name prefix in FilteredIcons. Commands add icons to the POI icons
 * folder by drawing one, copying files or rendering a FontAwesome glyph, or delete one. Each of
 * them changes the folder, then calls POIIconManager.Current.RefreshAllIcons and then
 * ReadAvailableIcons, so the rebuilt list sees the new contents. SelectIconCommand sets
 * SelectedIcon and then invokes ConfirmSelection. A browser command listens for download messages
 * only while its modal window is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Views;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using FontAwesome.WPF;

namespace DorsaTia.ViewModels
{
    public class IconSelectorViewModel : ViewModelBase
    {
        #region Properties, Indexers

        /// <summary>
        /// Invoked unconditionally right after SelectIconCommand sets SelectedIcon, so the owning
        /// code must assign it before that command runs.
        /// </summary>
        public Action ConfirmSelection { get; set; }

        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// Created lazily by the Icons getter, which also subscribes Icons_CollectionChanged, so
        /// every Clear and Add raises a change notice for FilteredIcons.
        /// </summary>
        private ObservableCollection<NamedBitmapImageViewModel> icons;

        /// <summary>
        /// Gets the list with the available icons.
        /// </summary>
        public ObservableCollection<NamedBitmapImageViewModel> Icons
        {
            get
            {
                if (icons == null)
                {
                    icons = new ObservableCollection<NamedBitmapImageViewModel>();
                    icons.CollectionChanged += Icons_CollectionChanged;
                }
                return icons;
            }
        }

        private NamedBitmapImageViewModel selectedIcon;

        /// <summary>
        /// Gets or sets the selected icon.
        /// </summary>
        public NamedBitmapImageViewModel SelectedIcon
        {
            get
            {
                return selectedIcon;
            }
            set
            {
                SetProperty(ref selectedIcon, value);
            }
        }

        /// <summary>
        /// Case-insensitive name prefix; when OnPropertyChanged is raised for Filter, the override
        /// also raises it for FilteredIcons.
        /// </summary>
        private string filter;

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                SetProperty(ref filter, value);
            }
        }
        #endregion //Properties, Indexers

        #region Ctor
        public IconSelectorViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            // Icons is filled once here; after that it is rebuilt only by the commands below.
            ReadAvailableIcons();
        }
        #endregion//Ctor

        #region methods
        private void ReadAvailableIcons()
        {
            // Clearing first keeps the rebuild from duplicating entries. Clear and each Add fire
            // CollectionChanged, so loading 20 icons announces FilteredIcons 21 times.
            Icons.Clear();
            // Adds the manager's own instances in Name order, so the list is alphabetical whatever
            // order the manager keeps.
            foreach (NamedBitmapImageViewModel icon in POIIconManager.Current.Icons.OrderBy(i => i.Name))
            {
                Icons.Add(icon);
            }
        }

        /// <summary>
        /// Called after a property value was changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public override void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // FilteredIcons has no setter or backing field, so a Filter change has to be announced
            // here for bound views to read it again.
            if (propertyName == nameof(Filter))
            {
                OnPropertyChanged(nameof(FilteredIcons));
            }

            base.OnPropertyChanged(propertyName);
        }

        private void Icons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(FilteredIcons));
        }
        #endregion //methods

        #region FilteredIcons
        /// <summary>
        /// Gets the items by current filter.
        /// </summary>
        public List<NamedBitmapImageViewModel> FilteredIcons
        {
            get
            {
                // A null or empty filter returns every icon as a new list.
                if (string.IsNullOrEmpty(Filter))
                {
                    return (from c in Icons select c).ToList();
                }
                // Keeps names that start with the filter, comparing lower-cased forms, and icons
                // with no name never match. Example: filter "Ba" keeps "bank.png" and "Bar.png"
                // but not "cab.png". Each read builds a new List, so bindings get a fresh instance
                // after every notice.
                return (from c in Icons
                        where c.Name != null && c.Name.ToLower().StartsWith(Filter.ToLower())
                        select c).ToList();
            }
        }
        #endregion//FilteredIcons

        #region CreateIconCommand
        private ICommand createIconCommand;

        /// <summary>
        /// Gets the create icon command.
        /// </summary>
        public ICommand CreateIconCommand
        {
            get
            {
                // Created on first read and cached; the can-execute delegate returns true, so the
                // command is never disabled.
                return createIconCommand ?? (createIconCommand = new CommandHandler(() => ExecuteCreateIconCommand(), () => { return true; }));
            }
        }

        private void ExecuteCreateIconCommand()
        {
            try
            {
                IconEditorView view = new IconEditorView();
                view.Owner = View;
                // Only a dialog result of true continues; false, or null when the window is just
                // closed, does nothing.
                if (view.ShowDialog().GetValueOrDefault())
                {
                    // Get the icon.
                    System.Windows.Media.Imaging.BitmapImage image = view.DataContext.SelectedIcon;

                    // Write the icon.
                    string path = FileHelper.GetUniqueFilename(System.IO.Path.Combine(PathHelper.GetPoiIconsFolder(), "NewIcon.png"));
                    // The target path comes from FileHelper.GetUniqueFilename applied to
                    // NewIcon.png in the POI icons folder; the selection step below matches on
                    // this file name.
                    ImageHelper.SaveBitmapSourceToFile(image, path);

                    // The manager must rescan before ReadAvailableIcons copies its list, or the
                    // new file would not be in Icons.
                    POIIconManager.Current.RefreshAllIcons();

                    ReadAvailableIcons();
                    OnPropertyChanged(nameof(FilteredIcons));

                    // Finds the new entry by comparing the saved file name with each icon's Name,
                    // ignoring case; when none matches, SelectedIcon becomes null.
                    SelectedIcon = Icons.FirstOrDefault(i => i.Name.Equals(Path.GetFileName(path), StringComparison.InvariantCultureIgnoreCase));
                }
            }
            catch (Exception err)
            {
                // This command both traces and shows its errors; the other commands here only show
                // them.
                Trace.WriteLine($"IconSelectorViewModel.ExecuteCreateIconCommand failed: {err}", "Error");
                MessageBoxEx.Show(err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion//CreateIconCommand

        #region AddNewCommand

        private ICommand addNewCommand;

        /// <summary>
        /// Gets the add new command.
        /// </summary>
        public ICommand AddNewCommand
        {
            get
            {
                return addNewCommand ?? (addNewCommand = new CommandHandler(() => ExecuteAddNewCommand(), () => { return true; }));
            }
        }

        private void ExecuteAddNewCommand()
        {
            try
            {
                // Several files can be picked at once. The dialog opens in the general icon
                // folder, while the files are copied into the POI icons folder.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = Properties.Resources.Title_AddIcon,
                    Filter = Properties.Resources.Text_FilterBitmapPngBmpAllFiles,
                    DefaultExt = "png",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetIconFolder()
                };
                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    foreach (string filename in dlg.FileNames)
                    {
                        if (File.Exists(filename))
                        {
                            string path = Path.Combine(PathHelper.GetPoiIconsFolder(), Path.GetFileName(filename));
                            // A file whose name already exists in the POI icons folder is skipped,
                            // so an existing icon is never replaced even though Copy is allowed to
                            // overwrite.
                            if (!File.Exists(path))
                            {
                                File.Copy(filename, path, true);
                            }
                        }
                    }
                    // Runs once after all copies, even when every file was skipped.
                    POIIconManager.Current.RefreshAllIcons();

                    ReadAvailableIcons();
                    OnPropertyChanged(nameof(FilteredIcons));
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion //AddNewCommand

        #region OpenIconFinderWebPageCommand

        private ICommand ppenIconFinderWebPageCommand;

        /// <summary>
        /// Gets the open icon finder web page command.
        /// </summary>
        public ICommand OpenIconFinderWebPageCommand
        {
            get
            {
                return ppenIconFinderWebPageCommand ?? (ppenIconFinderWebPageCommand = new CommandHandler(() => ExecuteOpenIconFinderWebPageCommand(), () =>
                {
                    return true;
                }));
            }
        }

        private void ExecuteOpenIconFinderWebPageCommand()
        {
            try
            {
                // The registration lasts only for the modal ShowDialog call. The finally block
                // unregisters even when opening the window throws, so this handler is called only
                // while the window is open.
                Messenger.Default.Register<DownloadResultMessage>(this, OnFilesDownloaded);

                ModalBrowserView2 view = new ModalBrowserView2("IconSelectorView")
                {
                    Title = DorsaTia.Properties.Resources.Title_POIIcons,
                    Url = "https://mapicons.mapsmarker.com/category/markers",
                    IsCopyUrlAndExitEnabled = false,
                    IsCreatePOIEnabled = false
                };
                view.DataContext = view;
                view.Owner = this.View;
                view.ShowDialog();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Messenger.Default.Unregister<DownloadResultMessage>(this);
            }
        }

        private void OnFilesDownloaded(DownloadResultMessage message)
        {
            // A null or empty file list is ignored.
            if (message.FileInfos != null && message.FileInfos.Any())
            {
                // Downloads go to a Downloads subfolder of the general icon folder, which is
                // created on first use.
                string path = Path.Combine(PathHelper.GetIconFolder(), "Downloads");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                foreach (FileInfo info in message.FileInfos)
                {
                    string dest = Path.Combine(path, info.Name);
                    // Existing destination files are kept. A failed copy is traced and the loop
                    // goes on with the next file.
                    if (!File.Exists(dest))
                    {
                        try
                        {
                            File.Copy(info.FullName, dest, true);
                        }
                        catch (Exception err)
                        {
                            Trace.WriteLine($"Failed to write file: '{dest}' Error: {err}", "Error");
                        }
                    }
                }
            }
        }
        #endregion //OpenIconFinderWebPageCommand

        #region DeleteIconCommand

        private ICommand deleteIconCommand;

        /// <summary>
        /// Gets the delete icon command.
        /// </summary>
        public ICommand DeleteIconCommand
        {
            get
            {
                // The parameter is cast to string inside the lambda, so it must be the icon's file
                // name. A parameter of any other type throws there, before the method's try block.
                return deleteIconCommand ?? (deleteIconCommand = new CommandHandler((name) => ExecuteDeleteIconCommand((string)name), () =>
                {
                    return true;
                }));
            }
        }

        private void ExecuteDeleteIconCommand(string name)
        {
            try
            {
                // The name is joined to the POI icons folder. A missing file is not an error, and
                // the list is still refreshed.
                string file = Path.Combine(PathHelper.GetPoiIconsFolder(), name);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                POIIconManager.Current.RefreshAllIcons();

                ReadAvailableIcons();
                OnPropertyChanged(nameof(FilteredIcons));
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion //DeleteIconCommand

        #region SelectIconCommand

        private ICommand selectIconCommand;

        /// <summary>
        /// Gets the select icon command.
        /// </summary>
        public ICommand SelectIconCommand
        {
            get
            {
                // The parameter is cast to BitmapImage inside the lambda, outside the method's try
                // block.
                return selectIconCommand ?? (selectIconCommand = new CommandHandler((image) => ExecuteSelectIconCommand((System.Windows.Media.Imaging.BitmapImage)image), () =>
                {
                    return true;
                }));
            }
        }

        private void ExecuteSelectIconCommand(System.Windows.Media.Imaging.BitmapImage image)
        {
            // BitmapImage has no == overload, so this compares references: the parameter must be
            // the very instance an entry in Icons holds. Otherwise SelectedIcon becomes null and
            // ConfirmSelection still runs.
            SelectedIcon = Icons.FirstOrDefault(i => i.Image == image);

            ConfirmSelection();
        }
        #endregion//SelectIconCommand

        #region OpenFontAwesomeCommand
        private ICommand openFontAwesomeCommand;

        /// <summary>
        /// Gets the open font awesome command.
        /// </summary>
        public ICommand OpenFontAwesomeCommand
        {
            get
            {
                return openFontAwesomeCommand ?? (openFontAwesomeCommand = new CommandHandler(() => ExecuteOpenFontAwesomeCommand(), () => { return true; }));
            }
        }

        private void ExecuteOpenFontAwesomeCommand()
        {
            try
            {
                FontAwesomeView view = new FontAwesomeView
                {
                    Owner = this.View
                };
                FontAwesomeViewModel vm = new FontAwesomeViewModel();
                view.DataContext = vm;
                // The glyph chosen in FontAwesomeViewModel is rendered only when the dialog
                // returns true.
                if (view.ShowDialog().GetValueOrDefault())
                {
                    string filename = FileHelper.GetUniqueFilename(Path.Combine(PathHelper.GetPoiIconsFolder(), "fonticon.png"));

                    // ImageAwesome.CreateImageSource draws the chosen glyph in vm.IconForeground
                    // at size 128. ImageHelper.CreateResizedBitmapFrame is then given 128, 128 and
                    // 0 to produce the frame that is encoded.
                    System.Windows.Media.Imaging.BitmapFrame f = ImageHelper.CreateResizedBitmapFrame(
                        ImageAwesome.CreateImageSource(vm.CurrentIcon.Icon, vm.IconForeground, 128),
                        128, 128, 0);

                    // FileMode.Create overwrites any file at the path, which comes from
                    // GetUniqueFilename applied to fonticon.png. The using block disposes the
                    // stream after the PNG encoder writes its one frame.
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        System.Windows.Media.Imaging.PngBitmapEncoder p = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        p.Frames.Add(f);
                        p.Save(fs);
                        fs.Close();
                    }

                    POIIconManager.Current.RefreshAllIcons();

                    ReadAvailableIcons();
                    OnPropertyChanged(nameof(FilteredIcons));
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion//OpenFontAwesomeCommand
    }
}
