/*
 * Finds a connected media device whose model, description, manufacturer or friendly name contains
 * one of a fixed set of brand or model strings. It records that device's identity and its GPX,
 * screenshot and POI folders in one shared USBDeviceDescription, then registers it with the
 * DeviceManager. Detection connects each device in turn and disconnects the ones that don't match,
 * while a static flag makes overlapping detection calls return false at once. The other methods
 * check whether stored folders are still reachable on a device chosen by the SupportedDevice
 * setting. The detection and check methods catch their exceptions, trace them, and report failure
 * as false or null.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
	public class DeviceHelper
	{
		#region Members
		/// <summary>
		/// These strings are matched as case-insensitive substrings, so each spelling variant of a
		/// model name needs its own entry.
		/// </summary>
		public const string BMW_Motorrad = "BMW Motorrad";
		public const string BMW_ConnectedRideNavigator = "ConnectedRide Navigator";
		public const string Garmin = "Garmin";
		public const string TomTom = "TomTom";
		public const string zümo = "zümo";
		public const string zumo = "zumo";
		public const string zūmo = "zūmo";
		/// <summary>
		/// A new list is built on each access. Its order matters because the first match wins: a
		/// device whose text contains both "BMW Motorrad" and "ConnectedRide Navigator" matches
		/// BMW_Motorrad first, so the "Routes" branch below is not taken.
		/// </summary>
		private static List<string> SupportedDevices
		{
			get
			{
				return new List<string>() { BMW_Motorrad, BMW_ConnectedRideNavigator, Garmin, TomTom, zümo, zumo, zūmo };
			}
		}
		/// <summary>
		/// Created lazily and shared by every method. Detection overwrites its fields in place, so
		/// every registration passes the same instance to AddDeviceDescription.
		/// </summary>
		private static USBDeviceDescription deviceDescription;
		#endregion

		#region Properties
		public static USBDeviceDescription DeviceDescription
		{
			get
			{
				if (deviceDescription == null)
				{
					deviceDescription = new USBDeviceDescription();
				}
				return deviceDescription;
			}
		}
		/// <summary>
		/// Set while TryAutodetectDevice runs and cleared in its finally block, including after an
		/// early return true.
		/// </summary>
		private static bool IsAutoDetectActive { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Returns true for the first connected device that matches. Without
		/// isFullDetectionRequested, only the identity fields are filled and nothing is registered.
		/// The matching device is left connected.
		/// </summary>
		public static async Task<bool> TryAutodetectDevice(bool isFullDetectionRequested = false)
		{
			try
			{
				// A call made during an active detection reports false, the same result as finding
				// no device.
				if (IsAutoDetectActive) return false;
				IsAutoDetectActive = true;
				foreach (var device in Managers.DeviceManager.Current.Devices)
				{
					await Managers.DeviceManager.Current.ConnectDeviceAsync(device);
					if (device.IsConnected)
					{
						foreach (var supportedDevice in SupportedDevices)
						{
							try
							{
								// Both sides are lowercased before the substring test. If any of
								// these properties is null, the exception goes to the inner catch
								// and the next supported string is tried.
								if (device.Model.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()) || device.Description.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()) || device.Manufacturer.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()) || device.FriendlyName.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()))
								{
									DeviceDescription.DeviceId = device.DeviceId;
									DeviceDescription.FriendlyName = device.FriendlyName;
									DeviceDescription.Description = device.Description;
									DeviceDescription.Model = device.Model;
									DeviceDescription.Manufacturer = device.Manufacturer;
									DeviceDescription.SerialNumber = device.SerialNumber;
									if (isFullDetectionRequested && supportedDevice == BMW_ConnectedRideNavigator)
									{
										// Folders that don't apply to this model are set to null,
										// so values from an earlier detection of another device
										// don't carry over.
										DeviceDescription.GpxFolder = device.TryFindDirectory("Routes");
										DeviceDescription.ScreenShotFolder = null;
										DeviceDescription.POIFolder = null;
										DeviceDescription.GpxFolderMemoryCard = null;
										Managers.DeviceManager.Current.AddDeviceDescription(DeviceDescription);
									}
									else if (isFullDetectionRequested && supportedDevice != TomTom)
									{
										DeviceDescription.GpxFolder = device.TryFindDirectory("gpx");
										if (string.IsNullOrEmpty(DeviceDescription.GpxFolder))
										{
											// If no "gpx" directory exists, the folder of a found
											// *.gpx file is used instead.
											string file = device.TryFindFile("*.gpx");
											if (!string.IsNullOrEmpty(file))
											{
												DeviceDescription.GpxFolder = System.IO.Path.GetDirectoryName(file);
											}
										}
										DeviceDescription.ScreenShotFolder = device.TryFindDirectory("screenshot");
										DeviceDescription.POIFolder = device.TryFindDirectory("poi");
										// Waits synchronously for the memory-card lookup, which
										// calls ConnectDeviceAsync on the same device again.
										DeviceDescription.GpxFolderMemoryCard = TryGetGpxFolderMemoryCard(device).Result;
										Managers.DeviceManager.Current.AddDeviceDescription(DeviceDescription);
									}
									else if (isFullDetectionRequested && supportedDevice == TomTom)
									{
										DeviceDescription.GpxFolder = device.TryFindDirectory(TomTom);
										DeviceDescription.ScreenShotFolder = null;
										DeviceDescription.POIFolder = null;
										DeviceDescription.GpxFolderMemoryCard = null;
										Managers.DeviceManager.Current.AddDeviceDescription(DeviceDescription);
									}
									// Returns without disconnecting, so the caller keeps a
									// connected device.
									return true;
								}
							}
							catch (Exception ex)
							{
								// After a failed match attempt, the device is disconnected and
								// reconnected on the current dispatcher before the loop moves to
								// the next supported string.
								try
								{
									Managers.DeviceManager.Current.TryDisconnectDevice(device);
								}
								catch (Exception exDisconnect)
								{
									Trace.WriteLine(string.Format("DeviceHelper.TryAutodetectDevice.TryDisconnect failed: {0}",
										exDisconnect), "Error");
								}
								try
								{
									if (device != null)
									{
										await Dispatcher.CurrentDispatcher.Invoke(async () =>
										{
											if (device != null)
											{
												await Managers.DeviceManager.Current.ConnectDeviceAsync(device);
											}
										});
									}
								}
								catch (Exception exReconnect)
								{
									Trace.WriteLine(string.Format("DeviceHelper.TryAutodetectDevice.TryDisconnect failed: {0}",
										exReconnect), "Error");
								}
								Trace.WriteLine(string.Format("DeviceHelper.TryAutodetectDevice failed: {0}",
									ex), "Error");
							}
						}
						// No supported string matched this device, so it is released before the
						// next one is tried.
						Managers.DeviceManager.Current.TryDisconnectDevice(device);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("DeviceHelper.TryAutodetectDevice failed: {0}",
					ex), "Error");
			}
			finally
			{
				IsAutoDetectActive = false;
			}
			return false;
		}
		/// <summary>
		/// Walks from "Memory Card" to "Garmin" to "GPX", comparing names case-insensitively. It
		/// returns null if the device is null, the connection fails, any level is missing, or the
		/// directory can't be found.
		/// </summary>
		public static async Task<string> TryGetGpxFolderMemoryCard(ViewModels.USBDeviceViewModel device)
		{
			try
			{
				if (device != null)
				{
					if (await Managers.DeviceManager.Current.ConnectDeviceAsync(device))
					{
						MediaDirectoryInfo mediaDirectoryInfoMemoryCard = null;
						try
						{
							string path = device.TryFindDirectory("Memory Card", 1);
							if (!string.IsNullOrEmpty(path))
							{
								mediaDirectoryInfoMemoryCard = device.GetDirectoryInfo(path);
							}
						}
						catch (System.IO.DirectoryNotFoundException)
						{
							return null;
						}
						if(mediaDirectoryInfoMemoryCard != null)
						{
							MediaDirectoryInfo mediaDirectoryInfoGarmin = mediaDirectoryInfoMemoryCard.EnumerateDirectories().FirstOrDefault(d => d.Name.Equals(Garmin, StringComparison.InvariantCultureIgnoreCase));
							if (mediaDirectoryInfoGarmin != null)
							{
								MediaDirectoryInfo mediaDirectoryInfoGpx = mediaDirectoryInfoGarmin.EnumerateDirectories().FirstOrDefault(d => d.Name.Equals("GPX", StringComparison.InvariantCultureIgnoreCase));
								if (mediaDirectoryInfoGpx != null)
								{
									return mediaDirectoryInfoGpx.FullName;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("DeviceHelper.TryGetGpxFolderMemoryCard failed: {0}",
					ex), "Error");
			}
			return null;
		}
		/// <summary>
		/// Uses the same matching as detection but skips FriendlyName, and stores Model as the
		/// description. It returns true on the first match, including TomTom, whose folders are
		/// left unchanged. The finally block disconnects the device after every attempt.
		/// </summary>
		public static async Task<bool> IsGarminMemoryExportEnabled()
		{
			try
			{
				foreach (var device in Managers.DeviceManager.Current.Devices)
				{
					foreach(string supportedDevice in SupportedDevices)
					{
						try
						{
							await Managers.DeviceManager.Current.ConnectDeviceAsync(device);
							if (device.Model.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()) || device.Description.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()) || device.Manufacturer.ToLowerInvariant().Contains(supportedDevice.ToLowerInvariant()))
							{
								DeviceDescription.Description = device.Model;
								if (supportedDevice != TomTom)
								{
									DeviceDescription.GpxFolder = device.TryFindDirectory("gpx");
									if (string.IsNullOrEmpty(DeviceDescription.GpxFolder))
									{
										string file = device.TryFindFile("*.gpx");
										if (!string.IsNullOrEmpty(file))
										{
											DeviceDescription.GpxFolder = System.IO.Path.GetDirectoryName(file);
										}
									}
									DeviceDescription.ScreenShotFolder = device.TryFindDirectory("screenshot");
									DeviceDescription.POIFolder = device.TryFindDirectory("poi");
									Managers.DeviceManager.Current.AddDeviceDescription(DeviceDescription);
									Managers.DeviceManager.Current.TryDisconnectDevice(device);
								}
								return true;
							}
						}
						finally
						{
							Managers.DeviceManager.Current.TryDisconnectDevice(device);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("DeviceHelper.IsGarminMemoryExportEnabled failed: {0}",
					ex), "Error");
			}
			return false;
		}
		/// <summary>
		/// Returns false for a null description, a failed connection or an exception. It returns
		/// true when no matching Garmin device is found or no memory-card folder is stored;
		/// otherwise it reports whether that folder resolves on the device.
		/// </summary>
		public static async Task<bool> IsGarminMemoryCardAvailable(USBDeviceDescription deviceDescription)
		{
			try
			{
				if (deviceDescription != null)
				{
					// Uses exact equality against the saved setting, unlike the substring matching
					// used during detection.
					var device = Managers.DeviceManager.Current.Devices.FirstOrDefault(d => d.Description == Settings.Default.SupportedDevice && d.Manufacturer == Garmin);
					if (device != null)
					{
						if (!device.IsConnected)
						{
							await Managers.DeviceManager.Current.ConnectDeviceAsync(device);
							if (!device.IsConnected)
							{
								return false;
							}
						}
						if (deviceDescription?.HasGpxFolderMemoryCard == true)
						{
							return device.GetDirectoryInfo(deviceDescription.GpxFolderMemoryCard) != null;
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.IsMemoryCardAvailable failed: {0}",
					ex), "Error");
			}
			return false;
		}
		/// <summary>
		/// Follows the same pattern as IsGarminMemoryCardAvailable, but matches on friendly name or
		/// description and checks the main GPX folder.
		/// </summary>
		public static async Task<bool> IsBrowseUSBDeviceAvailable(USBDeviceDescription deviceDescription)
		{
			try
			{
				if (deviceDescription != null)
				{
					var device = Managers.DeviceManager.Current.Devices.FirstOrDefault(d => d.FriendlyName == Settings.Default.SupportedDevice || d.Description == Settings.Default.SupportedDevice);
					if (device != null)
					{
						if (!device.IsConnected)
						{
							await Managers.DeviceManager.Current.ConnectDeviceAsync(device);
							if (!device.IsConnected)
							{
								return false;
							}
						}
						if (deviceDescription?.HasGpxFolder == true)
						{
							return device.GetDirectoryInfo(deviceDescription.GpxFolder) != null;
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("ExportRouteOptionsViewModel.IsBrowseUSBDeviceAvailable failed: {0}",
					ex), "Error");
			}
			return false;
		}
		#endregion
	}
}
