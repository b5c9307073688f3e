/*
 * Every handler forwards to the VehicleEditViewModel held in DataContext and does nothing when
 * there is none. The window closes with true for OK and false for Cancel, so the caller reads a
 * bool result. The two file-picker handlers await the storage provider, keep only items that
 * resolve to a local path, and pass those paths to AddIcon or AddPicture. Any exception is written
 * to DebugLog instead of escaping the async void handler.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Garage;

using CM = Avalonia.Controls;

using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.Views.Garage;

/// <summary>
/// Modal editor for a single <see cref="VehicleEditViewModel"/>. The window
/// only orchestrates dialog plumbing: picking files via <see cref="IStorageProvider"/>,
/// popping an OK / Cancel result. All form state lives on the view-model.
/// </summary>
public partial class VehicleEditWindow : CM.Window
{
    public VehicleEditWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Re-evaluated on each access. It is null whenever DataContext is not a VehicleEditViewModel.
    /// </summary>
    private VehicleEditViewModel? Vm => DataContext as VehicleEditViewModel;

    private void OnOkClick(object? sender, RoutedEventArgs e) => Close(true);

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(false);

    private async void OnAddIconClick(object? sender, RoutedEventArgs e)
    {
        // Checked before the picker opens, so no dialog appears when there is nothing to receive
        // the file.
        if (Vm == null)
            return;

        try
        {
            IStorageProvider storage = StorageProvider;
            IReadOnlyList<IStorageFile> files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Veh_AddIconTip"],
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("PNG") { Patterns = ["*.png"] }],
            });

            // Only the first file is used. A cancelled picker returns an empty list, and
            // TryGetLocalPath can return null for non-local items; in both cases nothing is added.
            string? path = files.Count > 0 ? files[0].TryGetLocalPath() : null;

            if (!string.IsNullOrEmpty(path))
                Vm.AddIcon(path);
        }
        catch (Exception ex)
        {
            DebugLog.Write("VehicleEditWindow.OnAddIconClick failed: " + ex);
        }
    }

    private void OnCopyNameToAllLanguagesClick(object? sender, RoutedEventArgs e)
    {
        Vm?.CopyNameToAllLanguages();
    }

    private async void OnAddPictureClick(object? sender, RoutedEventArgs e)
    {
        if (Vm == null)
            return;

        try
        {
            IStorageProvider storage = StorageProvider;
            IReadOnlyList<IStorageFile> files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Veh_Pictures"],
                AllowMultiple = true,
                FileTypeFilter = [new FilePickerFileType("JPG/PNG") { Patterns = ["*.jpg", "*.jpeg", "*.png"] }],
            });

            // Files are added in the order the picker returns them. Each one without a local path
            // is skipped on its own, without stopping the rest.
            foreach (IStorageFile file in files)
            {
                string? path = file.TryGetLocalPath();

                if (!string.IsNullOrEmpty(path))
                    Vm.AddPicture(path);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("VehicleEditWindow.OnAddPictureClick failed: " + ex);
        }
    }

    private void OnRemovePictureClick(object? sender, RoutedEventArgs e) => Vm?.RemoveSelectedPicture();

    private void OnRemoveAllPicturesClick(object? sender, RoutedEventArgs e) => Vm?.RemoveAllPictures();
}
