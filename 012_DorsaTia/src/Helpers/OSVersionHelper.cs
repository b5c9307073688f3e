/*
 * Reports Windows 11 or later when the OS build number is 22000 or higher.
 */
using System;

namespace DorsaTia.Helpers;

public class OSVersionHelper
{
    public static bool IsWindows11OrLater => Environment.OSVersion.Version.Build >= 22000;
}
