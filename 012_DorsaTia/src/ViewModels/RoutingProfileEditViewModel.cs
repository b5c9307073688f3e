/*
 * Edits a routing profile on a copy. The constructor clones the given profile and the dialog binds
 * to the clone. Only the close and jump commands write the clone back into the original with
 * CopyTo, and each then closes the view with a positive result. Calculating a route from the
 * dialog makes the clone the main window's selected profile, so cancel puts the original back if
 * the clone is still selected. The icon list is built lazily from two folders and rebuilt after an
 * icon is added. Changes are announced through the default MvvmLight messenger after the view
 * closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;

namespace DorsaTia.ViewModels
{
    public class RoutingProfileEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached icon list. Null means RoutingProfileIcons builds it again on its next read, and
        /// the add-icon command uses this to force a reload.
        /// </summary>
        private IconListViewModel routingProfileIcons = null;

        /// <summary>
        /// Each command is created on the first read of its property and the same instance is
        /// returned afterwards, so bindings keep one object per command.
        /// </summary>
        private ICommand addIconCommand = null;
        private ICommand calculateRouteCommand = null;
        private ICommand resetCalculatedRoutesCommand = null;
        private ICommand prevRoutingProfileCommand = null;
        private ICommand cancelCommand = null;
        private ICommand closeCommand = null;

        public RoutingProfileEditViewModel(RoutingProfileViewModel routingProfile)
        {
            this.RoutingProfileOriginal = routingProfile;

            // The original stays untouched while the dialog is open because every binding works on
            // this clone, so cancel needs no undo step.
            this.RoutingProfile = routingProfile.Clone();
            this.RoutingProfile.Validate();
        }

        public RoutingProfileViewModel RoutingProfileOriginal
        {
            get;
        }

        public RoutingProfileViewModel RoutingProfile
        {
            get;
        }

        public IconListViewModel RoutingProfileIcons
        {
            get
            {
                // Built once per cache reset. Icons from the routing profile icon folder come
                // first in path order, followed by every .png in the routing profiles folder,
                // which is where AddIconCommand copies user icons.
                if (this.routingProfileIcons == null)
                {
                    string folder = Helpers.PathHelper.GetRoutingProfilesIconFolder();

                    this.routingProfileIcons = new IconListViewModel();

                    // Only files ending in .png in any letter case are kept. For example,
                    // 'Hiking.PNG' is listed with the display name 'Hiking'.
                    var files = Directory.EnumerateFiles(folder)
                         .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                         .OrderBy(f => f);

                    foreach (var file in files)
                    {
                        // Skips a path that is already listed, compared as an exact string.
                        if (!this.routingProfileIcons.Items.Any(s => s.Icon == file))
                        {
                            this.routingProfileIcons.Items.Add(new IconListItem(file, System.IO.Path.GetFileNameWithoutExtension(file)));
                        }
                    }

                    var extraFiles = Directory.EnumerateFiles(Helpers.PathHelper.GetRoutingProfilesFolder())
                    .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                    .OrderBy(f => f);

                    foreach (var file in extraFiles)
                    {
                         this.routingProfileIcons.Items.Add(new IconListItem(file, System.IO.Path.GetFileNameWithoutExtension(file)));
                    }
                }

                return this.routingProfileIcons;
            }
        }


        public ICommand AddIconCommand
        {
            get
            {
                return this.addIconCommand ?? (this.addIconCommand = new CommandHandler(() => this.ExecuteAddIconCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// The chosen file is copied into the routing profiles folder, overwriting a file of the
        /// same name, so the new icon appears through the second folder scan of
        /// RoutingProfileIcons. Any exception is shown in an error message box instead of being
        /// thrown.
        /// </summary>
        private void ExecuteAddIconCommand()
        {
            try
            {
                var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
                {
                    Title = Properties.Resources.Title_SelectIcon,
                    DefaultExtension = ".png",
                    IsFolderPicker = false,
                    Multiselect = false,
                    InitialDirectory = Helpers.PathHelper.GetRoutingProfilesFolder()
                };

                if (Helpers.CommonDialogHelper.ShowDialog(dlg) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok
                    && dlg.FileName != null
                    && File.Exists(dlg.FileName))
                {
                    string folder = Helpers.PathHelper.GetRoutingProfilesFolder();

                    string file = System.IO.Path.GetFileName(dlg.FileName);
                    string targetPath = System.IO.Path.Combine(folder, file);

                    File.Copy(dlg.FileName, targetPath, true);

                    // Clearing and dropping the cache and then raising the change makes bindings
                    // read the property again, which rebuilds the list from disk with the copied
                    // file included.
                    this.RoutingProfileIcons.Clear();
                    this.routingProfileIcons = null;
                    this.OnPropertyChanged(nameof(this.RoutingProfileIcons));
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CalculateRouteCommand
        {
            get
            {
                return this.calculateRouteCommand ?? (this.calculateRouteCommand = new CommandHandler(() => this.ExecuteCalculateRouteCommand(),
                    () =>
                    {
                        return MainViewModel.Current.IsCurrentRouteValid;
                    }));
            }
        }

        /// <summary>
        /// Makes the edited clone the main selected profile and then runs the route editor's
        /// calculate command, so the route is computed with the unsaved edits. The selection is
        /// switched only when that command can execute. Because the clone may now be selected,
        /// cancel has to restore the original.
        /// </summary>
        private void ExecuteCalculateRouteCommand()
        {
            try
            {
                if (MainViewModel.Current.RouteEditor.CalculateRouteCommand.CanExecute(null))
                {
                    MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile = this.RoutingProfile;

                    MainViewModel.Current.RouteEditor.CalculateRouteCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ResetCalculatedRoutesCommand
        {
            get
            {
                return this.resetCalculatedRoutesCommand ?? (this.resetCalculatedRoutesCommand = new CommandHandler(() => this.ExecuteResetCalculatedRoutesCommand(),
                    () =>
                    {
                        return MainViewModel.Current.IsCurrentRouteValid;
                    }));
            }
        }

        /// <summary>
        /// Passes straight through to the route editor's reset command when it can execute. The
        /// profile being edited is not touched.
        /// </summary>
        private void ExecuteResetCalculatedRoutesCommand()
        {
            try
            {
                if (MainViewModel.Current.RouteEditor.ResetCalculatedRoutesCommand.CanExecute(null))
                {
                    MainViewModel.Current.RouteEditor.ResetCalculatedRoutesCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand JumpToRoutingProfileCommand
        {
            get
            {
                // Expects a bool command parameter: true jumps to the next profile and false to
                // the previous one.
                return this.prevRoutingProfileCommand ?? (this.prevRoutingProfileCommand = new CommandHandler((object toNext) => this.ExecuteJumpToRoutingProfileCommand((bool)toNext),
                   () =>
                   {
                       return true;
                   }));
            }
        }

        /// <summary>
        /// Saves the edits into the original and closes the dialog with a positive result. Only
        /// after that does it send the jump message carrying the clone's GUID, so a listener can
        /// open the neighbouring profile once this window is gone. Failures go to the trace log
        /// rather than to a message box.
        /// </summary>
        private void ExecuteJumpToRoutingProfileCommand(bool toNext)
        {
            try
            {
                RoutingProfile.CopyTo(this.RoutingProfileOriginal);

                this.View.DialogResult = true;
                this.View.Close();

                // inform them that the selection has been changed
                if (toNext)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.JumpToRoutingProfileMessage(Messages.JumpToRoutingProfileMessage.DirectionEnum.Next, this.RoutingProfile.GUID));
                }
                else
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.JumpToRoutingProfileMessage(Messages.JumpToRoutingProfileMessage.DirectionEnum.Prev, this.RoutingProfile.GUID));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RoutingProfileEditViewModel.ExecuteJumpToRoutingProfileCommand failed: {ex}", "Error");
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.cancelCommand ?? (this.cancelCommand = new CommandHandler(() => this.ExecuteCancelCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Discards the clone. If CalculateRouteCommand had made the clone the selected profile,
        /// the original is selected again so no unsaved copy stays in use. The original was never
        /// changed, so nothing else needs undoing.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                if (MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile == this.RoutingProfile)
                {
                    MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile = this.RoutingProfileOriginal;
                }

                this.View.DialogResult = false;

                this.View.Close();
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(),
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Commits the edits with CopyTo, closes with a positive result, and then announces a
        /// selection change that carries the edited clone. The main window's current selection is
        /// left as it is.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            try
            {
                RoutingProfile.CopyTo(this.RoutingProfileOriginal);

                this.View.DialogResult = true;
                this.View.Close();

                // inform them that the selection has been changed
                Messenger.Default.Send(new Messages.SelectedRoutingProfileChangedMessage(this.RoutingProfile, Messages.SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged));
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Read live on each access. This class raises no change notice for this value or for
        /// IsSettingsViewActive.
        /// </summary>
        public bool IsFreeEdition => Managers.LicenseManager.Current.IsFreeEdition;

        public bool IsSettingsViewActive => MainViewModel.Current.SettingsViewModel.IsSettingsViewActive;
    }
}
