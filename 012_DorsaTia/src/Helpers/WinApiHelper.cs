/*
 * Unpacks the IntPtr parameters of a mouse window message into a point and a WinForms MouseButtons
 * set.
 */
using System;
using System.Windows.Forms;

namespace DorsaTia.Helpers;

internal static class WinAPIHelper
{
	private const int MK_LBUTTON = 1;
	private const int MK_RBUTTON = 2;

	public static System.Drawing.Point GetPoint(IntPtr lParam)
	{
		// Point(int) takes the low 16 bits as X and the high 16 bits as Y.
		return new System.Drawing.Point(GetInt(lParam));
	}

	public static MouseButtons GetButtons(IntPtr wParam)
	{
		MouseButtons mouseButtons = MouseButtons.None;
		int buttonFlags = GetInt(wParam);
		// Bit 1 is MK_LBUTTON and bit 2 is MK_RBUTTON. For example, wParam 3 yields Left | Right.
		if ((buttonFlags & 1) != 0)
		{
			mouseButtons |= MouseButtons.Left;
		}
		if ((buttonFlags & 2) != 0)
		{
			mouseButtons |= MouseButtons.Right;
		}
		return mouseButtons;
	}

	private static int GetInt(IntPtr ptr)
	{
		if (IntPtr.Size != 8)
		{
			return ptr.ToInt32();
		}
		// On 64-bit processes only the low 32 bits are kept.
		return (int)ptr.ToInt64();
	}
}
