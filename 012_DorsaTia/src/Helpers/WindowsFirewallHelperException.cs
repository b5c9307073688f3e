/*
 * An exception type that carries only a message and no other data.
 */
using System;

namespace DorsaTia.Helpers;

public class WindowsFirewallHelperException : Exception
{
	public WindowsFirewallHelperException(string message)
		: base(message)
	{
	}
}
