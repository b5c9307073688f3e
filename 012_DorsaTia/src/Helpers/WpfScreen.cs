/*
 * Wraps a WinForms Screen and converts its pixel bounds into WPF device-independent units, using
 * the monitor's effective DPI. The DPI is read once in the constructor and never refreshed. The
 * static members find a screen from a window, a point, a device name or the primary monitor, and
 * each returns a new wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers;

public class WpfScreen
{
	private readonly System.Windows.Forms.Screen screen;

	/// <summary>
	/// Both of these rectangles are in physical pixels. Only the properties from Width down are
	/// divided by Scaling.
	/// </summary>
	public Rect DeviceBounds => new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);

	public Rect WorkingArea => new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height);

	public bool IsPrimary => screen.Primary;

	public string DeviceName => screen.DeviceName;

	public uint DpiX { get; private set; }

	public uint DpiY { get; private set; }

	/// <summary>
	/// Only DpiX is used, and the vertical properties are scaled by it too. For example, 144 dpi
	/// gives 1.5, so a screen 2880 pixels wide reports a Width of 1920.
	/// </summary>
	public double Scaling => (double)DpiX / 96.0;

	public double Width => DeviceBounds.Width / Scaling;

	public double Height => DeviceBounds.Height / Scaling;

	public double Left => DeviceBounds.Left / Scaling;

	public double Top => DeviceBounds.Top / Scaling;

	public double Right => DeviceBounds.Right / Scaling;

	public double Bottom => DeviceBounds.Bottom / Scaling;

	public static IEnumerable<WpfScreen> AllScreens()
	{
		System.Windows.Forms.Screen[] allScreens = System.Windows.Forms.Screen.AllScreens;
		foreach (System.Windows.Forms.Screen screen in allScreens)
		{
			yield return new WpfScreen(screen);
		}
	}

	public static WpfScreen GetCurrentScreen()
	{
		return GetScreenFrom(System.Windows.Application.Current.MainWindow);
	}

	public static WpfScreen GetScreenFrom(Window window)
	{
		WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
		return new WpfScreen(System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle));
	}

	public static WpfScreen GetScreenFrom(Point point)
	{
		// The coordinates are rounded before the integer cast. So 10.6 becomes 11 rather than 10,
		// and Math.Round's default sends a midpoint such as 10.5 to the even value 10.
		int x = (int)System.Math.Round(point.X);
		int y = (int)System.Math.Round(point.Y);
		Point roundedPoint = new Point(x, y);
		return new WpfScreen(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)roundedPoint.X, (int)roundedPoint.Y)));
	}

	public static WpfScreen GetScreenByDeviceName(string deviceName)
	{
		// Returns null when no screen has that device name.
		return AllScreens().FirstOrDefault((WpfScreen s) => s.DeviceName == deviceName);
	}

	public static WpfScreen Primary => new WpfScreen(System.Windows.Forms.Screen.PrimaryScreen);

	internal WpfScreen(System.Windows.Forms.Screen screen)
	{
		this.screen = screen;
		screen.GetDpi(DpiType.Effective, out var dpiX, out var dpiY);
		DpiX = dpiX;
		DpiY = dpiY;
	}
}
