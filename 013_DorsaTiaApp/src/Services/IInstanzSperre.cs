using System;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;

namespace DorsaTia.App.Services;

/// <summary>
/// Single instance guard: only one instance of the application may run
/// per workspace.
/// </summary>
public interface IInstanzSperre
{
    /// <summary>
    /// Tries to register as the single instance.
    /// </summary>
    SperrErgebnis VersucheZuErwerben();

    /// <summary>
    /// Releases the lock.
    /// </summary>
    void Freigeben();
}

/// <summary>
/// Result of checking the single instance lock.
/// </summary>
public enum SperrErgebnis
{
    /// <summary>The lock was acquired for this instance.</summary>
    Erhalten,

    /// <summary>A living instance occupies the workspace.</summary>
    Belegt,

    /// <summary>The lock is not available.</summary>
    NichtVerfuegbar
}
