using System;
using System.Windows.Threading;
using DorsaTia.Properties;

namespace DorsaTia.Helpers;

/// <summary>
/// Zentrales Speichern der App-Einstellungen.
///
/// Die Aufrufe werden zusammengefasst: ein einziges Speichern
/// `SaveDelay` nach dem letzten RequestSave().
/// </summary>
public static class SettingsSaver
{
	private static readonly object gate = new object();

	private static readonly TimeSpan SaveDelay = TimeSpan.FromMilliseconds(1500.0);

	private static DispatcherTimer timer;

	private static bool savePending;

	/// <summary>
	/// Anzahl tatsächlich ausgeführter Speicherungen (für Diagnose).
	/// </summary>
	public static int SaveCount { get; private set; }

	/// <summary>
	/// Anzahl gestellter Speicher-Wuensche (für Diagnose).
	/// </summary>
	public static int RequestCount { get; private set; }

	/// <summary>
	/// Plant ein Speichern ein. Mehrere schnell hintereinander aufgerufene
	/// Wuensche werden zu einem einzigen zusammengefasst. Wenn kein
	/// Dispatcher bereitsteht, wird sofort gespeichert.
	/// </summary>
	public static void RequestSave()
	{
		// The flag is set under the lock before scheduling. Any request made after SaveNow has
		// cleared it therefore leads to another write.
		lock (gate)
		{
			RequestCount++;
			savePending = true;
		}
		try
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
			if (dispatcher == null)
			{
				// Without an application dispatcher the save runs synchronously on the calling
				// thread.
				SaveNow();
			}
			else if (!dispatcher.CheckAccess())
			{
				// A DispatcherTimer binds to the dispatcher of the thread that creates it, so
				// creating and restarting it is moved to the UI thread.
				dispatcher.BeginInvoke(new Action(EnsureTimerStarted));
			}
			else
			{
				EnsureTimerStarted();
			}
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"SettingsSaver.RequestSave failed: {ex}", "Error");
		}
	}

	private static void EnsureTimerStarted()
	{
		if (timer == null)
		{
			timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background)
			{
				Interval = SaveDelay
			};
			timer.Tick += delegate
			{
				// Stopping here gives one write per batch of requests.
				timer.Stop();
				SaveNow();
			};
		}
		// Stop followed by Start restarts the interval. Requests at 0, 1000 and 2000 ms give one
		// write at 3500 ms.
		timer.Stop();
		timer.Start();
	}

	/// <summary>
	/// Speichert ausstehende Aenderungen sofort (z.B. beim Beenden).
	/// </summary>
	public static void Flush()
	{
		timer?.Stop();
		SaveNow();
	}

	private static void SaveNow()
	{
		bool pending;
		// The flag is read and cleared together, so a Flush after the timer has already saved
		// writes nothing.
		lock (gate)
		{
			pending = savePending;
			savePending = false;
		}
		if (!pending)
		{
			return;
		}
		try
		{
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			Settings.Default.Save();
			stopwatch.Stop();
			SaveCount++;
			CustomControls.MapRenderDiagnostics.Log($"EINSTELLUNGEN gespeichert in {stopwatch.ElapsedMilliseconds} ms " + $"(Schreibvorgang {SaveCount}, {RequestCount} Wuensche zusammengefasst)");
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"SettingsSaver.SaveNow failed: {ex}", "Error");
		}
	}
}
