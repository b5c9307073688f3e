using System;
using Avalonia.Threading;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Sicherer Weg einer UI-Änderung auf den UI-Faden.
/// </summary>
/// <remarks>
/// Nutzung: <code>if (!AufDemUiFaden.Sicher(() =&gt; { ...Änderung... })) return;</code> –
/// gibt <c>true</c> zurück, wenn schon auf dem UI-Faden (der Aufrufer fährt dann
/// selbst fort), sonst <c>false</c> nach Einreihung auf dem UI-Faden.
/// </remarks>
public static class AufDemUiFaden
{
	/// <summary>
	/// Läuft der Aufrufer schon auf dem UI-Faden, wird <c>true</c> zurückgegeben und
	/// <paramref name="arbeit"/> nicht ausgeführt; sonst wird <paramref name="arbeit"/>
	/// per Post auf dem UI-Faden eingereiht und <c>false</c> zurückgegeben.
	/// </summary>
	/// <param name="prioritaet">Priorität der Einreihung.</param>
	public static bool Sicher(Action arbeit, DispatcherPriority prioritaet = default(DispatcherPriority))
	{
		ArgumentNullException.ThrowIfNull(arbeit, "arbeit");
		// On the UI thread the work is not run; the caller must do it itself after a true result.
		if (Dispatcher.UIThread.CheckAccess())
		{
			return true;
		}
		// Post runs later and doesn't wait, so the caller must not rely on the change being done
		// on return.
		Dispatcher.UIThread.Post(arbeit, prioritaet);
		return false;
	}
}
