/*
 * Fills the top node beneath a device with that device's visible top-level folders. Each folder
 * becomes a folder node that is marked expanded instead of being given a dummy child. The node
 * shows its parent's name instead of the name passed in, and it reads folders without a progress
 * dialog.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class TreeViewItemRootViewModel : TreeViewItemViewModel
    {
        public TreeViewItemRootViewModel(string deviceId, TreeViewItemViewModel parent, string fullName, string name)
            : base(deviceId, parent, fullName, name)
        {
            // Parent must not be null here, or construction throws; the name given to the base
            // constructor is overwritten.
            this.Name = this.Parent.Name;
        }

        protected override void LoadChildren()
        {
            try
            {
                // Uses the same guard as the folder nodes: it runs once per node unless the first
                // read finds no folders, which clears CanLoadChildren.
                if (!this.HasChildren && this.CanLoadChildren)
                {
                    if (this.Device?.IsConnected ?? false)
                    {
                        var info = this.Device.GetDirectoryInfo(this.FullName);
                        if (info != null)
                        {
                            // Unlike the folder version, this sequence is not turned into a list,
                            // so Any and the loop below each enumerate it from the device.
                            var directories = info.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);
                            if (directories != null && directories.Any())
                            {
                                foreach (var directory in directories.Where(d => !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.System) && !d.Attributes.HasFlag(MediaDevices.MediaFileAttributes.Hidden)))
                                {
                                    var item = new TreeViewItemFolderViewModel(this.DeviceId, this, directory.FullName, directory.Name);
                                    this.Children.Add(item);
                                    // No dummy child is added here; each new folder node is marked
                                    // expanded as soon as it is added.
                                    item.IsExpanded = true;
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
            catch (COMException ex)
            {
                // COM failures and all other exceptions are traced the same way and swallowed.
                System.Diagnostics.Trace.WriteLine(string.Format("TreeViewItemRootViewModel.LoadChildren failed: {0}", ex), "Error");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("TreeViewItemRootViewModel.LoadChildren failed: {0}", ex), "Error");
            }
        }
    }
}
