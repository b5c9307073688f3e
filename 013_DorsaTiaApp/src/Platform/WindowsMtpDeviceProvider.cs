using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MediaDevices;
using DorsaTia.Core.Services;

#pragma warning disable CA1416 // Windows-only MTP device detection; callers gate on OperatingSystem.IsWindows().
namespace DorsaTia.App.Platform;

/// <summary>
/// Detects MTP-mounted portable devices (e.g. Garmin watches) on Windows.
/// </summary>
public sealed class WindowsMtpDeviceProvider : IDeviceDetectionService
{
    public IReadOnlyList<DetectedDevice> DetectConnectedDevices()
    {
        // Callers gate on Windows too, but this check keeps a stray call on another platform from
        // touching the Windows-only MTP API; it reports no devices instead.
        if (!OperatingSystem.IsWindows())
        {
            return Array.Empty<DetectedDevice>();
        }

        var list = new List<DetectedDevice>();
        try
        {
            foreach (var device in MediaDevice.GetDevices())
            {
                try
                {
                    // Connect without exclusive access so we never lock the watch while it is
                    // being used as a fitness device.
                    device.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, enableCache: false);
                    // Devices often leave some identity fields blank, so the first non-blank of
                    // name, description and manufacturer wins, with a fixed label when all three
                    // are blank.
                    var label = FirstNonEmpty(device.FriendlyName, device.Description, device.Manufacturer) ?? "MTP device";
                    // An empty root means no storage could be listed; the device is still reported
                    // so the user can see it is connected.
                    var gpxRoot = ResolveGpxFolder(device) ?? "";
                    list.Add(new DetectedDevice(device.DeviceId, label, gpxRoot, null, "Mtp")
                    {
                        Manufacturer = Clean(device.Manufacturer),
                        Model = Clean(device.Model),
                        SerialNumber = Clean(device.SerialNumber),
                    });
                }
                catch (Exception ex)
                {
                    // One unreadable/locked device must not hide the rest.
                    Trace.WriteLine("MTP device skipped: " + ex.Message);
                }
                finally
                {
                    // Disconnect runs even after a failed connect, and its own failure is
                    // swallowed so it cannot abort the loop over the remaining devices.
                    try { device.Disconnect(); } catch { }
                }
            }
        }
        catch (Exception ex)
        {
            // Portable Devices (WPD) buses can throw on some systems; device detection
            // must not fail outright.
            Trace.WriteLine("WindowsMtpDeviceProvider failed: " + ex.Message);
        }
        return list;
    }

    private static string? ResolveGpxFolder(MediaDevice device)
    {
        string[] storages;
        try
        {
            // The root listing gives the storage roots; a device that refuses it gets no GPX root
            // at all rather than a guessed one.
            storages = device.GetDirectories("\\");
        }
        catch
        {
            return null;
        }

        if (storages.Length == 0)
        {
            return null;
        }

        // Watches enumerate several storages (internal memory, microSD card), so a GPX
        // folder beneath any storage counts.
        foreach (var storage in storages)
        {
            // "Garmin/GPX" is probed before a top-level "GPX" in each storage, and storages are
            // tried in enumeration order, so the first match wins.
            foreach (var candidate in new[] { Path.Combine(storage, "Garmin", "GPX"), Path.Combine(storage, "GPX") })
            {
                try
                {
                    if (device.DirectoryExists(candidate))
                    {
                        return candidate;
                    }
                }
                catch
                {
                    // Some storages reject path probing; try the next candidate.
                }
            }
        }

        // No GPX folder exists yet - point at the first storage's GPX location.
        return Path.Combine(storages[0], "GPX");
    }

    private static string? FirstNonEmpty(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
