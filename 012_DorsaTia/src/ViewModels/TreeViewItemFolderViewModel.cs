/*
 * Fills a device folder node's children with its visible subfolders, reading them from the
 * connected media device while a progress dialog keyed "LoadChildren" is shown. The work happens
 * only on the first load. Each subfolder becomes another node of this same type that starts with a
 * dummy child, and its own subfolders are not read now, so the tree is read one level per load.
 * The folder stored as the device's GPX folder in the known device descriptions is marked selected
 * when its node is created.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;

    using DorsaTia.Managers;
    using DorsaTia.Properties;

    public class TreeViewItemFolderViewModel : TreeViewItemViewModel
    {
        public TreeViewItemFolderViewModel(string deviceId, TreeViewItemViewModel parent, string fullName, string name)
            : base(deviceId, parent, fullName, name)
        {
        }

        /// <summary>
        /// Runs only while the node has no children and loading is still allowed. A folder found to
        /// be empty clears CanLoadChildren, so later calls return at once. Failures are traced and
        /// swallowed, and any nodes added before the failure stay in place.
        /// </summary>
        protected override void LoadChildren()
        {
            try
            {
                if (!this.HasChildren && this.CanLoadChildren)
                {
                    var deviceManager = DeviceManager.Current;
                    var deviceDescription = deviceManager.KnownDeviceDescriptions.FirstOrDefault(d => d.DeviceId == this.DeviceId);
                    // Null when the device is not among the known descriptions; the selection test
                    // below is then false for every node with a non-null path.
                    var gpxFolder = deviceDescription?.GpxFolder;

                    if (this.Device?.IsConnected ?? false)
                    {
                        var info = this.Device.GetDirectoryInfo(this.FullName);
                        if (info != null)
                        {
                            // The 0 to 10 range is provisional and is replaced by the directory
                            // count once that is known. The dialog is closed in the finally block
                            // whether enumeration finishes or throws.
                            ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 10, 1, Resources.Progress_ReadingDirectories, null, "LoadChildren");
                            var directories = info.EnumerateDirectories("*", SearchOption.TopDirectoryOnly).ToList();
                            if (directories != null && directories.Any())
                            {
                                // Report progress.
                                ProgressInfoManager.Current.SetMaximum(directories.Count, 0, "LoadChildren");

                                // Do actuall work here.
                                foreach (var directory in directories.Where(d => !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.System) && !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.Hidden)))
                                {
                                    var item = new TreeViewItemFolderViewModel(this.DeviceId, this, directory.FullName, directory.Name);
                                    this.Children.Add(item);
                                    // Only a dummy child is added, so the new node's subfolders
                                    // are read when its own LoadChildren runs.
                                    item.AddDummyChild();
                                    // An exact, case-sensitive comparison against the stored GPX
                                    // folder path.
                                    item.IsSelected = item.FullName == gpxFolder;

                                    // Report progress.
                                    ProgressInfoManager.Current.IncrementProgress("LoadChildren");
                                }
                            }
                            else
                            {
                                this.CanLoadChildren = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TreeViewItemFolderViewModel.LoadChildren failed: {0}", ex), "Error");
            }
            finally
            {
                // Report progress.
                ProgressInfoManager.Current.Close(false, "LoadChildren");
            }
        }
    }
}
