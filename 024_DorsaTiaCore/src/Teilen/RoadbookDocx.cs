/*
 * Builds Word roadbooks with the Open XML SDK, either for a planned route or for a recorded track.
 * The two route entries, ErzeugeRouteAsync and ErzeugeKiRouteAsync, both funnel into
 * ErzeugeRouteKernAsync; ErzeugeTrackAsync handles tracks. Each entry deletes any file at the
 * target path, creates a package with one main part and body, and appends content top to bottom.
 * That content is a title block, optional images, per-point or start/end sections, and finally a
 * POI list sorted by distance from the start. Place names and addresses come from the injected
 * ITeilenOrtsaufloesung, awaited while the document is open. All text goes through AddParagraph
 * and AddRun, and each image through AddImage with one BildZaehler per document, so drawing ids
 * are unique within that file.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DorsaTia.Core.Helpers;
using BlipFill = DocumentFormat.OpenXml.Drawing.Pictures.BlipFill;
using BottomBorder = DocumentFormat.OpenXml.Wordprocessing.BottomBorder;
using Break = DocumentFormat.OpenXml.Wordprocessing.Break;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties;
using NonVisualGraphicFrameDrawingProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties;
using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using RunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace DorsaTia.Core.Teilen;

public static class RoadbookDocx
{
    /// <summary>
    /// Font sizes are in half-points, as the Open XML FontSize element expects, so 12 is 6 pt, 24
    /// is 12 pt and 48 is 24 pt.
    /// </summary>
    const int SizeTiny = 12;
    const int SizeSmall = 18;
    const int SizeStandard = 24;
    const int SizeLarge = 32;
    const int SizeTitle = 48;

    /// <summary>
    /// Colour strings that AddRun writes into each run's Color element.
    /// </summary>
    private const string ColorBlack = "#000000";
    private const string ColorLightGray = "#A0A0A0";
    private const string ColorGray = "#808080";
    private const string ColorBlue = "#0000A0";
    private const string ColorGreen = "#00A000";
    private const string ColorRed = "#A00000";

    /// <summary>
    /// Fixed display width of every image in EMU (914400 per inch), about 6.33 inches or 16.07 cm;
    /// each image's height is derived from its aspect ratio in AddImageToBody.
    /// </summary>
    public const long BildbreiteEmu = 5784113;

    /// Roadbook einer Route als .docx: Kopf, Karte, je ein Abschnitt pro Routenpunkt, danach die POIs.
    public static Task ErzeugeRouteAsync(
        string datei, TeilenRoute route, TeilenBild? kartenbild,
        IList<TeilenPoi> pois, TeilenTexte texte, ITeilenOrtsaufloesung orte,
        TeilenPoiZuordnung zuordnung, bool shapingEingeschaltet,
        Action<string>? fortschritt = null)
    {
        // Shaping-Punkte erscheinen nicht im Roadbook.
        var punkte = route.Punkte.Where(p => !p.IstShaping).ToList();
        // kiText is passed as null here, which is what makes the core method skip the AI text
        // block entirely.
        return ErzeugeRouteKernAsync(datei, route, kartenbild, pois, punkte, null, texte, orte,
            zuordnung, shapingEingeschaltet, fortschritt);
    }

    /// KI-Reise: die übergebenen Wegpunkte samt Fließtext.
    public static Task ErzeugeKiRouteAsync(
        string datei, TeilenRoute route, TeilenBild? kartenbild,
        IList<TeilenPoi> pois, IReadOnlyList<TeilenRoutenpunkt> punkte, string kiText,
        TeilenTexte texte, ITeilenOrtsaufloesung orte, TeilenPoiZuordnung zuordnung,
        bool shapingEingeschaltet, Action<string>? fortschritt = null)
    {
        // Unlike the plain route entry, the caller's points are used as given, with no shaping
        // filter. A null kiText becomes empty, so the core still takes the AI branch, where
        // AddAiOverview then adds nothing for an empty string.
        return ErzeugeRouteKernAsync(datei, route, kartenbild, pois, punkte.ToList(), kiText ?? "",
            texte, orte, zuordnung, shapingEingeschaltet, fortschritt);
    }

    /// <summary>
    /// routePoints decides which point sections appear and in what order, and a non-null kiText
    /// switches the AI paragraph on. route still supplies the title data, the running totals, the
    /// unit and the POI placement. faktor converts kilometres into the route's unit before
    /// rounding.
    /// </summary>
    private static async Task ErzeugeRouteKernAsync(
        string datei, TeilenRoute route, TeilenBild? kartenbild,
        IList<TeilenPoi> pois, List<TeilenRoutenpunkt> routePoints, string? kiText,
        TeilenTexte t, ITeilenOrtsaufloesung orte, TeilenPoiZuordnung zuordnung,
        bool shapingEingeschaltet, Action<string>? fortschritt)
    {
        // The file is removed before Create, so a fresh package is written at that path.
        if (File.Exists(datei)) { File.Delete(datei); }

        var einheit = route.Einheit;
        var faktor = route.EinheitFaktor;
        var gesamt = routePoints.Count;

        // The using declaration disposes the package when the method ends, after the Save call at
        // the bottom.
        using var document = WordprocessingDocument.Create(datei, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var mainPart = document.AddMainDocumentPart();
        mainPart.Document = new Document(new Body());
        var body = mainPart.Document.Body;
        var bildNummer = new BildZaehler();

        // An empty leading paragraph gives spacing above the title block.
        body.AppendChild(new Paragraph());
        var titlePara = AddParagraph(true, body);
        AddRun(t.Roadbook, ColorGray, SizeLarge, true, true, titlePara);
        AddRun(route.Name, ColorBlue, SizeTitle, false, true, titlePara);
        AddRun("www.tourbook.example", ColorGray, SizeStandard, false, true, titlePara);
        // Today's date in the current culture's short format, not the route's start date.
        AddRun(DateTime.Today.ToShortDateString(), ColorGray, SizeSmall, false, true, titlePara);
        if (route.Start is { })
        {
            AddRun($"{t.Zeit}: {Einheiten.DatumZeit(route.Start.Value)} - {route.AnkunftText}", ColorBlue, SizeStandard, true, true, titlePara);
        }

        // Prints the whole route length in kilometres or miles, depending on einheit.
        AddDistanzZeile(route.DistanzKm, einheit, t, titlePara);

        if (kartenbild is { })
        {
            AddImage(kartenbild, mainPart, body, bildNummer);
        }

        // KI-Routen tragen ihren Fließtext unter der Übersichtskarte; reguläre Routen haben keinen.
        if (kiText is not null)
        {
            AddAiOverview(kiText, body);
        }

        var aktuell = 1;
        foreach (var p in routePoints)
        {
            // With five points, fortschritt receives "1/5" before the first section and "5/5"
            // before the last.
            fortschritt?.Invoke($"{aktuell}/{gesamt}");
            aktuell++;

            // Each point gets its own KeepLines paragraph, so its lines are not split across a
            // page break.
            var para = AddParagraph(true, body);
            var wasserzeichen = t.Wasserzeichen(p);
            AddRun(wasserzeichen, ColorGray, SizeSmall, false, true, para);

            var postfix = zuordnung.Postfix(p);
            // The point's name is replaced by a looked-up place name when the name is empty,
            // equals the watermark, or starts with the generic waypoint caption plus ": ". If the
            // lookup returns nothing, the watermark is shown instead. The postfix from zuordnung
            // is appended in both branches.
            if (string.IsNullOrEmpty(p.Name) || wasserzeichen == p.Name || p.Name.StartsWith(t.Wegpunkt + ": "))
            {
                var ort = await orte.OrtsnameAsync(p.Latitude, p.Longitude);
                AddRun((string.IsNullOrEmpty(ort) ? wasserzeichen : ort) + postfix, ColorBlue, SizeStandard, true, true, para);
            }
            else
            {
                AddRun(p.Name + postfix, ColorBlue, SizeStandard, true, true, para);
            }

            // Inserts a space after each comma of the coordinate text, so "48.1,11.5" reads "48.1,
            // 11.5".
            AddRun(p.KoordinatenText.Replace(",", ", "), ColorBlack, SizeSmall, false, true, para);

            // The pattern "is > 0" is false for null, so points with no pause or a zero pause show
            // nothing.
            if (p.PauseMinuten is > 0)
            {
                AddRun($"{t.Pause}: {p.PauseMinuten} {t.Minuten}", ColorGreen, SizeLarge, true, true, para);
            }

            if (p.Start is { })
            {
                // For the final point its own start time is not printed. The arrival shown is the
                // previous point's Ende instead, and nothing appears if that is missing or there
                // is no previous point.
                if (IstLetzter(routePoints, p))
                {
                    var vorherige = Vorheriger(routePoints, p);
                    if (vorherige is { Ende: { } ende })
                    {
                        AddRun($"{t.Ankunft}: {Einheiten.Zeit(ende)}", ColorRed, SizeStandard, true, true, para);
                    }
                }
                else
                {
                    var naechster = Naechster(routePoints, p);
                    // The time run has no break, so the next point's start can follow on the same
                    // line, as in "09:00 - 10:30". The explicit Break afterwards ends that line.
                    AddRun($"{t.Zeit}: {Einheiten.Zeit(p.Start.Value)}", ColorBlack, SizeStandard, false, false, para);
                    if (naechster is { Start: { } ns } && !IstLetzter(routePoints, p))
                    {
                        AddRun($" - {Einheiten.Zeit(ns)}", ColorBlack, SizeStandard, false, false, para);
                    }
                    para.AppendChild(new Break());
                    if (naechster is { Start: { } next })
                    {
                        // Duration until the next point's start: 09:00 and 10:30 print 01:30. Zero
                        // or negative differences are left out.
                        var diff = next - p.Start.Value;
                        if (diff.TotalMinutes > 0)
                        {
                            AddRun($"{t.Dauer}: {diff:hh\\:mm} {t.Stunden}", ColorBlack, SizeStandard, false, true, para);
                        }
                    }
                }
            }

            // Leg distances appear only for points with a calculated segment longer than 0.1 km.
            if (p.HatBerechneteStrecke)
            {
                var naechster = Naechster(routePoints, p);
                if (p.StreckeKm > 0.1)
                {
                    // The leg is the difference of the two cumulative distances, scaled to the
                    // route unit and rounded to two places: 12.0 and 37.5 km with faktor 1 give
                    // 25.5. When this point has no cumulative value, the next point's full
                    // cumulative distance is used instead.
                    if (naechster is { DistanzVomStartKm: not null } && p.DistanzVomStartKm is not null)
                    {
                        AddRun($"{t.Distanz}: {Math.Round((naechster.DistanzVomStartKm.Value - p.DistanzVomStartKm.Value) * faktor, 2)} {einheit}", ColorBlack, SizeStandard, false, true, para);
                    }
                    else if (naechster is { DistanzVomStartKm: not null })
                    {
                        AddRun($"{t.Distanz}: {Math.Round(naechster.DistanzVomStartKm.Value * faktor, 2)} {einheit}", ColorBlack, SizeStandard, false, true, para);
                    }
                }

                // The first point is skipped; every other point shows the running total when it is
                // positive.
                if (!IstErster(routePoints, p))
                {
                    var gesamtKm = route.DistanzVomStart(p);
                    if (gesamtKm > 0)
                    {
                        AddRun($"{t.Gesamt}: {Math.Round(gesamtKm * faktor, 2)} {einheit}", ColorRed, SizeStandard, true, true, para);
                    }
                }
            }

            // The last point gets the total independently of the HatBerechneteStrecke block above,
            // so it is shown even for a final point without a calculated segment.
            if (IstLetzter(routePoints, p))
            {
                var gesamtKm = route.DistanzVomStart(p);
                if (gesamtKm > 0)
                {
                    AddRun($"{t.Gesamt}: {Math.Round(gesamtKm * faktor, 2)} {einheit}", ColorRed, SizeStandard, true, true, para);
                }
            }
        }

        // POIs follow all point sections; shapingEingeschaltet is passed on to the helpers that
        // place each POI against the route.
        await AddPoisZurRouteAsync(route, pois, body, mainPart, bildNummer, t, orte, shapingEingeschaltet);

        // Writes the document XML into the package; the using disposal then closes the file.
        mainPart.Document.Save();
    }

    /// <summary>
    /// Track counterpart of the route roadbook. The title shows the track's duration text, and the
    /// map can be followed by an elevation profile. Instead of per-point sections there is one
    /// block with start, end and optional metrics.
    /// </summary>
    public static async Task ErzeugeTrackAsync(
        string datei, TeilenTrack track, TeilenBild? kartenbild, TeilenBild? hoehenprofil,
        IList<TeilenPoi> pois, TeilenTexte t, ITeilenOrtsaufloesung orte)
    {
        // Returning before the delete leaves any existing file untouched for an empty track. It
        // also guarantees that Punkte[0] and Punkte[^1] below exist.
        if (track.Punkte.Count == 0) { return; }
        if (File.Exists(datei)) { File.Delete(datei); }

        using var document = WordprocessingDocument.Create(datei, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var mainPart = document.AddMainDocumentPart();
        mainPart.Document = new Document(new Body());
        var body = mainPart.Document.Body;
        var bildNummer = new BildZaehler();

        body.AppendChild(new Paragraph());
        var titlePara = AddParagraph(true, body);
        AddRun(t.Roadbook, ColorGray, SizeLarge, true, true, titlePara);
        AddRun(track.Name, ColorBlue, SizeTitle, false, true, titlePara);
        AddRun("www.tourbook.example", ColorGray, SizeStandard, false, true, titlePara);
        AddRun(DateTime.Today.ToShortDateString(), ColorGray, SizeSmall, false, true, titlePara);
        if (track.Start is { })
        {
            AddRun($"{t.Zeit}: {Einheiten.DatumZeit(track.Start.Value)} - {track.DauerText}", ColorBlue, SizeStandard, true, true, titlePara);
        }

        AddDistanzZeile(track.DistanzKm, track.Einheit, t, titlePara);

        if (kartenbild is { })
        {
            AddImage(kartenbild, mainPart, body, bildNummer);
        }

        if (hoehenprofil is { })
        {
            AddImage(hoehenprofil, mainPart, body, bildNummer);
        }

        // Start and end are reverse-geocoded. When a lookup yields nothing, the label falls back
        // to the caption plus seven-decimal coordinates, such as "<Start caption>:
        // 48.1000000,11.5000000". For a single-point track both lookups use the same point.
        var para = AddParagraph(true, body);
        var ersterPunkt = track.Punkte[0];
        var startOrt = await orte.OrtsnameAsync(ersterPunkt.Latitude, ersterPunkt.Longitude);
        var ersterOrt = !string.IsNullOrEmpty(startOrt) ? startOrt : $"{t.Start}: {Koordinaten(ersterPunkt.Latitude, ersterPunkt.Longitude)}";
        var letzterPunkt = track.Punkte[^1];
        var zielOrt = await orte.OrtsnameAsync(letzterPunkt.Latitude, letzterPunkt.Longitude);
        var letzterOrt = !string.IsNullOrEmpty(zielOrt) ? zielOrt : $"{t.Ende}: {Koordinaten(letzterPunkt.Latitude, letzterPunkt.Longitude)}";

        AddRun(t.Start, ColorGray, SizeSmall, false, true, para);
        AddRun(ersterOrt, ColorBlue, SizeStandard, true, true, para);
        if (ersterPunkt.Zeit is { }) { AddRun(Einheiten.Zeit(ersterPunkt.Zeit.Value), ColorRed, SizeStandard, true, true, para); }
        AddRun(t.Ende, ColorGray, SizeSmall, false, true, para);
        AddRun(letzterOrt, ColorBlue, SizeStandard, true, true, para);
        if (letzterPunkt.Zeit is { }) { AddRun(Einheiten.Zeit(letzterPunkt.Zeit.Value), ColorRed, SizeStandard, true, true, para); }

        // The empty run only inserts a blank line before the metrics heading.
        if (track.HatMetriken)
        {
            AddRun(string.Empty, ColorBlue, SizeLarge, true, true, para);
            AddRun(t.Metriken, ColorBlue, SizeLarge, true, true, para);
            AddRun($"{t.Schwierigkeit}: {track.SchwierigkeitText}", ColorBlack, SizeStandard, true, true, para);
            AddRun($"{t.Trackpunkte}: {track.Punkte.Count}", ColorBlack, SizeStandard, true, true, para);
            // Speed and height are formatted with zero decimals, in miles when Einheiten.IstMeilen
            // recognises the track unit as miles.
            AddRun($"{t.Durchschnitt}: {DorsaTia.Core.Helpers.Einheiten.Tempo(track.DurchschnittKmh, Meilen(track.Einheit), 0)}", ColorBlack, SizeStandard, false, true, para);
            AddRun($"{t.Maximal}: {DorsaTia.Core.Helpers.Einheiten.Tempo(track.MaximumKmh, Meilen(track.Einheit), 0)}", ColorBlack, SizeStandard, false, true, para);
            if (track.MaxHoehe is { } hoehe)
            {
                AddRun($"{t.MaxHoehe}: {DorsaTia.Core.Helpers.Einheiten.Hoehe(hoehe, Meilen(track.Einheit), 0)}", ColorBlack, SizeStandard, false, true, para);
            }
            if (track.Kurven is { } kurven)
            {
                // The curve count is printed without decimals.
                AddRun($"{t.Kurven}: {kurven:0}", ColorBlack, SizeStandard, false, true, para);
            }
        }

        await AddPoisZumTrackAsync(track, pois, body, mainPart, bildNummer, t, orte);
        mainPart.Document.Save();
    }

    /// <summary>
    /// Each POI first passes through PoiAbstaende.ZumTrack, then the list is sorted by
    /// DistanzZumStartKm and printed as sections separated by rule lines. A null or empty list adds
    /// no heading at all.
    /// </summary>
    private static async Task AddPoisZumTrackAsync(
        TeilenTrack track, IList<TeilenPoi> pois, Body body, MainDocumentPart mainPart,
        BildZaehler bildNummer, TeilenTexte t, ITeilenOrtsaufloesung orte)
    {
        if (pois is null || pois.Count == 0) { return; }

        foreach (var poi in pois)
        {
            PoiAbstaende.ZumTrack(poi, track);
        }

        // OrderBy is stable, and the default comparer for double? puts null before any value, so
        // POIs without a start distance come first, in their original order.
        var sortiert = pois.OrderBy(p => p.DistanzZumStartKm).ToList();

        body.AppendChild(new Paragraph());
        var titlePara = AddParagraph(true, body);
        AddRun(t.PointsOfInterest, ColorGray, SizeLarge, true, true, titlePara);
        AddRun(t.Pois, ColorBlue, SizeTitle, false, true, titlePara);

        foreach (var poi in sortiert)
        {
            InsertHorizontalLine(body);
            var para = AddParagraph(true, body);

            // The picture goes into its own paragraph appended after para, so in the body it sits
            // below the text paragraph, which keeps receiving runs afterwards.
            if (poi.Bild is not null)
            {
                AddImage(poi.Bild, mainPart, body, bildNummer);
            }

            AddTypUndKategorie(poi, para);
            AddRun(poi.Name ?? "", ColorBlue, SizeLarge, true, true, para);
            AddRun(poi.KoordinatenText, ColorGray, SizeSmall, false, true, para);
            // Each distance is shown only when set, formatted to two decimals by
            // Einheiten.Distanz.
            if (poi.DistanzZumStartKm is not null)
            {
                AddRun($"{t.DistanzVomStart}: {DorsaTia.Core.Helpers.Einheiten.Distanz(poi.DistanzZumStartKm.Value, 2)}", ColorRed, SizeSmall, true, true, para);
            }

            if (poi.DistanzZumTrackKm is not null)
            {
                AddRun($"{t.TextDistanz}: {DorsaTia.Core.Helpers.Einheiten.Distanz(poi.DistanzZumTrackKm.Value, 2)}", ColorRed, SizeSmall, true, true, para);
            }

            await AddPoiRestAsync(poi, para, orte);
        }
    }

    /// <summary>
    /// Route counterpart of the track POI list. shapingEingeschaltet goes both to the distance
    /// computation and to the search for the preceding route point.
    /// </summary>
    private static async Task AddPoisZurRouteAsync(
        TeilenRoute route, IList<TeilenPoi> pois, Body body, MainDocumentPart mainPart,
        BildZaehler bildNummer, TeilenTexte t, ITeilenOrtsaufloesung orte, bool shapingEingeschaltet)
    {
        if (pois is null || pois.Count == 0) { return; }

        foreach (var poi in pois)
        {
            PoiAbstaende.ZurRoute(poi, route, shapingEingeschaltet);
        }

        var sortiert = pois.OrderBy(p => p.DistanzZumStartKm).ToList();

        body.AppendChild(new Paragraph());
        var titlePara = AddParagraph(true, body);
        AddRun(t.PointsOfInterest, ColorGray, SizeLarge, true, true, titlePara);
        AddRun(t.Pois, ColorBlue, SizeTitle, false, true, titlePara);

        foreach (var poi in sortiert)
        {
            InsertHorizontalLine(body);
            var para = AddParagraph(true, body);

            if (poi.Bild is not null)
            {
                AddImage(poi.Bild, mainPart, body, bildNummer);
            }

            AddTypUndKategorie(poi, para);

            // For a route, the POI is placed after the nearest preceding route point. Its distance
            // from the start is the cumulative distance of the preceding point plus the
            // straight-line distance from that point to the POI.
            var vorigerPunkt = PoiAbstaende.VorigerRoutenpunkt(route, poi.Latitude, poi.Longitude, shapingEingeschaltet);
            // For example, a preceding point 40 km from the start and a POI 1.25 km beyond it give
            // 41.25 km from the start. When there is no preceding point, the section shows only
            // type, name, coordinates and the remaining details.
            if (vorigerPunkt is not null)
            {
                // This run has no break, so the watermark and the distance share one line.
                AddRun(t.Wasserzeichen(vorigerPunkt), ColorGray, SizeSmall, true, false, para);
                var abstand = PoiAbstaende.Km(vorigerPunkt.Latitude, vorigerPunkt.Longitude, poi.Latitude, poi.Longitude);
                AddRun(" - " + t.Distanz + ": " + DorsaTia.Core.Helpers.Einheiten.DistanzGerundet(abstand, 2), ColorBlack, SizeSmall, true, true, para);

                var punktDavor = vorigerPunkt;
                if (punktDavor is not null)
                {
                    AddRun(t.DistanzVomStart + ": ", ColorRed, SizeSmall, true, false, para);
                    AddRun(DorsaTia.Core.Helpers.Einheiten.DistanzGerundet(
                        route.DistanzVomStart(punktDavor) + abstand, 2) ?? "", ColorBlack, SizeSmall, true, true, para);
                }
            }

            AddRun(poi.Name ?? "", ColorBlue, SizeLarge, true, true, para);
            AddRun(poi.KoordinatenText, ColorGray, SizeSmall, false, true, para);

            await AddPoiRestAsync(poi, para, orte);
        }
    }

    /// <summary>
    /// Typ and Kategorie share one tiny light-gray line. Without a Typ, the line still begins with
    /// " - " before the category. With a Typ but no category, the Typ run has no break, so the next
    /// run continues on the same line.
    /// </summary>
    private static void AddTypUndKategorie(TeilenPoi poi, Paragraph paragraph)
    {
        if (!string.IsNullOrEmpty(poi.Typ))
        {
            AddRun(poi.Typ, ColorLightGray, SizeTiny, false, false, paragraph);
            if (poi.Kategorie is not null)
            {
                AddRun(" - " + poi.Kategorie, ColorLightGray, SizeTiny, false, true, paragraph);
            }
        }
        else if (poi.Kategorie is not null)
        {
            AddRun(" - " + poi.Kategorie, ColorLightGray, SizeTiny, false, true, paragraph);
        }
    }

    /// <summary>
    /// Adds optional details in a fixed order: address, description, comment, phone, website. The
    /// POI's own address is used unless it only repeats the name; otherwise a reverse lookup is
    /// awaited and used if non-empty. A description equal to the name is skipped for the same
    /// reason.
    /// </summary>
    private static async Task AddPoiRestAsync(TeilenPoi poi, Paragraph paragraph, ITeilenOrtsaufloesung orte)
    {
        if (poi.HatAdresse && poi.Adresse != poi.Name)
        {
            AddRun(poi.Adresse, ColorBlack, SizeStandard, false, true, paragraph);
        }
        else
        {
            var ort = await orte.AdresseAsync(poi.Latitude, poi.Longitude);
            if (!string.IsNullOrEmpty(ort))
            {
                AddRun(ort, ColorBlack, SizeStandard, false, true, paragraph);
            }
        }

        if (poi.HatBeschreibung && poi.Beschreibung != poi.Name)
        {
            AddRun(poi.Beschreibung, ColorBlack, SizeStandard, false, true, paragraph);
        }

        if (poi.HatKommentar)
        {
            AddRun(poi.Kommentar, ColorGray, SizeSmall, false, true, paragraph);
        }

        if (poi.HatTelefon)
        {
            AddRun(poi.Telefon, ColorGreen, SizeStandard, true, true, paragraph);
        }

        if (poi.HatWebSite)
        {
            AddRun(poi.WebSite, ColorGray, SizeTiny, false, true, paragraph);
        }
    }

    /// <summary>
    /// Splits only on '\n', so each line becomes one run ending in a break, and with CRLF text the
    /// '\r' stays at the end of each part. The paragraph has no KeepLines, so long text may flow
    /// across pages.
    /// </summary>
    private static void AddAiOverview(string aiRouteDescription, Body body)
    {
        if (string.IsNullOrEmpty(aiRouteDescription)) { return; }
        var para = AddParagraph(false, body);
        var parts = aiRouteDescription.Split('\n');
        foreach (var part in parts)
        {
            AddRun(part, ColorBlack, SizeStandard, false, true, para);
        }
    }

    /// <summary>
    /// Used for the speed and height metrics; the title distance line compares the unit with "mi"
    /// itself.
    /// </summary>
    private static bool Meilen(string einheit) => DorsaTia.Core.Helpers.Einheiten.IstMeilen(einheit);

    /// <summary>
    /// Any unit other than "mi" (case-insensitive) prints the raw kilometre value; for miles the
    /// value is first converted by Einheiten.DistanzWert. Both use the invariant culture with two
    /// decimals, so 123.456 prints "123.46".
    /// </summary>
    private static void AddDistanzZeile(double distanzKm, string einheit, TeilenTexte t, Paragraph titleParagraph)
    {
        if (!string.Equals(einheit, "mi", StringComparison.OrdinalIgnoreCase))
        {
            AddRun($"{t.Distanz}: {distanzKm.ToString("0.00", CultureInfo.InvariantCulture)} {t.Kilometer}", ColorBlue, SizeStandard, true, true, titleParagraph);
            return;
        }

        AddRun($"{t.Distanz}: {DorsaTia.Core.Helpers.Einheiten.DistanzWert(distanzKm, true).ToString("0.00", CultureInfo.InvariantCulture)} {t.Meilen}", ColorBlue, SizeStandard, true, true, titleParagraph);
    }

    /// <summary>
    /// The invariant culture keeps the decimal separator a '.', so the comma between latitude and
    /// longitude stays unambiguous.
    /// </summary>
    private static string Koordinaten(double lat, double lon)
    {
        return lat.ToString("0.0000000", CultureInfo.InvariantCulture) + "," + lon.ToString("0.0000000", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// These are reference checks, so a different object with equal contents is not treated as
    /// first or last.
    /// </summary>
    private static bool IstErster(List<TeilenRoutenpunkt> liste, TeilenRoutenpunkt p) => liste.Count > 0 && ReferenceEquals(liste[0], p);
    private static bool IstLetzter(List<TeilenRoutenpunkt> liste, TeilenRoutenpunkt p) => liste.Count > 0 && ReferenceEquals(liste[^1], p);

    /// <summary>
    /// IndexOf searches linearly using the element type's equality. Null comes back when p is not
    /// found or is the last point. Because this lookup runs for each point, the route loop is
    /// quadratic in the number of points.
    /// </summary>
    private static TeilenRoutenpunkt? Naechster(List<TeilenRoutenpunkt> liste, TeilenRoutenpunkt p)
    {
        var index = liste.IndexOf(p);
        if (index < 0 || index >= liste.Count - 1) { return null; }
        return liste[index + 1];
    }

    /// <summary>
    /// Returns null for the first point or when p is not in the list.
    /// </summary>
    private static TeilenRoutenpunkt? Vorheriger(List<TeilenRoutenpunkt> liste, TeilenRoutenpunkt p)
    {
        var index = liste.IndexOf(p);
        if (index <= 0) { return null; }
        return liste[index - 1];
    }

    /// <summary>
    /// A rule is an empty paragraph with a single bottom border. Size is in eighths of a point, so
    /// 12 gives 1.5 pt, and Space is the gap in points.
    /// </summary>
    private static void InsertHorizontalLine(Body body)
    {
        var para = AddParagraph(true, body);
        var paragraphProperties = new ParagraphProperties();
        var paragraphBorders = new ParagraphBorders();
        paragraphBorders.Append(new BottomBorder
        {
            Val = BorderValues.Single,
            Color = "auto",
            Size = 12,
            Space = 1
        });
        paragraphProperties.Append(paragraphBorders);
        para.Append(paragraphProperties);
    }

    /// <summary>
    /// KeepLines asks Word to keep all lines of the paragraph on one page.
    /// </summary>
    private static Paragraph AddParagraph(bool keepLines, Body body)
    {
        var para = body.AppendChild(new Paragraph());
        if (keepLines)
        {
            para.ParagraphProperties = new ParagraphProperties { KeepLines = new KeepLines() };
        }
        return para;
    }

    /// <summary>
    /// Each call appends one run at the end of paragraph; the colour is skipped when empty and the
    /// size when null. With addBreak the run ends in a line break, so consecutive runs with breaks
    /// each take one line inside the paragraph.
    /// </summary>
    private static Run AddRun(string? text, string? color, int? fontSize, bool bold, bool addBreak, Paragraph paragraph)
    {
        var run = paragraph.AppendChild(new Run());
        run.RunProperties = new RunProperties();
        if (bold)
        {
            run.RunProperties.Bold = new Bold();
        }

        if (!string.IsNullOrEmpty(color))
        {
            run.RunProperties.Color = new Color { Val = color };
        }

        if (fontSize is not null)
        {
            run.RunProperties.FontSize = new FontSize { Val = fontSize.Value.ToString(CultureInfo.InvariantCulture) };
        }

        // Preserve keeps leading and trailing spaces, as in " - 10:30", which would otherwise be
        // dropped.
        run.AppendChild(new Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve });

        if (addBreak)
        {
            run.AppendChild(new Break());
        }

        return run;
    }

    /// <summary>
    /// Each call stores the JPEG bytes in a new image part, even for an image added before. The
    /// part's relationship id links the drawing to those bytes, and the drawing id comes from the
    /// per-document counter.
    /// </summary>
    private static void AddImage(TeilenBild image, MainDocumentPart mainPart, Body body, BildZaehler zaehler)
    {
        var imagePart = mainPart.AddImagePart(ImagePartType.Jpeg);
        using (var memoryStream = new MemoryStream(image.Jpeg))
        {
            imagePart.FeedData(memoryStream);
        }

        AddImageToBody(body, mainPart.GetIdOfPart(imagePart), image.Breite, image.Hoehe, zaehler.Naechste());
    }

    private static void AddImageToBody(Body body, string relationshipId, double width, double height, uint id)
    {
        // The width is always BildbreiteEmu and the height keeps the image's aspect ratio: an 800
        // by 600 image gives ratio 0.75 and a height of 4338085 EMU. A width of zero or less falls
        // back to a square. The local cy holds the width and cx the height, and they go into
        // Extent Cx and Cy in that order.
        var ratio = width > 0 ? height / width : 1;
        long cy = BildbreiteEmu;
        long cx = (long)Math.Round(BildbreiteEmu * ratio);

        // The same size is written both into the inline Extent and into the picture's Transform2D.
        // NoChangeAspect keeps the ratio when the picture is resized in Word.
        var element = new Paragraph(new Run(new Drawing(new Inline(
                new Extent { Cx = cy, Cy = cx },
                new EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new DocProperties { Id = id, Name = $"Picture {id}" },
                new NonVisualGraphicFrameDrawingProperties(new GraphicFrameLocks { NoChangeAspect = true }),
                new Graphic(new GraphicData(new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                        new NonVisualDrawingProperties { Id = 0U, Name = "New Bitmap Image.jpg" },
                        new NonVisualPictureDrawingProperties()),
                    new BlipFill(new Blip(new BlipExtensionList(new BlipExtension { Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}" }))
                            { Embed = relationshipId, CompressionState = BlipCompressionValues.Print },
                        new Stretch(new FillRectangle())),
                    new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                        new Transform2D(
                            new Offset { X = 0L, Y = 0L },
                            new Extents { Cx = cy, Cy = cx }),
                        new PresetGeometry(new AdjustValueList()) { Preset = ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                DistanceFromTop = 0,
                DistanceFromBottom = 0,
                DistanceFromLeft = 0,
                DistanceFromRight = 0,
                EditId = "50D07946"
            })));

        body.AppendChild(element);
    }

    /// Fortlaufende Bilder-Nummer für die Drawing-Ids — eigener Zähler statt
    /// statischem Feld, der bei parallelem Aufruf sonst doppelt vergeben würde.
    private sealed class BildZaehler
    {
        /// <summary>
        /// Pre-increment means the first id handed out is 1, then 2, 3 and so on.
        /// </summary>
        private uint _n;
        public uint Naechste() => ++_n;
    }
}
