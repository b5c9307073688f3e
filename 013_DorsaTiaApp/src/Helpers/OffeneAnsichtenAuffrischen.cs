/*
 * Refreshes every open desktop window after a unit change by walking each window's visual tree,
 * telling each distinct DataContext about the change once and invalidating every visual so it
 * redraws. Alle loops over the windows and shares one reference-identity set across all of them;
 * Auffrischen walks one tree. Melde prefers the IEinheitenAbhaengig callback and otherwise calls
 * an OnPropertyChanged method that FindeMelder finds once per type and caches in Melder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.VisualTree;

namespace DorsaTia.App.Helpers;

// Frischt nach einem Einheitenwechsel alle offenen Fenster auf: jeder DataContext meldet eine Aenderung,
// jedes Element wird neu gezeichnet.
public static class OffeneAnsichtenAuffrischen
{
    public static void Alle()
    {
        // Only the classic desktop lifetime exposes a window list; with any other lifetime, or no
        // application, nothing happens.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
        var gesehen = new HashSet<object>(ReferenceEqualityComparer.Instance); // Geteilte DataContexts nur einmal melden.
        // ToList takes a snapshot, so windows opened or closed during the refresh do not disturb
        // the loop; an exception in one window is traced and the remaining windows still refresh.
        foreach (Window fenster in lifetime.Windows.ToList()) {
            try {
                Auffrischen(fenster, gesehen);
            } catch (Exception ex) {
                Trace.WriteLine($"Einheitenwechsel: {fenster.GetType().Name}: {ex.Message}");
            }
        }
    }

    public static void Auffrischen(Visual wurzel, ISet<object> gesehen)
    {
        foreach (Visual visual in wurzel.GetSelfAndVisualDescendants()) {
            // gesehen.Add returns false for a DataContext already reported, so a view model shared
            // by a window and its children is notified once, while InvalidateVisual still runs for
            // every visual.
            if (visual is StyledElement se && se.DataContext is { } ziel && gesehen.Add(ziel))
                Melde(ziel);
            visual.InvalidateVisual();
        }
    }

    /// <summary>Meldet dem Ziel den Einheitenwechsel - ueber <see cref="IEinheitenAbhaengig"/> oder, falls vorhanden,
    /// ueber seine OnPropertyChanged-Methode fuer alle Eigenschaften.</summary>
    public static void Melde(object ziel)
    {
        if (ziel is IEinheitenAbhaengig abhaengig) {
            abhaengig.EinheitGeaendert();
            return;
        }
        if (ziel is not System.ComponentModel.INotifyPropertyChanged)
            return;
        // Der Melder wird je Typ einmal gesucht und zwischengespeichert.
        Melder.GetOrAdd(ziel.GetType(), FindeMelder)?.Invoke(ziel);
    }

    private static Action<object>? FindeMelder(Type typ)
    {
        // Searches from the concrete type up through its base types and, at each level, takes the
        // PropertyChangedEventArgs overload before the string overload; if no level has either,
        // null is cached and Melde does nothing for that type from then on.
        for (Type? t = typ; t is not null; t = t.BaseType) {
            MethodInfo? mitArgs = t.GetMethod("OnPropertyChanged",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null, new[] { typeof(PropertyChangedEventArgs) }, null);
            if (mitArgs is not null)
                return o => mitArgs.Invoke(o, new object[] { Alles });
            MethodInfo? mitName = t.GetMethod("OnPropertyChanged",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null, new[] { typeof(string) }, null);
            if (mitName is not null)
                return o => mitName.Invoke(o, new object[] { string.Empty });
        }
        return null;
    }

    private static readonly ConcurrentDictionary<Type, Action<object>?> Melder = new();
    /// <summary>
    /// An empty property name signals that all properties changed, so bindings re-read every value.
    /// </summary>
    private static readonly PropertyChangedEventArgs Alles = new(string.Empty);
}
