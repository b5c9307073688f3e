/*
 * Tree node for a media device, named after its friendly name, that lazily loads one
 * root-directory child when expanded.
 */
using System;
using System.Diagnostics;
using System.Linq;

using DorsaTia.Helpers;

using MediaDevices;

namespace DorsaTia.ViewModels
{
   public class TreeViewItemDeviceViewModel : TreeViewItemViewModel
   {
      #region Constructors

      public TreeViewItemDeviceViewModel(MediaDevice device) : base(device)
      {
         Name = device.FriendlyName;
      }

      #endregion

      #region Overrides

      /// <summary>
      /// Runs only while the node has no children and loading is still allowed. A disconnected or
      /// null device turns loading off, so later calls do nothing. The root child is added only if
      /// no child with this DeviceId exists yet, and is then expanded. Errors are traced, not
      /// thrown.
      /// </summary>
      protected override void LoadChildren()
      {
         try
         {
            if (!HasChildren && CanLoadChildren)
            {
               if (Device?.IsConnected == true)
               {
                  var rootDirectory = Device.GetRootDirectory();

                  if (rootDirectory != null)
                  {
                     var child = new TreeViewItemRootViewModel(DeviceId, this, rootDirectory.Name, rootDirectory.Name);

                     if (!Children.Any(i => i.DeviceId == DeviceId))
                     {
                        Children.Add(child);
                     }

                     child.IsExpanded = true;
                  }
               }
               else
               {
                  CanLoadChildren = false;
               }
            }
         }
         catch (Exception exception)
         {
            Trace.WriteLine($"TreeViewItemDeviceViewModel.LoadChildren failed: {exception}", "Error");
         }
      }

      #endregion
   }
}
