/*
 * Builds a two-sheet XLSX roadbook with the Open XML SDK. The Route sheet has one row per route
 * point, and the Points-of-Interest sheet lists the POIs sorted by distance from the start.
 * ErzeugeAsync drives a private Schreiber that builds the SheetData for each sheet, the shared
 * stylesheet and the merge ranges. Its cell factories refer to style indices 1 (bordered), 2 (bold
 * bordered header), 3 and 4 (large bold titles). Both sheets open with the same eleven info rows,
 * so rows 1 to 11 are merged on both. One step counter feeds the progress callback across route
 * points and POIs in a single running sequence.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DorsaTia.Core.Helpers;
using SlicerStyles = DocumentFormat.OpenXml.Office2010.Excel.SlicerStyles;
using TimelineStyles = DocumentFormat.OpenXml.Office2013.Excel.TimelineStyles;

namespace DorsaTia.Core.Teilen;

/// <summary>
/// Schreibt das Roadbook (Route und POIs mit Haltepunkt) als XLSX-Datei.
/// </summary>
public static class RoadbookXlsx
{
    /// <summary>
    /// First POI data row on the second sheet: 11 route info rows, 3 POI title rows and 1 header
    /// row take rows 1 to 15. GeneratePOIRow builds the website cell reference from this number, so
    /// it must change whenever rows are added above the POIs.
    /// </summary>
    public const int ErstePoiZeile = 16;

    /// <summary>
    /// Erzeugt die XLSX-Datei mit den Blättern Route und Points-of-Interest.
    /// </summary>
    public static async Task ErzeugeAsync(
        string datei,
        TeilenRoute route,
        IList<TeilenPoi> pois,
        string versionText,
        ITeilenOrtsaufloesung orte,
        bool shapingEingeschaltet,
        Action<int>? fortschritt = null)
    {
        // The workbook is always built from scratch at this path, never merged into an existing
        // file.
        if (File.Exists(datei)) File.Delete(datei);
        // A null list is treated as empty, so the POI sheet still gets its info rows and header.
        pois ??= new List<TeilenPoi>();

        using var document = SpreadsheetDocument.Create(datei, SpreadsheetDocumentType.Workbook);
        // One writer serves both sheets, so its progress counter keeps counting from the route
        // points into the POIs.
        var schreiber = new Schreiber(versionText, orte, shapingEingeschaltet, fortschritt);

        // Sheet 1: Route.
        var routeData = await schreiber.AddRouteDataToWorksheet(route);
        // The merge ranges must be filled before they are inserted after the SheetData below.
        schreiber.CreateMergedCellsRoute();
        var workbookPart = document.AddWorkbookPart();
        // GenerateWorkbook registers the sheet with the fixed relationship id "rId1", so the
        // worksheet part must be added with exactly that id on the next line but one.
        Schreiber.GenerateWorkbook("Route", workbookPart);
        Schreiber.GenerateWorkbookStylesPartContent(workbookPart.AddNewPart<WorkbookStylesPart>("rId3"));
        var part1 = workbookPart.AddNewPart<WorksheetPart>("rId1");
        Schreiber.GenerateWorksheetPartContent(part1, routeData);
        var ws1 = part1.Worksheet;
        // MergeCells must follow SheetData in the worksheet schema, so it is inserted relative to
        // SheetData rather than appended after PageMargins.
        ws1.InsertAfter(schreiber.MergedCellsRoute, ws1.Elements<SheetData>().First());
        SetColumnWidths(part1, RoutenSpalten);

        // Sheet 2: POIs.
        var part2 = workbookPart.AddNewPart<WorksheetPart>();
        var poiData = schreiber.AddPOIDataToWorksheet(route, pois);
        schreiber.CreateMergedCellsPOIs();
        // This worksheet holds only SheetData, with no sheet view, dimension or page margins.
        part2.Worksheet = new Worksheet(poiData);
        var sheets = workbookPart.Workbook.GetFirstChild<Sheets>()!;
        var id2 = workbookPart.GetIdOfPart(part2);
        // One more than the largest existing sheet id: with only "Route" at id 1 the POI sheet
        // gets 2, and an empty list falls back to 1.
        var sheetId2 = sheets.Elements<Sheet>().Any() ? sheets.Elements<Sheet>().Select(s => s.SheetId!.Value).Max() + 1 : 1;
        var ws2 = part2.Worksheet;
        ws2.InsertAfter(schreiber.MergedCellsPOIs, ws2.Elements<SheetData>().First());
        sheets.Append(new Sheet
        {
            Id = id2,
            SheetId = sheetId2,
            Name = "Points-of-Interest"
        });
        // Columns are inserted before SheetData, which also sits before the merge cells added
        // above.
        SetColumnWidths(part2, PoiSpalten);

        // The package itself is written when the using declaration disposes the document at method
        // end.
        workbookPart.Workbook.Save();
    }

    // Breiten in Excel-Zeichen für Spalte A bis T (Route) bzw. A bis O (POIs).
    private static readonly double[] RoutenSpalten =
    [
        9, 20, 10, 10, 11, 10, 12, 10, 10, 9, 9, 11, 30, 20, 15, 15, 20, 20, 20, 20
    ];

    /// <summary>
    /// One width per POI header column, in the order CreatePOIHeaderRow writes its 15 headers (A to
    /// O).
    /// </summary>
    private static readonly double[] PoiSpalten =
    [
        17, 17, 17, 20, 20, 20, 12, 20, 9, 9, 11, 30, 30, 33, 10
    ];

    /// <summary>
    /// Appends one Column element per width, each covering a single column, numbered from 1. For
    /// example, PoiSpalten[0] = 17 sets column A to 17 characters. An existing Columns element is
    /// reused. A new one is placed before SheetData, because the schema requires cols to come
    /// first.
    /// </summary>
    private static void SetColumnWidths(WorksheetPart part, double[] breiten)
    {
        var worksheet = part.Worksheet;
        var columns = worksheet.GetFirstChild<Columns>();
        // Only a freshly created element needs inserting; a reused one is already in the
        // worksheet.
        var neu = columns is null;
        columns ??= new Columns();
        uint spalte = 1;
        foreach (var breite in breiten)
        {
            columns.Append(new Column { Min = spalte, Max = spalte, Width = breite, CustomWidth = true });
            spalte++;
        }
        if (neu) worksheet.InsertBefore(columns, worksheet.GetFirstChild<SheetData>());
    }

    /// <summary>
    /// Holds the state for one export: the two MergeCells collections, which the caller inserts
    /// into the worksheets, and the progress step counter. Static members build the workbook,
    /// stylesheet and individual cells.
    /// </summary>
    private sealed class Schreiber(string version, ITeilenOrtsaufloesung orte, bool shaping, Action<int>? fortschritt)
    {
        public MergeCells MergedCellsRoute { get; } = new();
        public MergeCells MergedCellsPOIs { get; } = new();
        private readonly string _version = version;
        private readonly ITeilenOrtsaufloesung _orte = orte;
        private readonly bool _shaping = shaping;
        private readonly Action<int>? _fortschritt = fortschritt;
        /// <summary>
        /// Incremented before each callback, so the first report is 1. With 5 route points and 3
        /// POIs the callback sees 1 to 8.
        /// </summary>
        private int _schritt;

        /// <summary>
        /// Creates a workbook with a single sheet, SheetId 1 and relationship id "rId1"; the caller
        /// must add the worksheet part under that id.
        /// </summary>
        public static void GenerateWorkbook(string name, WorkbookPart workbookPart)
        {
            var workbook = new Workbook();
            var sheets = new Sheets();
            sheets.Append(new Sheet
            {
                Name = name,
                SheetId = 1,
                Id = "rId1"
            });
            workbook.Append(sheets);
            workbookPart.Workbook = workbook;
        }

        /// <summary>
        /// Children are appended in schema order: dimension, sheet views, format properties, data,
        /// page margins. Later elements such as merge cells must therefore be inserted at a
        /// position, not appended. The dimension stays "A1" whatever the data size.
        /// </summary>
        public static void GenerateWorksheetPartContent(WorksheetPart worksheetPart, SheetData sheetData)
        {
            var worksheet = new Worksheet
            {
                MCAttributes = new MarkupCompatibilityAttributes { Ignorable = "x14ac" }
            };
            worksheet.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            worksheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            worksheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            var sheetViews = new SheetViews();
            var sheetView = new SheetView { TabSelected = true, WorkbookViewId = 0U };
            sheetView.Append(new Selection { ActiveCell = "A1", SequenceOfReferences = new ListValue<StringValue>() { InnerText = "A1" } });
            sheetViews.Append(sheetView);

            worksheet.Append(new SheetDimension { Reference = "A1" });
            worksheet.Append(sheetViews);
            worksheet.Append(new SheetFormatProperties { DefaultRowHeight = 15D, DyDescent = 0.25D });
            worksheet.Append(sheetData);
            worksheet.Append(new PageMargins { Left = 0.7D, Right = 0.7D, Top = 0.75D, Bottom = 0.75D, Header = 0.3D, Footer = 0.3D });

            worksheetPart.Worksheet = worksheet;
        }

        /// <summary>
        /// Cell format indices used across the writer: 0 is plain, 1 has a thin border on all
        /// sides, 2 adds bold 11pt text (headers), 3 is bold 18pt (sheet titles) and 4 is bold
        /// 14pt. Formats 3 and 4 have no border.
        /// </summary>
        public static void GenerateWorkbookStylesPartContent(WorkbookStylesPart stylesPart)
        {
            var stylesheet = new Stylesheet
            {
                MCAttributes = new MarkupCompatibilityAttributes { Ignorable = "x14ac" }
            };
            stylesheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            var fonts = new Fonts { Count = 2U, KnownFonts = true };
            fonts.Append(Schrift(false, 11D, new Color { Theme = 1U }));
            fonts.Append(Schrift(true, 11D, new Color { Theme = 1U }));
            // Font index 2, referenced by cell format 3 for the "Route:" and "POIs" titles.
            fonts.Append(Schrift(true, 18D, new Color { Indexed = 32U }));
            // Font index 3, referenced by cell format 4 for the second info row.
            fonts.Append(Schrift(true, 14D, new Color { Indexed = 16U }));

            var fills = new Fills { Count = 2U };
            // The None and Gray125 fills are the pair Excel expects at fill indices 0 and 1; every
            // cell format here uses fill 0.
            fills.Append(new Fill(new PatternFill { PatternType = PatternValues.None }));
            fills.Append(new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));

            var borders = new Borders { Count = 2U };
            borders.Append(new Border(
                new LeftBorder(),
                new RightBorder(),
                new TopBorder(),
                new BottomBorder(),
                new DiagonalBorder()));
            // Border index 1: thin lines on all four sides, used by cell formats 1 and 2.
            borders.Append(new Border(
                new LeftBorder(new Color { Indexed = 64U }) { Style = BorderStyleValues.Thin },
                new RightBorder(new Color { Indexed = 64U }) { Style = BorderStyleValues.Thin },
                new TopBorder(new Color { Indexed = 64U }) { Style = BorderStyleValues.Thin },
                new BottomBorder(new Color { Indexed = 64U }) { Style = BorderStyleValues.Thin },
                new DiagonalBorder()));

            var cellStyleFormats = new CellStyleFormats { Count = 1U };
            cellStyleFormats.Append(new CellFormat
            {
                NumberFormatId = 0U,
                FontId = 0U,
                FillId = 0U,
                BorderId = 0U
            });

            var cellFormats = new CellFormats { Count = 5U };
            cellFormats.Append(new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U, FormatId = 0U });
            cellFormats.Append(new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 1U, FormatId = 0U, ApplyBorder = true });
            cellFormats.Append(new CellFormat { NumberFormatId = 0U, FontId = 1U, FillId = 0U, BorderId = 1U, FormatId = 0U, ApplyFont = true, ApplyBorder = true });
            cellFormats.Append(new CellFormat { NumberFormatId = 0U, FontId = 2U, FillId = 0U, BorderId = 0U, FormatId = 0U, ApplyFont = true, ApplyBorder = false });
            cellFormats.Append(new CellFormat { NumberFormatId = 0U, FontId = 3U, FillId = 0U, BorderId = 0U, FormatId = 0U, ApplyFont = true, ApplyBorder = false });

            var cellStyles = new CellStyles { Count = 1U };
            cellStyles.Append(new CellStyle { Name = "Normal", FormatId = 0U, BuiltinId = 0U });

            // Carries the default slicer and timeline style names; the URIs are passed through as
            // given.
            var stylesheetExtensionList = new StylesheetExtensionList();
            var stylesheetExtension1 = new StylesheetExtension { Uri = "{EB79DEF2-80B8-43e5-95BD-54CBDDF9020C}" };
            stylesheetExtension1.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
            stylesheetExtension1.Append(new SlicerStyles { DefaultSlicerStyle = "SlicerStyleLight1" });
            var stylesheetExtension2 = new StylesheetExtension { Uri = "{9260A510-F301-46a8-8635-F512D64BE5F5}" };
            stylesheetExtension2.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            stylesheetExtension2.Append(new TimelineStyles { DefaultTimelineStyle = "TimeSlicerStyleLight1" });
            stylesheetExtensionList.Append(stylesheetExtension1);
            stylesheetExtensionList.Append(stylesheetExtension2);

            stylesheet.Append(fonts);
            stylesheet.Append(fills);
            stylesheet.Append(borders);
            stylesheet.Append(cellStyleFormats);
            stylesheet.Append(cellFormats);
            stylesheet.Append(cellStyles);
            stylesheet.Append(new DifferentialFormats { Count = 0U });
            stylesheet.Append(new TableStyles
            {
                Count = 0U,
                DefaultTableStyle = "TableStyleMedium2",
                DefaultPivotStyle = "PivotStyleLight16"
            });
            stylesheet.Append(stylesheetExtensionList);

            stylesPart.Stylesheet = stylesheet;
        }

        /// <summary>
        /// Builds a Calibri font, adding the child elements in the order bold, size, colour, name,
        /// family, scheme; bold is present only when requested.
        /// </summary>
        private static Font Schrift(bool fett, double groesse, Color farbe)
        {
            var font = new Font();
            if (fett) font.Append(new Bold());
            font.Append(new FontSize { Val = groesse });
            font.Append(farbe);
            font.Append(new FontName { Val = "Calibri" });
            font.Append(new FontFamilyNumbering { Val = 2 });
            font.Append(new FontScheme { Val = FontSchemeValues.Minor });
            return font;
        }

        /// <summary>
        /// Writes the info rows, then the header, then one row per route point, reporting progress
        /// before each point. Points are processed one after another because each may await an
        /// address lookup.
        /// </summary>
        public async Task<SheetData> AddRouteDataToWorksheet(TeilenRoute route)
        {
            var sheetData = new SheetData();
            CreateRouteInfos(sheetData, route);
            sheetData.Append(CreateRouteHeaderRow(route));
            foreach (var punkt in route.Punkte)
            {
                _fortschritt?.Invoke(++_schritt);
                sheetData.Append(await GenerateRoutePointRow(route, punkt));
            }
            return sheetData;
        }

        /// <summary>
        /// Produces the POI sheet: shared info rows, the POI title block, the header, then one row
        /// per POI in ascending distance from the start.
        /// </summary>
        public SheetData AddPOIDataToWorksheet(TeilenRoute route, IList<TeilenPoi> pois)
        {
            // Abstände der POIs zur Route berechnen.
            foreach (var poi in pois)
            {
                // Every POI passes through ZurRoute before sorting and row building, so whatever
                // it updates is in place before DistanzZumStartKm is read for the ordering.
                PoiAbstaende.ZurRoute(poi, route, _shaping);
            }

            var sheetData = new SheetData();
            CreateRouteInfos(sheetData, route);
            CreatePOIInfos(sheetData);
            sheetData.Append(CreatePOIHeaderRow());

            // Starts at ErstePoiZeile and advances once per POI in sorted order, so the hyperlink
            // cell reference matches the row the cell really lands in.
            var rowId = ErstePoiZeile;
            foreach (var poi in pois.OrderBy(p => p.DistanzZumStartKm))
            {
                _fortschritt?.Invoke(++_schritt);
                sheetData.Append(GeneratePOIRow(rowId++, route, poi));
            }
            return sheetData;
        }

        public void CreateMergedCellsRoute()
        {
            Verbinden(MergedCellsRoute);
        }

        public void CreateMergedCellsPOIs()
        {
            Verbinden(MergedCellsPOIs);
        }

        /// <summary>
        /// Merges A:Q on rows 1 to 11, the eleven info rows written by CreateRouteInfos, so the
        /// long summary lines span the table width.
        /// </summary>
        private static void Verbinden(MergeCells ziel)
        {
            for (var zeile = 1; zeile <= 11; zeile++)
            {
                ziel.Append(new MergeCell { Reference = new($"A{zeile}:Q{zeile}") });
            }
        }

        /// <summary>
        /// Always appends exactly eleven rows. Missing optional values leave an empty row in their
        /// place, because merges and ErstePoiZeile depend on the fixed count.
        /// </summary>
        private void CreateRouteInfos(SheetData sheetData, TeilenRoute route)
        {
            sheetData.Append(new Row(CreateNoFormattingCell("Created with: Dorsatia - Version: " + _version)));
            sheetData.Append(new Row(CreateCell("www.tourplaner.example", 4U)));
            sheetData.Append(new Row());
            sheetData.Append(new Row(CreateCell("Route: " + route.Name, 3U)));
            // Start and arrival appear only together, formatted with the current culture's short
            // date and time pattern.
            if (route.Start != null && route.Ankunft != null)
                sheetData.Append(new Row(CreateNoFormattingCell($"{S("Start")}: {route.Start.Value.ToString("g")} - {S("Arrival")}: {route.Ankunft.Value.ToString("g")}")));
            else
                sheetData.Append(new Row());
            sheetData.Append(new Row(CreateNoFormattingCell(
                $"{S("Distance")}: {route.DistanzText} - " +
                $"{S("Duration")}: {route.DauerText} - " +
                $"{S("Elevation")} (Max): {route.MaxHoeheText} - " +
                $"{S("Elevation")} (↑): {route.HoeheAufText} - " +
                $"{S("Elevation")} (↓): {route.HoeheAbText} - " +
                $"{S("Elevation")} (Σ): {route.HoeheGesamtText}")));
            sheetData.Append(new Row(CreateNoFormattingCell(
                $"{S("Curves")}: {route.KurvenText} - " +
                $"{S("Curviness")}: {route.KurvigkeitText} - " +
                $"{S("Difficulty")}: {route.SchwierigkeitText} - " +
                $"KAKIMETER: {route.KakimeterText}")));
            sheetData.Append(new Row());
            sheetData.Append(route.FahrzeugZeile != null
                ? new Row(CreateNoFormattingCell(route.FahrzeugZeile))
                : new Row());
            sheetData.Append(route.ProfilZeile != null
                ? new Row(CreateNoFormattingCell(route.ProfilZeile))
                : new Row());
            sheetData.Append(new Row());
        }

        /// <summary>
        /// Adds rows 12 to 14 of the POI sheet, with the title in row 13.
        /// </summary>
        private static void CreatePOIInfos(SheetData sheetData)
        {
            sheetData.Append(new Row());
            sheetData.Append(new Row(CreateCell("POIs", 3U)));
            sheetData.Append(new Row());
        }

        /// <summary>
        /// Fifteen fixed headers, followed by optional Vehicle, Profile (four columns) and Warnings
        /// columns. The conditions here must match GenerateRoutePointRow so that data stays under
        /// its header.
        /// </summary>
        private static Row CreateRouteHeaderRow(TeilenRoute route)
        {
            var row = new Row();
            foreach (var spalte in new[]
            {
                S("Number"), S("Name"), S("Start"), S("End"),
                S("Distance") + "/" + Km,
                "Delta/" + Km,
                S("DrivingTime") + "/min",
                S("Pause") + "/min",
                S("Duration") + "/min",
                S("Latitude"), S("Longitude"),
                S("Elevation") + "/" + M,
                S("Address"), S("RoadName"),
                S("SpeedLimit") + "/" + Tempo
            })
            {
                row.Append(CreateCell(spalte, 2U));
            }
            // These optional headers are literal text and do not go through S.
            if (route.Punkte.Any(p => p.Fahrzeug != null)) row.Append(CreateCell("Vehicle", 2U));
            if (route.Punkte.Any(p => p.ProfilName != null))
            {
                row.Append(CreateCell("Profile", 2U));
                row.Append(CreateCell("Driving-Speed", 2U));
                row.Append(CreateCell("Avoids", 2U));
                row.Append(CreateCell("Optimizations", 2U));
            }
            if (route.HatWarnungen) row.Append(CreateCell("Warnings", 2U));
            return row;
        }

        /// <summary>
        /// Writes the 15 fixed cells, then the optional columns under the same route-wide
        /// conditions as the header. Every column gets a cell, empty if needed, so the columns
        /// never shift.
        /// </summary>
        private async Task<Row> GenerateRoutePointRow(TeilenRoute route, TeilenRoutenpunkt routePoint)
        {
            var tRow = new Row();
            tRow.Append(CreateCell(routePoint.Nummer));
            tRow.Append(CreateCell(routePoint.Name ?? ""));
            tRow.Append(routePoint.Start != null ? CreateCell(routePoint.Start) : CreateEmptyCell(CellValues.String));
            tRow.Append(routePoint.Ende != null ? CreateCell(routePoint.Ende) : CreateEmptyCell(CellValues.String));
            // Distances are kept in kilometres and converted to the display unit here.
            tRow.Append(CreateCell(KmWert(routePoint.DistanzVomStartKm), 2));
            // With a computed segment, Duration is driving time plus pause: 42.5 min driving and
            // 15 min pause give 57.5. Without one, four empty number cells keep the columns
            // aligned.
            if (routePoint.HatBerechneteStrecke)
            {
                tRow.Append(CreateCell(KmWert(routePoint.StreckeKm), 2));
                var fahrzeit = routePoint.Fahrzeit?.TotalMinutes ?? 0;
                tRow.Append(CreateCell(fahrzeit, 2));
                var pause = routePoint.HatPause ? routePoint.PauseMinuten!.Value : 0;
                tRow.Append(CreateCell(pause));
                tRow.Append(CreateCell(fahrzeit + pause, 2));
            }
            else
            {
                for (var i = 0; i < 4; i++) tRow.Append(CreateEmptyCell(CellValues.Number));
            }
            // Coordinates are rounded to 7 decimals; other numbers default to 2.
            tRow.Append(CreateCell(routePoint.Latitude, 7));
            tRow.Append(CreateCell(routePoint.Longitude, 7));
            tRow.Append(routePoint.Elevation is double elev ? CreateCell(Einheiten.HoeheWert(elev), 2) : CreateEmptyCell(CellValues.Number));
            // The lookup runs only when the point has no stored address, and it is awaited per
            // point, so lookups happen one at a time.
            var adresse = !string.IsNullOrEmpty(routePoint.Adresse)
                ? routePoint.Adresse
                : await _orte.AdresseAsync(routePoint.Latitude, routePoint.Longitude);
            tRow.Append(!string.IsNullOrEmpty(adresse) ? CreateCell(adresse) : CreateEmptyCell(CellValues.String));
            // Road name and speed limit are always written empty, only to fill their header
            // columns.
            tRow.Append(CreateEmptyCell(CellValues.String));
            tRow.Append(CreateEmptyCell(CellValues.String));
            // The route-wide scan is repeated for each row so that the condition is identical to
            // the header's.
            if (route.Punkte.Any(p => p.Fahrzeug != null))
            {
                tRow.Append(routePoint.Fahrzeug != null ? CreateCell(routePoint.Fahrzeug) : CreateEmptyCell(CellValues.String));
            }
            if (route.Punkte.Any(p => p.ProfilName != null))
            {
                if (routePoint.ProfilName != null)
                {
                    tRow.Append(CreateCell(routePoint.ProfilName));
                    tRow.Append(CreateCell(routePoint.ProfilTempo ?? ""));
                    tRow.Append(CreateCell(routePoint.ProfilMeidet ?? ""));
                    tRow.Append(CreateCell(routePoint.ProfilOptimierungen ?? ""));
                }
                else
                {
                    for (var i = 0; i < 4; i++) tRow.Append(CreateEmptyCell(CellValues.String));
                }
            }
            if (route.HatWarnungen)
            {
                tRow.Append(routePoint.HatWarnungen ? CreateCell(routePoint.Warnungen) : CreateEmptyCell(CellValues.String));
            }
            return tRow;
        }

        private static Row CreatePOIHeaderRow()
        {
            var row = new Row();
            foreach (var spalte in new[]
            {
                S("DistanceStart") + "/" + Km,
                S("DistancePoint") + "/" + Km,
                S("DistanceRoute") + "/" + Km,
                S("Name"), S("Type"), S("Category"), S("Phone"), S("Address"),
                S("Latitude"), S("Longitude"),
                S("Elevation") + "/" + M,
                S("Description"), S("Comment"), S("WebSite"),
                S("Pause") + "/min"
            })
            {
                row.Append(CreateCell(spalte, 2U));
            }
            return row;
        }

        /// <summary>
        /// Writes 15 cells, A to O, matching CreatePOIHeaderRow. Text passed through
        /// CreateCell(string) is stored as a number when it parses as one.
        /// </summary>
        private Row GeneratePOIRow(int rowId, TeilenRoute route, TeilenPoi poi)
        {
            var row = new Row();
            row.Append(CreateCell(KmWert(poi.DistanzZumStartKm), 2));
            row.Append(CreateCell(KmWert(poi.DistanzZumVorigenRoutenpunktKm), 2));
            row.Append(CreateCell(KmWert(poi.DistanzZurRouteKm), 2));
            row.Append(CreateCell(poi.Name ?? ""));
            row.Append(CreateCell(poi.Typ ?? ""));
            row.Append(CreateCell(poi.Kategorie ?? ""));
            // Built directly with the String type, because CreateCell(string) would turn a
            // digit-only phone number such as "0123456" into a number.
            row.Append(new Cell { StyleIndex = 1U, DataType = CellValues.String, CellValue = new CellValue(poi.Telefon ?? "") });
            row.Append(CreateCell(poi.Adresse ?? ""));
            row.Append(CreateCell(poi.Latitude, 7));
            row.Append(CreateCell(poi.Longitude, 7));
            row.Append(poi.Elevation is double elev ? CreateCell(Einheiten.HoeheWert(elev), 2) : CreateEmptyCell(CellValues.Number));
            row.Append(CreateCell(poi.Beschreibung ?? ""));
            row.Append(CreateCell(poi.Kommentar ?? ""));
            if (poi.HatWebSite)
            {
                // Column N with the current row number; the cell holds a HYPERLINK formula. Its
                // display text is the URL cut to 32 characters plus "...", and quotes in both
                // arguments are doubled.
                var webSiteCell = new Cell
                {
                    CellReference = $"N{rowId}",
                    StyleIndex = 1U,
                    DataType = CellValues.String
                };
                webSiteCell.Append(new CellFormula(
                    $"HYPERLINK(\"{EscapeFormulaText(poi.WebSite)}\", \"{EscapeFormulaText(Shorten(poi.WebSite!, 32))}\")")
                {
                    Space = SpaceProcessingModeValues.Preserve
                });
                webSiteCell.Append(new CellValue());
                row.Append(webSiteCell);
            }
            else
            {
                row.Append(CreateEmptyCell(CellValues.String));
            }

            // Pause anhand des zugehörigen Routenpunkts.
            TeilenRoutenpunkt? routePoint = null;
            // Matches a route point by coordinates, starting at 7 decimals and loosening to 1. The
            // first point that agrees at the finest precision wins. A POI at 48.1234567 and a
            // point at 48.1234571 differ at 7 decimals but both round to 48.123457 at 6, so they
            // match if the longitude agrees too.
            for (var stellen = 7; stellen > 0 && routePoint == null; stellen--)
            {
                routePoint = route.Punkte.FirstOrDefault(p =>
                    Math.Round(p.Latitude, stellen) == Math.Round(poi.Latitude, stellen) &&
                    Math.Round(p.Longitude, stellen) == Math.Round(poi.Longitude, stellen));
            }
            // The pause column is filled only when a matching point has a pause; otherwise the
            // cell stays empty.
            row.Append(routePoint != null && routePoint.HatPause
                ? CreateCell(routePoint.PauseMinuten)
                : CreateEmptyCell(CellValues.String));
            return row;
        }

        /// <summary>
        /// Looks up the localization key "Xlsx_" plus the name, with a readable English fallback.
        /// For example, "DrivingTime" tries "Xlsx_DrivingTime" and falls back to "Driving Time";
        /// unmapped names fall back to themselves.
        /// </summary>
        private static string S(string name)
        {
            var schluessel = name switch
            {
                "DrivingTime" => "Driving Time",
                "RoadName" => "Road Name",
                "SpeedLimit" => "Speed Limit",
                "DistanceStart" => "Distance Start",
                "DistancePoint" => "Distance Point",
                "DistanceRoute" => "Distance Route",
                _ => name
            };
            return CoreLocalization.TrOr("Xlsx_" + name, schluessel);
        }

        private static string Km => Einheiten.DistanzEinheit;
        private static string M => Einheiten.HoehenEinheit;
        /// <summary>
        /// Speed unit label follows the distance unit setting: "mph" for miles, otherwise "kmh".
        /// </summary>
        private static string Tempo => Einheiten.Meilen ? "mph" : "kmh";

        /// <summary>
        /// Strecken und POI-Entfernungen rechnet die App intern immer in Kilometern.
        /// Für die Anzeige und das Roadbook wird deshalb gewandelt.
        /// </summary>
        private static double? KmWert(double? wert) => wert is double km ? Einheiten.DistanzWert(km) : null;

        /// <summary>
        /// Bordered cell with a type and an empty value, so the grid border still shows where there
        /// is no data.
        /// </summary>
        private static Cell CreateEmptyCell(CellValues type) => new()
        {
            StyleIndex = 1U,
            DataType = type,
            CellValue = new CellValue()
        };

        private static Cell CreateCell(string text) => new()
        {
            StyleIndex = 1U,
            DataType = ResolveCellDataTypeOnValue(text),
            CellValue = new CellValue(text)
        };

        private static Cell CreateCell(string text, uint styleIndex) => new()
        {
            StyleIndex = styleIndex,
            DataType = ResolveCellDataTypeOnValue(text),
            CellValue = new CellValue(text)
        };

        /// <summary>
        /// No style index means format 0, without a border; used for the info lines above the
        /// tables.
        /// </summary>
        private static Cell CreateNoFormattingCell(string text) => new()
        {
            DataType = CellValues.String,
            CellValue = new CellValue(text)
        };

        /// <summary>
        /// Stored as current-culture text, not as an Excel date value.
        /// </summary>
        private static Cell CreateCell(DateTime? dateTime) => new()
        {
            DataType = CellValues.String,
            StyleIndex = 1U,
            CellValue = dateTime != null ? new CellValue(dateTime.Value.ToString("g")) : new CellValue()
        };

        private static Cell CreateCell(int value) => new()
        {
            StyleIndex = 1U,
            DataType = CellValues.Number,
            CellValue = new CellValue(value)
        };

        /// <summary>
        /// Null becomes 0, not an empty cell.
        /// </summary>
        private static Cell CreateCell(int? value) => new()
        {
            StyleIndex = 1U,
            DataType = CellValues.Number,
            CellValue = new CellValue(value ?? 0)
        };

        /// <summary>
        /// The value is rounded to numberOfDigits decimals before storage: 7 for coordinates,
        /// otherwise 2.
        /// </summary>
        private static Cell CreateCell(double value, int numberOfDigits = 2) => new()
        {
            StyleIndex = 1U,
            DataType = CellValues.Number,
            CellValue = new CellValue(Math.Round(value, numberOfDigits))
        };

        /// <summary>
        /// Null becomes 0, so a missing distance shows as 0 rather than blank.
        /// </summary>
        private static Cell CreateCell(double? value, int numberOfDigits = 2) => new()
        {
            StyleIndex = 1U,
            DataType = CellValues.Number,
            CellValue = new CellValue(Math.Round(value ?? 0, numberOfDigits))
        };

        /// <summary>
        /// Parses with the invariant culture: "12", "3.5" and "1e3" become Number. "3,5" fails
        /// because NumberStyles.Float has no thousands separator, so it stays String.
        /// </summary>
        private static CellValues ResolveCellDataTypeOnValue(string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) ||
                   double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                ? CellValues.Number
                : CellValues.String;
        }
    }

    /// <summary>
    /// Text longer than maxLength is cut to maxLength and "..." is added, so a 40-character URL
    /// with limit 32 becomes 35 characters. Null yields "".
    /// </summary>
    internal static string Shorten(string text, int maxLength)
    {
        return !string.IsNullOrEmpty(text) && text.Length > maxLength
            ? text.Substring(0, maxLength) + "..."
            : text ?? "";
    }

    /// <summary>
    /// Excel formula string literals write a literal quote as two quotes, so a"b becomes a""b
    /// inside the HYPERLINK arguments. Null yields "".
    /// </summary>
    internal static string EscapeFormulaText(string text)
    {
        // Double quotes need to be escaped.
        return !string.IsNullOrEmpty(text)
            ? Regex.Replace(text, "\\\"", "\"\"")
            : text ?? "";
    }
}
