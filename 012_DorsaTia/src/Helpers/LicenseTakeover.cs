using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DorsaTia.Diagnostics;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Uebernimmt die registrierte Lizenz aus einer aelteren Version der DorsaTia
    /// in den ClickOnce-Nutzerordner, damit sie als Kaufkunde startet und keine Testversion.
    ///
    /// Altbestand hat den Wurzelordner "www.dorsatia.com" und darin Ordner mit dem
    /// Praefix "DorsaTia.exe_". Gesucht wird unter %LocalAppData%, in den App-Paketen
    /// und in der AutoSettings-Datei.
    /// </summary>
    public static class LicenseTakeover
    {
        /// <summary>
        /// Firmenordner unter %LocalAppData% und Packages\*\LocalCache\Local.
        /// </summary>
        internal const string Firmenordner = "www.dorsatia.com";

        /// <summary>
        /// Konfigurationsordner der Anwendung fuehren dieses Praefix - entdeckt werden sie
        /// an diesem Praefix unter dem Firmenordner.
        /// </summary>
        internal const string Konfigurationsordnerpraefix = "DorsaTia.exe_";

        /// <summary>
        /// Datei mit den Nutzereinstellungen in jedem Versionsordner.
        /// </summary>
        internal const string Konfigurationsdateiname = "user.config";

        /// <summary>
        /// Einstellungen der Anwendung im user.config.
        /// </summary>
        internal const string Einstellungsabschnitt = "DorsaTia.Properties.Settings";

        /// <summary>
        /// Sucht aeltere Lizenzen, nimmt die Einstellungen der besten Quelle ueber und
        /// haelt sie im ClickOnce-Ordner fest.
        /// </summary>
        /// <returns>True, wenn eine brauchbare Lizenz uebernommen wurde.</returns>
        public static bool TryUebernehmen()
        {
            try
            {
                // The flag is only set after a successful takeover. If nothing is found, the
                // search runs again on the next call.
                if (Settings.Default.IsLicenseTakeoverDone)
                {
                    return false;
                }

                // Der ClickOnce-Ordner fuehrt bereits einen Schluessel - dann ist die Lizenz hier.
                if (!string.IsNullOrEmpty(Settings.Default.CurrentLicenseKey))
                {
                    return false;
                }

                Stopwatch stopwatch = Stopwatch.StartNew();

                // The own user.config is excluded, so the current, still empty settings can never
                // be picked as a source.
                List<string> quellen = SammleQuellen(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    PathHelper.GetAutoSettingsFilename(),
                    SettingsHelper.GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal));

                // Each source file is read once. Sources without a key become null and are
                // filtered out. Every remaining key is decrypted to check its serial number.
                LizenzFund gewaehlt = WaehleBestenFund(
                    quellen.Select(LiesFund),
                    IstSchluesselBrauchbar);

                stopwatch.Stop();

                if (gewaehlt == null)
                {
                    StartupTiming.Mark(string.Format(
                        "Lizenzuebernahme: nichts gefunden ({0} Quellen, {1} ms)",
                        quellen.Count, stopwatch.ElapsedMilliseconds));
                    return false;
                }

                // If Save throws, the values assigned so far stay in memory for this run, but the
                // method returns false.
                Uebernehmen(gewaehlt);

                StartupTiming.Mark(string.Format(
                    "Lizenzuebernahme aus {0} ({1} Quellen, {2} ms)",
                    Kurzform(gewaehlt.Quelle), quellen.Count, stopwatch.ElapsedMilliseconds));
                Trace.WriteLine("LicenseTakeover: Lizenz uebernommen aus " + Kurzform(gewaehlt.Quelle) + ".", "Info");

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("LicenseTakeover.TryUebernehmen failed: {0}", ex), "Error");
                return false;
            }
        }

        /// <summary>
        /// Uebertraegt die Nutzerdaten der gewaehlten Quelle; leere Werte lassen die
        /// Einstellungen des neuen Versionsordners unangetastet.
        /// </summary>
        private static void Uebernehmen(LizenzFund fund)
        {
            // The key is always replaced. The other values only when the source holds them.
            Settings.Default.CurrentLicenseKey = fund.LicenseKey;

            UebernimmWennGefuellt(fund.UserName, wert => Settings.Default.UserName = wert);
            UebernimmWennGefuellt(fund.Email, wert => Settings.Default.Email = wert);
            UebernimmWennGefuellt(fund.Password, wert => Settings.Default.Password = wert);
            UebernimmWennGefuellt(fund.LastLicenseKeySHA1, wert => Settings.Default.LastLicenseKeySHA1 = wert);
            UebernimmWennGefuellt(fund.LastLicenseExpirationDate, wert => Settings.Default.LastLicenseExpirationDate = wert);

            // The flag is set before Save so that both are persisted together.
            Settings.Default.IsLicenseTakeoverDone = true;
            Settings.Default.Save();
        }

        /// <summary>
        /// Leere Quellwerte lassen den Zielwert unangetastet.
        /// </summary>
        private static void UebernimmWennGefuellt(string wert, Action<string> setzen)
        {
            if (!string.IsNullOrEmpty(wert))
            {
                setzen(wert);
            }
        }

        /// <summary>
        /// Sammelt die Quellen aus allen Orten - doppelte Pfade und die eigene
        /// Konfigurationsdatei fallen raus.
        /// </summary>
        /// <param name="localAppData">%LocalAppData%, kann leer sein (Container, Tests).</param>
        /// <param name="autoSettingsDatei">AutoSettings-Datei, kann leer sein.</param>
        /// <param name="eigeneKonfiguration">Eigene user.config, kann leer sein.</param>
        internal static List<string> SammleQuellen(string localAppData, string autoSettingsDatei, string eigeneKonfiguration)
        {
            List<string> konfigurationen = new List<string>();

            if (!string.IsNullOrEmpty(localAppData))
            {
                // Paket-Varianten schreiben unter Packages\*\LocalCache\Local.
                SammleKonfigurationen(Path.Combine(localAppData, Firmenordner), konfigurationen);

                foreach (string paketordner in SichereUnterordner(Path.Combine(localAppData, "Packages")))
                {
                    SammleKonfigurationen(Path.Combine(paketordner, "LocalCache", "Local", Firmenordner), konfigurationen);
                }
            }

            // The AutoSettings file is itself a candidate and is not searched for subfolders.
            if (!string.IsNullOrEmpty(autoSettingsDatei) && File.Exists(autoSettingsDatei))
            {
                konfigurationen.Add(autoSettingsDatei);
            }

            // Exclusion and deduplication compare the path text ordinally and ignore case. The
            // same file written as a differently spelled path counts twice.
            return konfigurationen
                .Where(pfad => !string.Equals(pfad, eigeneKonfiguration, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Nimmt die user.config jedes Unterordners der Konfigurationsordner im Firmenordner.
        /// </summary>
        private static void SammleKonfigurationen(string firmenordner, List<string> treffer)
        {
            foreach (string versionsordner in SichereUnterordner(firmenordner, Konfigurationsordnerpraefix + "*"))
            {
                foreach (string benutzerordner in SichereUnterordner(versionsordner))
                {
                    string kandidat = Path.Combine(benutzerordner, Konfigurationsdateiname);
                    if (File.Exists(kandidat))
                    {
                        treffer.Add(kandidat);
                    }
                }
            }
        }

        /// <summary>
        /// A missing, empty or unreadable folder gives an empty array, so one bad folder does not
        /// stop the whole search.
        /// </summary>
        private static string[] SichereUnterordner(string ordner, string muster = "*")
        {
            try
            {
                return !string.IsNullOrEmpty(ordner) && Directory.Exists(ordner)
                    ? Directory.GetDirectories(ordner, muster)
                    : new string[0];
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LicenseTakeover: Ordner " + Kurzform(ordner) + " nicht lesbar: " + ex.Message, "Warning");
                return new string[0];
            }
        }

        /// <summary>
        /// Liest die Lizenzwerte einer Konfigurationsdatei.
        /// </summary>
        internal static LizenzFund LiesFund(string pfad)
        {
            try
            {
                if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad))
                {
                    return null;
                }

                // Malformed XML throws here and makes the source count as unreadable.
                List<XElement> einstellungen = Einstellungsknoten(XDocument.Load(pfad)).ToList();

                LizenzFund fund = new LizenzFund
                {
                    Quelle = pfad,
                    Zeitpunkt = File.GetLastWriteTimeUtc(pfad),
                    LicenseKey = LiesWert(einstellungen, "CurrentLicenseKey"),
                    UserName = LiesWert(einstellungen, "UserName"),
                    Email = LiesWert(einstellungen, "Email"),
                    Password = LiesWert(einstellungen, "Password"),
                    LastLicenseKeySHA1 = LiesWert(einstellungen, "LastLicenseKeySHA1"),
                    LastLicenseExpirationDate = LiesWert(einstellungen, "LastLicenseExpirationDate"),
                };

                // Without a key the source is discarded, even if it holds other values.
                return string.IsNullOrWhiteSpace(fund.LicenseKey) ? null : fund;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LicenseTakeover: " + Kurzform(pfad) + " nicht lesbar: " + ex.Message, "Warning");
                return null;
            }
        }

        /// <summary>
        /// Nimmt die setting-Knoten des Einstellungsabschnitts - als Wurzel oder irgendwo
        /// darunter - und liefert ohne Abschnitt eine leere Liste.
        /// </summary>
        private static IEnumerable<XElement> Einstellungsknoten(XDocument dokument)
        {
            XElement wurzel = dokument.Root;
            if (wurzel == null)
            {
                return Enumerable.Empty<XElement>();
            }

            // Compared by local name only, ordinal and case-sensitive.
            if (string.Equals(wurzel.Name.LocalName, Einstellungsabschnitt, StringComparison.Ordinal))
            {
                return wurzel.Elements("setting");
            }

            // Erster Abschnitt mit dem Namen irgendwo im Dokument.
            XElement abschnitt = dokument.Descendants(Einstellungsabschnitt).FirstOrDefault();
            return abschnitt != null ? abschnitt.Elements("setting") : Enumerable.Empty<XElement>();
        }

        private static string LiesWert(IEnumerable<XElement> knoten, string name)
        {
            // The first setting with a matching name attribute wins. A missing value element gives
            // null, not an empty string.
            XElement einstellung = knoten.FirstOrDefault(element => string.Equals((string)element.Attribute("name"), name, StringComparison.Ordinal));
            XElement wert = einstellung != null ? einstellung.Element("value") : null;
            return wert == null ? null : wert.Value;
        }

        /// <summary>
        /// Der zuletzt geaenderte lizenzfuehrende Fund gewinnt; funktionsunfaehige Schluessel
        /// bleiben unberuecksichtigt.
        /// </summary>
        internal static LizenzFund WaehleBestenFund(IEnumerable<LizenzFund> funde, Func<string, bool> istBrauchbar)
        {
            if (funde == null)
            {
                return null;
            }

            // OrderByDescending is stable, so with equal times the earlier source wins:
            // %LocalAppData% before Packages before the AutoSettings file.
            return funde
                .Where(fund => fund != null && !string.IsNullOrWhiteSpace(fund.LicenseKey))
                .Where(fund => istBrauchbar == null || istBrauchbar(fund.LicenseKey))
                .OrderByDescending(fund => fund.Zeitpunkt)
                .FirstOrDefault();
        }

        /// <summary>
        /// Prueft, ob der Schluessel entschluesselt eine positive Seriennummer liefert -
        /// schuetzt vor defekten Schluesseln aus den Altbestaenden.
        /// </summary>
        internal static bool IstSchluesselBrauchbar(string licenseKey)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(licenseKey))
                {
                    return false;
                }

                int? seriennummer = LicenseHelper.GetLicenseSerialNumber(licenseKey);
                // A serial number of 0 or less is rejected. GetLicenseSerialNumber already turns
                // its own failures into null.
                return seriennummer.HasValue && seriennummer.Value > 0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LicenseTakeover.IstSchluesselBrauchbar failed: " + ex.Message, "Warning");
                return false;
            }
        }

        /// <summary>
        /// Only for log output, and never throws. Example: "&lt;profile&gt;\AppData\Local\x"
        /// becomes "~\AppData\Local\x".
        /// </summary>
        private static string Kurzform(string pfad)
        {
            try
            {
                if (string.IsNullOrEmpty(pfad))
                {
                    return "(kein Pfad)";
                }

                string nutzerprofil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (!string.IsNullOrEmpty(nutzerprofil) && pfad.StartsWith(nutzerprofil, StringComparison.OrdinalIgnoreCase))
                {
                    return "~" + pfad.Substring(nutzerprofil.Length);
                }

                return pfad;
            }
            catch
            {
                return "(Pfad)";
            }
        }

        /// <summary>
        /// Gefundene Lizenzwerte einer Quelle.
        /// </summary>
        internal sealed class LizenzFund
        {
            /// <summary>
            /// Dateipfad der Quelle.
            /// </summary>
            public string Quelle { get; set; }

            /// <summary>
            /// Letzte Aenderung der Quelldatei (UTC).
            /// </summary>
            public DateTime Zeitpunkt { get; set; }

            /// <summary>
            /// Verschluesselter Lizenz-Schluessel.
            /// </summary>
            public string LicenseKey { get; set; }

            /// <summary>
            /// Benutzername der Lizenz.
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// Email-Adresse der Registrierung.
            /// </summary>
            public string Email { get; set; }

            /// <summary>
            /// Passwort der Registrierung.
            /// </summary>
            public string Password { get; set; }

            /// <summary>
            /// Gespeicherter SHA1-Wert des letzten Lizenz-Schluessels.
            /// </summary>
            public string LastLicenseKeySHA1 { get; set; }

            /// <summary>
            /// Zuletzt gespeichertes Lizenzablaufdatum.
            /// </summary>
            public string LastLicenseExpirationDate { get; set; }
        }
    }
}
