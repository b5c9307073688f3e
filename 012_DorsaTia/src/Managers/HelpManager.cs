using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Managers;
public class HelpManager
{
    public static string HelpBaseURL = "https://www.tourhelp.example/";

    /// <summary>
    /// Vom Ribbon aufgerufen. Erlaubte Aufrufarten:
    /// <list type="bullet">
    ///   <item><b>Relativer URL-Pfad</b> (neuer Stil, ohne http): <c>"routing#Profiles"</c> –
    ///         wird ueber <see cref="OfflineHelpHelper.BuildLocalHelpUri"/> in den
    ///         passenden lokalen Help-Build-Webseiten aufgeloest.</item>
    ///   <item><b>Vollstaendige HTTP-URL</b> (Legacy): enthaelt einen alten
    ///         Online-Pfad wie <c>"doku/export-parameter"</c> oder <c>"FAQs"</c>;
    ///         automatisch auf die lokale Datei abgebildet.</item>
    /// </list>
    /// </summary>
    public static void DisplayHelpTopic(string topic)
    {
        // Neuer Stil: relativer URL-Pfad → lokale Hilfe-Build-Webseiten.
        if (!string.IsNullOrEmpty(topic) && !topic.StartsWith("http"))
        {
            // "chapter#anchor" auflösen
            string chapter = topic;
            // A null anchor means the page opens without jumping to a section.
            string anchor = null;
            var hashIdx = topic.IndexOf('#');
            // The topic is split at the first '#' only. For example, "routing#Profiles" gives
            // chapter "routing" and anchor "Profiles", and "a#b#c" gives anchor "b#c".
            if (hashIdx >= 0)
            {
                chapter = topic.Substring(0, hashIdx);
                anchor = topic.Substring(hashIdx + 1);
            }

            // Sonderfälle: alte Benennung ohne Help-Build-Webseite entspricht der aktuellen.
            if (chapter == "RoutingSettings")
            {
                chapter = "routing";
            }
            if (chapter == "export-parameter")
            {
                chapter = "export";
            }

            DisplayLocalHelp(chapter, anchor);
            return;
        }

        // Legacy-Pfad: absoluter Online-URL mit alter Struktur → lokal ersetzen.
        if (OfflineHelpHelper.TryGetChapterForLegacyUrl(topic, out var localChapter))
        {
            DisplayLocalHelp(localChapter);
            return;
        }

        // In offline mode no remote URL is ever opened; an unknown topic is silently ignored.
        if (MainViewModel.Current.IsOfflineModeActive)
        {
            return;
        }

        // Völlig unbekannte URL (z.B. externe http://…) → direkt navigieren.
        NavigateToHelpTopic(topic);
    }

    /// <summary>
    /// Startet die gebundelte Hilfe im lokalen Browserfenster.
    /// </summary>
    /// <param name="chapter">Chapter-Slug, z.B. <c>routing</c>.</param>
    /// <param name="anchor">Optionaler Anker, z.B. <c>Profiles</c>.</param>
    public static void DisplayLocalHelp(string chapter, string anchor = null)
    {
        var localUri = OfflineHelpHelper.BuildLocalHelpUri(chapter, anchor);
        if (localUri != null)
        {
            NavigateToHelpTopic(localUri);
            return;
        }

        // If the local page cannot be built, the requested anchor is dropped and only the general
        // FAQ page is shown online.
        Trace.WriteLine($"HelpManager: lokale Hilfe fuer '{chapter}' nicht gefunden - Ausweich auf Online.", "Warning");
        if (!MainViewModel.Current.IsOfflineModeActive)
        {
            NavigateToHelpTopic(HelpBaseURL + "FAQs");
        }
    }

    private static void NavigateToHelpTopic(string topic)
    {
        // All help pages share this persistence name, so at most one help browser window is kept
        // and reused.
        var uniqueID = "DorsaTia-OnlineHelp";

        //Check if the browser is already open and if yes re-use it!
        try
        {
            // The window must match both the name and the type, since another persisted window
            // could use the same name.
            if (WindowObserver.Current.ActiveWindows.OfType<IWindowPersistance>().Any(w => w.PersistanceName == uniqueID && w.GetType().Equals(typeof(ModalBrowserView2))))
            {
                //retrieve the existing browser view
                if (WindowObserver.Current.ActiveWindows.OfType<IWindowPersistance>().FirstOrDefault(w => w.PersistanceName == uniqueID && w.GetType().Equals(typeof(ModalBrowserView2))) is ModalBrowserView2 modalBrowserView2)
                {
                    //Update the existing browser window
                    modalBrowserView2.Browser.Source = new Uri(topic);
                }
            }
            else
            {
                //open a new browser view
                ModalBrowserView2 modalBrowserView2 = new(uniqueID)
                {
                    Title = "Dorsatia - Online Help",
                    Owner = MainViewModel.GetMainWindow(),
                    Url = topic
                };

                modalBrowserView2.Show();
            }
        }
        catch (Exception ex)
        {
            // new Uri throws on relative or malformed topics; the failure is only traced so that a
            // help click never crashes the app.
            Trace.WriteLine($"HelpManager.NavigateToHelpTopic failed: {ex}", "error");
        }
    }
}
