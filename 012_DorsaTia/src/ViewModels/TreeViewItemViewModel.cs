/*
 * A node in a tree of media-device contents: a plain label, a device entry, or a child that
 * carries a device id, a parent and a full path. Children load lazily. A shared "loading"
 * placeholder can stand in for them, and expanding a collapsed node removes it and calls the
 * virtual LoadChildren, which is empty here. Selecting a node expands it, and expanding walks up
 * through Parent so every ancestor opens too. The Device property resolves the device id through
 * DeviceManager and blocks the caller for up to 35 seconds. Dispose tears down the subtree.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
	public class TreeViewItemViewModel : ViewModelBase, IDisposable
	{
		#region Constructors

		public TreeViewItemViewModel(string name)
		{
			Name = name;
		}

		public TreeViewItemViewModel(MediaDevice device)
		{
			DeviceId = device.DeviceId;
			Name = device.FriendlyName;
		}

		public TreeViewItemViewModel(string deviceId, TreeViewItemViewModel parent, string fullname, string name)
		{
			DeviceId = deviceId;
			Parent = parent;
			FullName = fullname;
			Name = name;
		}

		#endregion

		#region Dispose

		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (HasChildren)
					{
						// Iterates over a copy and disposes each child's subtree first, then
						// empties and drops the collection. The disposedValue flag makes repeated
						// calls do nothing.
						foreach (TreeViewItemViewModel child in Children.ToList())
						{
							child.Dispose(disposing);
						}
						Children.Clear();
						children = null;
					}
				}

				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		void IDisposable.Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Properties

		public string DeviceId { get; }

		private USBDeviceViewModel device;

		protected USBDeviceViewModel Device
		{
			get
			{
				try
				{
					// The lookup runs on the thread pool while the getter waits for its result. A
					// timeout is traced and yields null, and because null is not stored, the next
					// access tries again.
					if (device == null)
					{
						Task.Run(async () =>
						         {
							         device = await TryGetDevice(DeviceId).TimeoutAfter(TimeSpan.FromSeconds(35));
						         }).SyncResult();
					}
					return device;
				}
				catch (TimeoutException ex)
				{
					System.Diagnostics.Trace.WriteLine(string.Format("TreeViewItemViewModel.Device.Get ran into a timeout after 35 seconds: {0}", ex), "Warning");
				}
				return null;
			}
		}

		private async Task<USBDeviceViewModel> TryGetDevice(string deviceId)
		{
			// When no devices are known, the lookup is skipped and null is returned. A lookup that
			// times out is traced and also returns null.
			if (DeviceManager.Current.HasDevices)
			{
				try
				{
					return await DeviceManager.Current.GetDeviceByDeviceIdAsync(deviceId, true).TimeoutAfter(TimeSpan.FromSeconds(35));
				}
				catch (TimeoutException ex)
				{
					System.Diagnostics.Trace.WriteLine(string.Format("TreeViewItemViewModel.TryGetDevice ran into a timeout after 35 seconds: {0}", ex), "Warning");
				}
			}
			return null;
		}

		public TreeViewItemViewModel Parent { get; set; }

		public bool HasParent
		{
			get { return Parent != null; }
		}

		private ObservableCollection<TreeViewItemViewModel> children;

		public ObservableCollection<TreeViewItemViewModel> Children
		{
			get
			{
				if (children == null)
				{
					children = new ObservableCollection<TreeViewItemViewModel>();
				}
				return children;
			}
		}

		public bool HasChildren
		{
			// The Children getter always creates the collection, so this check never sees null.
			get { return Children.Any(); }
		}

		/// <summary>
		/// All nodes share this one placeholder instance, so it is found by reference.
		/// </summary>
		public static TreeViewItemViewModel DummyChild = new TreeViewItemViewModel(Resources.TreeViewDummy_IsLoading);

		public void AddDummyChild()
		{
			// Replaces any existing children with the placeholder alone.
			Children.Clear();
			Children.Add(DummyChild);
		}

		public void RemoveDummyChild()
		{
			var dummy = Children.FirstOrDefault(c => c == DummyChild);
			if (dummy != null)
			{
				Children.Remove(dummy);
			}
		}

		public bool HasDummyChild
		{
			get { return Children.Any(c => c == DummyChild); }
		}

		private bool canLoadChildren = true;

		public bool CanLoadChildren
		{
			get { return canLoadChildren; }
			set { base.SetProperty(ref canLoadChildren, value, "CanLoadChildren"); }
		}

		private string name;

		public string Name
		{
			get { return name; }
			set { base.SetProperty(ref name, value, "Name"); }
		}

		private string fullName;

		public string FullName
		{
			get { return fullName; }
			set { base.SetProperty(ref fullName, value, "FullName"); }
		}

		public string FullNameWithBackSlash
		{
			get
			{
				// A backslash is appended only when missing: "Music" becomes "Music\", while
				// "Music\" is left as it is. Null or empty is returned unchanged.
				if (!string.IsNullOrEmpty(FullName))
				{
					if (!FullName.EndsWith("\\"))
					{
						return FullName + "\\";
					}
				}
				return FullName;
			}
		}

		private bool isSelected;

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				// Only a real change is applied. Selecting a node expands it; deselecting leaves
				// its expansion as it was.
				if (isSelected != value)
				{
					base.SetProperty(ref isSelected, value, "IsSelected");
					if (isSelected)
					{
						if (!isExpanded)
						{
							IsExpanded = true;
						}
					}
				}
			}
		}

		private bool isExpanded;

		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				try
				{
					// Any set while collapsed, even a set to false, first loads children. If the
					// placeholder is present it is removed before LoadChildren runs; a node with
					// no children at all also loads.
					if (!isExpanded)
					{
						if (HasDummyChild)
						{
							RemoveDummyChild();
							LoadChildren();
						}
						else
						{
							if (!HasChildren)
							{
								LoadChildren();
							}
						}
					}

					if (isExpanded != value)
					{
						// A node may expand only when it has children after loading. Otherwise it
						// is forced to stay collapsed.
						if (Children.Any() && (value != false))
						{
							isExpanded = value;
						}
						else
						{
							isExpanded = false;
						}
					}

					// Expand all the way up to the root.
					if (isExpanded && (Parent != null))
					{
						Parent.IsExpanded = true;
					}
					// Raised on every set, even when the value did not change or expansion was
					// refused, so a bound view learns the actual state.
					OnPropertyChanged("IsExpanded");
				}
				catch (Exception)
				{
				}
			}
		}

		public bool IsRoot
		{
			// True for nodes whose parent is a device node.
			get { return Parent is TreeViewItemDeviceViewModel; }
		}

		public bool IsFolder
		{
			// True for nodes whose parent is a root node or a folder node.
			get { return (Parent is TreeViewItemRootViewModel) || (Parent is TreeViewItemFolderViewModel); }
		}

		#endregion

		#region Methods

		protected virtual void LoadChildren()
		{
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion
	}
}
