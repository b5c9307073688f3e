/*
 * Builds the content of an .xlsx workbook through the OpenXml SDK: the stylesheet, a single-sheet
 * workbook and worksheet, and the rows of a sheet that lists either a route's points or the POIs
 * along it. AddRouteDataToWorksheet and AddPOIDataToWorksheet each return a fresh SheetData, which
 * GenerateWorksheetPartContent can then wrap in a worksheet. Every data sheet opens with the same
 * eleven info rows, which the merged ranges and the POI hyperlink row counter both depend on.
 * Cells choose their look by style index, and each index points into the cell formats written by
 * GenerateWorkbookStylesPartContent, so the two must change together. Route point and POI rows
 * await address, road and elevation lookups one row at a time, and report progress and check for
 * cancellation before each row.
 */
#region Usings

using BingMapsRESTToolkit;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Office2013.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;

#endregion

namespace DorsaTia.Helpers
{
    public class XlsXWriter
    {
        #region Properties

        /// <summary>
        /// Static, so every writer instance shares one resolver. GenerateRoutePointRow uses it to
        /// look up the address of each route point.
        /// </summary>
        private static WayPointResolver wayPointResolver
        {
            get;
        } = new WayPointResolver();

        /// <summary>
        /// Starts empty and is filled only by CreateMergedCellsRoute. Each call to that method
        /// appends another eleven ranges, so calling it twice leaves duplicate ranges in the
        /// collection.
        /// </summary>
        public MergeCells MergedCellsRoute
        {
            get;
        } = new MergeCells();

        /// <summary>
        /// Starts empty and is filled only by CreateMergedCellsPOIs. As with the route collection,
        /// each call appends eleven more ranges.
        /// </summary>
        public MergeCells MergedCellsPOIs
        {
            get;
        } = new MergeCells();
        #endregion

        #region Public methods

        /// <summary>
        /// Generate the default workbook with one sheet.
        /// </summary>
        public Workbook GenerateWorksheetPartContent(string name, WorkbookPart workbookPart, int number = 1)
        {
            // Workbook 
            Workbook workbook = new Workbook();
            // The workbook holds exactly one sheet entry. It is returned and is also set as the
            // root of the given part.
            Sheets sheets = new Sheets();

            // Id is a relationship id, and it has to match the id under which the package links
            // the worksheet part. For example, number = 2 gives "rId2". SheetId stays 1 whatever
            // number is.
            DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet()
            {
                Name = string.Format("Sheet{0}", number),
                SheetId = (UInt32Value)1U,
                Id = string.Format("rId{0}", number),
            };

            // Replaces the "Sheet{number}" default set just above, so the tab shows the caller's
            // name.
            sheet.Name = name;

            sheets.Append(sheet);
            workbook.Append(sheets);

            // Assigning the workbook to the document part to create the document.
            workbookPart.Workbook = workbook;

            return workbook;
        }

        /// <summary>
        /// Generate the worksheet part.
        /// </summary>
        public void GenerateWorksheetPartContent(WorksheetPart worksheetPart1, SheetData sheetData1)
        {
            // x14ac is listed as ignorable, so a reader that doesn't know that namespace skips
            // attributes such as DyDescent below instead of rejecting the file. Each prefix used
            // here needs its namespace declared on the root.
            Worksheet worksheet1 = new Worksheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
            worksheet1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            worksheet1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            worksheet1.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            // The dimension is fixed at A1 and does not reflect how many rows or columns
            // sheetData1 actually holds.
            SheetDimension sheetDimension1 = new SheetDimension() { Reference = "A1" };

            SheetViews sheetViews1 = new SheetViews();

            // Marks this sheet as the selected tab and puts the cursor on A1 when the file opens.
            SheetView sheetView1 = new SheetView() { TabSelected = true, WorkbookViewId = (UInt32Value)0U };
            Selection selection1 = new Selection() { ActiveCell = "A1" };
            selection1.SequenceOfReferences = new ListValue<StringValue>() { InnerText = "A1" };

            sheetView1.Append(selection1);

            sheetViews1.Append(sheetView1);
            SheetFormatProperties sheetFormatProperties1 = new SheetFormatProperties() { DefaultRowHeight = 15D, DyDescent = 0.25D };
            PageMargins pageMargins1 = new PageMargins() { Left = 0.7D, Right = 0.7D, Top = 0.75D, Bottom = 0.75D, Header = 0.3D, Footer = 0.3D };

            // The spreadsheet schema fixes the order of worksheet children: dimension, views,
            // format properties, sheet data, and then page margins. Any element added here later
            // must go to its schema position, or readers may reject the file.
            worksheet1.Append(sheetDimension1);
            worksheet1.Append(sheetViews1);
            worksheet1.Append(sheetFormatProperties1);
            worksheet1.Append(sheetData1);
            worksheet1.Append(pageMargins1);

            worksheetPart1.Worksheet = worksheet1;
        }
       

        /// <summary>
        /// Generate workbook style part.
        /// </summary>
        public void GenerateWorkbookStylesPartContent(WorkbookStylesPart workbookStylesPart1)
        {
            // Indexes in each collection below are zero-based positions in append order. The
            // StyleIndex values used by the cell helpers at the end of the class resolve through
            // these positions.
            Stylesheet stylesheet1 = new Stylesheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
            stylesheet1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet1.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            // Four fonts are appended below, at positions 0 to 3. Cell formats refer to them by
            // that position.
            Fonts fonts1 = new Fonts() { Count = (UInt32Value)2U, KnownFonts = true };

            // Font 0: regular 11 pt Calibri in theme colour 1. It is the base font for every
            // unstyled cell.
            DocumentFormat.OpenXml.Spreadsheet.Font font1 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            FontSize fontSize1 = new FontSize() { Val = 11D };
            DocumentFormat.OpenXml.Spreadsheet.Color color1 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Theme = (UInt32Value)1U };
            FontName fontName1 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering1 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme1 = new FontScheme() { Val = FontSchemeValues.Minor };

            font1.Append(fontSize1);
            font1.Append(color1);
            font1.Append(fontName1);
            font1.Append(fontFamilyNumbering1);
            font1.Append(fontScheme1);

            // Font 1: the same as font 0 but bold. Header cells use it through format 2.
            DocumentFormat.OpenXml.Spreadsheet.Font font2 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            Bold bold1 = new Bold();
            FontSize fontSize2 = new FontSize() { Val = 11D };
            DocumentFormat.OpenXml.Spreadsheet.Color color2 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Theme = (UInt32Value)1U };
            FontName fontName2 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering2 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme2 = new FontScheme() { Val = FontSchemeValues.Minor };

            font2.Append(bold1);
            font2.Append(fontSize2);
            font2.Append(color2);
            font2.Append(fontName2);
            font2.Append(fontFamilyNumbering2);
            font2.Append(fontScheme2);

            // Font 2: bold 18 pt with an indexed colour. Title rows use it through format 3.
            DocumentFormat.OpenXml.Spreadsheet.Font font3 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            Bold bold2 = new Bold();
            FontSize fontSize3 = new FontSize() { Val = 18D };
            DocumentFormat.OpenXml.Spreadsheet.Color color3 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)32U };
            FontName fontName3 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering3 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme3 = new FontScheme() { Val = FontSchemeValues.Minor };

            font3.Append(bold2);
            font3.Append(fontSize3);
            font3.Append(color3);
            font3.Append(fontName3);
            font3.Append(fontFamilyNumbering3);
            font3.Append(fontScheme3);

            // Font 3: bold 14 pt with another indexed colour. Format 4 uses it.
            DocumentFormat.OpenXml.Spreadsheet.Font font4 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            Bold bold3 = new Bold();
            FontSize fontSize4 = new FontSize() { Val = 14D };
            DocumentFormat.OpenXml.Spreadsheet.Color color4 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)16U };
            FontName fontName4 = new FontName() { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering4 = new FontFamilyNumbering() { Val = 2 };
            FontScheme fontScheme4 = new FontScheme() { Val = FontSchemeValues.Minor };

            font4.Append(bold3);
            font4.Append(fontSize4);
            font4.Append(color4);
            font4.Append(fontName4);
            font4.Append(fontFamilyNumbering4);
            font4.Append(fontScheme4);

            fonts1.Append(font1);
            fonts1.Append(font2);
            fonts1.Append(font3);
            fonts1.Append(font4);

            // The first two fills are the none/gray125 pair that the spreadsheet format reserves
            // as defaults. Any custom fill has to come after them, at index 2 or higher.
            Fills fills1 = new Fills() { Count = (UInt32Value)2U };

            Fill fill1 = new Fill();
            PatternFill patternFill1 = new PatternFill() { PatternType = PatternValues.None };

            fill1.Append(patternFill1);

            Fill fill2 = new Fill();
            PatternFill patternFill2 = new PatternFill() { PatternType = PatternValues.Gray125 };

            fill2.Append(patternFill2);

            fills1.Append(fill1);
            fills1.Append(fill2);

            Borders borders1 = new Borders() { Count = (UInt32Value)2U };

            // Border 0 has every side empty, so cells that use it get no border.
            Border border1 = new Border();
            LeftBorder leftBorder1 = new LeftBorder();
            RightBorder rightBorder1 = new RightBorder();
            TopBorder topBorder1 = new TopBorder();
            BottomBorder bottomBorder1 = new BottomBorder();
            DiagonalBorder diagonalBorder1 = new DiagonalBorder();

            border1.Append(leftBorder1);
            border1.Append(rightBorder1);
            border1.Append(topBorder1);
            border1.Append(bottomBorder1);
            border1.Append(diagonalBorder1);

            // Border 1 draws a thin line on all four sides, each with indexed colour 64. It gives
            // data and header cells their grid look.
            Border border2 = new Border();

            LeftBorder leftBorder2 = new LeftBorder() { Style = BorderStyleValues.Thin };
            DocumentFormat.OpenXml.Spreadsheet.Color color5 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)64U };

            leftBorder2.Append(color5);

            RightBorder rightBorder2 = new RightBorder() { Style = BorderStyleValues.Thin };
            DocumentFormat.OpenXml.Spreadsheet.Color color6 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)64U };

            rightBorder2.Append(color6);

            TopBorder topBorder2 = new TopBorder() { Style = BorderStyleValues.Thin };
            DocumentFormat.OpenXml.Spreadsheet.Color color7 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)64U };

            topBorder2.Append(color7);

            BottomBorder bottomBorder2 = new BottomBorder() { Style = BorderStyleValues.Thin };
            DocumentFormat.OpenXml.Spreadsheet.Color color8 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Indexed = (UInt32Value)64U };

            bottomBorder2.Append(color8);
            DiagonalBorder diagonalBorder2 = new DiagonalBorder();

            border2.Append(leftBorder2);
            border2.Append(rightBorder2);
            border2.Append(topBorder2);
            border2.Append(bottomBorder2);
            border2.Append(diagonalBorder2);

            borders1.Append(border1);
            borders1.Append(border2);

            // The single master cell style format that every cell format below derives from
            // through FormatId 0.
            CellStyleFormats cellStyleFormats1 = new CellStyleFormats() { Count = (UInt32Value)1U };
            CellFormat cellFormat1 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U };

            cellStyleFormats1.Append(cellFormat1);

            // StyleIndex map: 0 is plain; 1 is thin border (data cells, CreateEmptyCell, and the
            // hyperlink cell); 2 is bold with border (header rows); 3 is bold 18 pt without border
            // (route title and "POIs" label); 4 is bold 14 pt without border (the second info
            // row). Changing the order here changes the look of every cell that uses an index.
            CellFormats cellFormats1 = new CellFormats() { Count = (UInt32Value)5U };
            CellFormat cellFormat2 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U };
            CellFormat cellFormat3 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)1U, FormatId = (UInt32Value)0U, ApplyBorder = true };
            CellFormat cellFormat4 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)1U, FormatId = (UInt32Value)0U, ApplyFont = true, ApplyBorder = true };
            CellFormat cellFormat5 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)2U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyFont = true, ApplyBorder = false };
            CellFormat cellFormat6 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)3U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyFont = true, ApplyBorder = false };

            cellFormats1.Append(cellFormat2);
            cellFormats1.Append(cellFormat3);
            cellFormats1.Append(cellFormat4);
            cellFormats1.Append(cellFormat5);
            cellFormats1.Append(cellFormat6);

            CellStyles cellStyles1 = new CellStyles() { Count = (UInt32Value)1U };
            // The built-in "Normal" style, tied to master format 0.
            CellStyle cellStyle1 = new CellStyle() { Name = "Normal", FormatId = (UInt32Value)0U, BuiltinId = (UInt32Value)0U };

            cellStyles1.Append(cellStyle1);
            DocumentFormat.OpenXml.Spreadsheet.DifferentialFormats differentialFormats1 = new DocumentFormat.OpenXml.Spreadsheet.DifferentialFormats() { Count = (UInt32Value)0U };
            // No table or differential formats are defined, so these only name the default table
            // and pivot styles.
            TableStyles tableStyles1 = new TableStyles() { Count = (UInt32Value)0U, DefaultTableStyle = "TableStyleMedium2", DefaultPivotStyle = "PivotStyleLight16" };

            StylesheetExtensionList stylesheetExtensionList1 = new StylesheetExtensionList();

            // Extension entries that name default slicer and timeline styles. They are kept in the
            // URI-tagged form that the x14 and x15 namespaces require.
            StylesheetExtension stylesheetExtension1 = new StylesheetExtension() { Uri = "{EB79DEF2-80B8-43e5-95BD-54CBDDF9020C}" };
            stylesheetExtension1.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
            SlicerStyles slicerStyles1 = new SlicerStyles() { DefaultSlicerStyle = "SlicerStyleLight1" };

            stylesheetExtension1.Append(slicerStyles1);

            StylesheetExtension stylesheetExtension2 = new StylesheetExtension() { Uri = "{9260A510-F301-46a8-8635-F512D64BE5F5}" };
            stylesheetExtension2.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            TimelineStyles timelineStyles1 = new TimelineStyles() { DefaultTimelineStyle = "TimeSlicerStyleLight1" };

            stylesheetExtension2.Append(timelineStyles1);

            stylesheetExtensionList1.Append(stylesheetExtension1);
            stylesheetExtensionList1.Append(stylesheetExtension2);

            // Stylesheet children also follow a schema order: fonts, fills, borders, style
            // formats, cell formats, cell styles, differential formats, table styles, extensions.
            stylesheet1.Append(fonts1);
            stylesheet1.Append(fills1);
            stylesheet1.Append(borders1);
            stylesheet1.Append(cellStyleFormats1);
            stylesheet1.Append(cellFormats1);
            stylesheet1.Append(cellStyles1);
            stylesheet1.Append(differentialFormats1);
            stylesheet1.Append(tableStyles1);
            stylesheet1.Append(stylesheetExtensionList1);

            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        /// <summary>
        /// Generate the workbook part with a single default sheet.
        /// </summary>
        public void GenerateWorkbookPartContent(WorkbookPart workbookPart1)
        {
            // A fixed one-sheet workbook named "Sheet1" and bound to relationship "rId1". It is
            // the fixed-name counterpart of the overload at the top of the class.
            Workbook workbook1 = new Workbook();
            Sheets sheets1 = new Sheets();

            DocumentFormat.OpenXml.Spreadsheet.Sheet sheet1 = new DocumentFormat.OpenXml.Spreadsheet.Sheet() { Name = "Sheet1", SheetId = (UInt32Value)1U, Id = "rId1" };

            sheets1.Append(sheet1);
            workbook1.Append(sheets1);

            workbookPart1.Workbook = workbook1;
        }
        #endregion

        #region Data Route

        /// <summary>
        /// Add route and waypoints.
        /// </summary>
        public async Task<SheetData> AddRouteDataToWorksheet(RouteViewModel route)
        {
            // Layout: rows 1–11 are the info block, row 12 is the header, and route points start
            // at row 13 in RoutePoints order. No row or cell carries an explicit index, so
            // position follows append order.
            SheetData sheetData1 = new SheetData();

            // General infos.
            CreateRouteInfos(sheetData1, route);

            // Create Header.
            Row row = CreateRouteHeaderRow(route);
            sheetData1.Append(row);

            // Add all waypoints.
            foreach (var routePoint in route.RoutePoints)
            {
                // Progress is reported before cancellation is checked, so a cancelled run still
                // counts the point it stopped on.
                ProgressInfoManager.Current.IncrementProgress("AddRouteDataToWorksheet");
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    // On cancel the rows built so far are dropped and the caller gets null instead
                    // of a SheetData. Callers must check for null before building a worksheet from
                    // the result.
                    return null;
                }

                // Each row awaits its own address and road lookups, so the whole export takes as
                // long as all the points' lookups added together.
                var tRow = await GenerateRoutePointRow(route, routePoint);
                sheetData1.Append(tRow);
            }

            return sheetData1;
        }

        /// <summary>
        /// Create merged cells.
        /// </summary>
        public void CreateMergedCellsRoute()
        {
            // The eleven ranges span columns A to Q on rows 1–11, the rows CreateRouteInfos
            // writes, so each one-cell info line can spread across the sheet's width.
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A1:Q1") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A2:Q2") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A3:Q3") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A4:Q4") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A5:Q5") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A6:Q6") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A7:Q7") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A8:Q8") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A9:Q9") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A10:Q10") } });
            MergedCellsRoute.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A11:Q11") } });
        }
          
        /// <summary>
        /// Write route meta info's.
        /// </summary>
        public void CreateRouteInfos(SheetData sheetData, RouteViewModel route)
        {
            // Writes exactly eleven rows on every path. Each optional line has an else branch that
            // appends an empty Row instead, so the merged ranges A1:Q1–A11:Q11 and the POI row
            // counter starting at 16 stay valid.
            var row = new Row();
            Cell cell;
            // Row 1 carries no StyleIndex, so it uses format 0 and gets no border.
            cell = CreateNoFormattingCell("Created with: Dorsatia - Version: " + VersionHelper.GetDisplayText());
            row.Append(cell);
            sheetData.Append(row);

            row = new Row();
            // Row 2 uses format 4, the bold 14 pt font. Row 3 is left blank.
            cell = CreateCell("www.routeplanner.example", 4);
            row.Append(cell);
            sheetData.Append(row);

            sheetData.Append(new Row());

            row = new Row();
            // Row 4 is the route title in format 3, the bold 18 pt font.
            cell = CreateCell("Route: " + route.Name, 3);
            row.Append(cell);
            sheetData.Append(row);

            // Row 5 needs both times; if either one is missing the row stays blank. Both times use
            // the "g" pattern of the current culture.
            if (route.Start != null && route.Arrival != null)
            {
                row = new Row();
                cell = CreateNoFormattingCell("Start: " + route.Start.Value.ToString("g") + " - Arrival: " + route.Arrival.Value.ToString("g"));
                row.Append(cell);
                sheetData.Append(row);
            }
            else
            {
                sheetData.Append(new Row());
            }

            row = new Row();
            // Row 6 joins the distance, duration and elevation figures into one string cell. The
            // values are already formatted display text, not numbers.
            var data = "Distance: " + route.RouteMetrics.DistanceDisplayText + " - Duration: " + route.RouteMetrics.DurationDisplayText + " - Elevation (Max): " + route.RouteMetrics.MaxElevationDisplayText +
                       " - Elevation (Up): " + route.RouteMetrics.ElevationDeltaUpDisplayText + " - Elevation (Down): " + route.RouteMetrics.ElevationDeltaDownDisplayText + " - Elevation (Total): " + route.RouteMetrics.ElevationDeltaTotalDisplayText;
            cell = CreateNoFormattingCell(data);
            row.Append(cell);
            sheetData.Append(row);

            row = new Row();
            // Row 7 holds the curve, curviness, difficulty and KAKIMETER figures. Row 8 is blank.
            data = "Curves: " + route.RouteMetrics.CurvesTotalDisplayText + " - Curviness: " + route.RouteMetrics.CurvinessDisplayText + " - Difficuty: " + route.RouteMetrics.DifficultyDisplayText
                 + " - " + string.Format("KAKIMETER: {0}", route.RouteMetrics.KakimeterLevel);
            cell = CreateNoFormattingCell(data);
            row.Append(cell);
            sheetData.Append(row);

            sheetData.Append(new Row());

            // Row 9 is the vehicle line, or blank when the route has no vehicle.
            if (route.HasVehicle)
            {
                row = new Row();
                data = "Vehicle: " + route.Vehicle.DisplayName + " - Brand: " + route.Vehicle.Brand + " - Model: " + route.Vehicle.Model;
                cell = CreateNoFormattingCell(data);
                row.Append(cell);
                sheetData.Append(row);
            }
            else
            {
                sheetData.Append(new Row());
            }

            if (route.HasRoutingProfile)
            {
                // When the avoid text is empty, the whole "Avoids: … - " segment is left out, so
                // no empty label or doubled separator appears. For example, empty avoids gives
                // "Type: X - Optimizations: …".
                var avoids = !string.IsNullOrEmpty(route.RoutingProfile.RoutingAvoidsDisplayText) ? "Avoids: " + route.RoutingProfile.RoutingAvoidsDisplayText + " - " : "";

                row = new Row();
                data = "Routing-Profile: " + route.RoutingProfile.DisplayName + " - " + string.Format("Type: {0} - ", route.RoutingProfile.RoutingType) + avoids +
                       "Optimizations: " + route.RoutingProfile.RoutingOptimizationsDisplayText + " - Preference: " + route.RoutingProfile.RoutingPreferenceDisplayText;
                cell = CreateNoFormattingCell(data);
                row.Append(cell);
                sheetData.Append(row);
            }
            else
            {
                sheetData.Append(new Row());
            }
            // Row 11 is a spacer and completes the eleven-row block.
            sheetData.Append(new Row());
        }

        #endregion

        #region Data POIs

        /// <summary>
        /// Add POI data's to worksheet.
        /// </summary>
        public async Task<SheetData> AddPOIDataToWorksheet(WorksheetPart worksheetPart, RouteViewModel route, List<PoiViewModel> pois)
        {
            // The finished sheet has the 11 info rows, 3 POI label rows, a header in row 15, and
            // then one row per POI from row 16.
            SheetData sheetData1 = new SheetData();

            // Distances are recomputed on every POI before the list is sorted and any row is
            // built. This changes the caller's view models in place.
            pois.ForEach(p => p.UpdateDistanceToRoute(route));

            // General infos.
            CreateRouteInfos(sheetData1, route);
            // Appends rows 12–14 after the route block.
            CreatePOIInfos(sheetData1, pois);

            // Create Header.
            Row row = CreatePOIHeaderRow(route, pois);
            sheetData1.Append(row);

            // Rows.
            int rowId = 16;
            // Ascending distance from the start. OrderBy is stable, so POIs at equal distance keep
            // their list order.
            foreach (var poi in pois.OrderBy(p => p.DistanceToTrackOrRouteStart))
            {
                ProgressInfoManager.Current.IncrementProgress("AddPOIDataToWorksheet");
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    // Same cancel contract as the route sheet: partial rows are dropped and the
                    // caller gets null.
                    return null;
                }

                // Passes the current row number, then advances it, so it stays in step with the
                // row being appended.
                var tRow = await GeneratePOIRow(worksheetPart, rowId++, route, poi);
                sheetData1.Append(tRow);
            }

            return sheetData1;
        }

        /// <summary>
        /// Create merged cells.
        /// </summary>
        public void CreateMergedCellsPOIs()
        {
            // The same eleven A–Q ranges as the route sheet, because the POI sheet starts with the
            // same CreateRouteInfos block.
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A1:Q1") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A2:Q2") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A3:Q3") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A4:Q4") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A5:Q5") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A6:Q6") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A7:Q7") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A8:Q8") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A9:Q9") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A10:Q10") } });
            MergedCellsPOIs.Append(new MergeCell[] { new MergeCell() { Reference = new StringValue("A11:Q11") } });
        }

        /// <summary>
        ///  Write POI meta info's.
        /// </summary>
        public void CreatePOIInfos(SheetData sheetData, List<PoiViewModel> pois)
        {
            // Rows 12–14: a spacer, the "POIs" label in format 3, and another spacer.
            sheetData.Append(new Row());

            var row = new Row();
            var cell = CreateCell("POIs", 3);
            row.Append(cell);
            sheetData.Append(row);

            sheetData.Append(new Row());
        }

        #endregion

        #region Row

         /// <summary>
        /// Create header row for routes & waypoints.
        /// </summary>
        public Row CreateRouteHeaderRow(RouteViewModel route)
        {
           // Fifteen fixed columns, A to O, all in header format 2. Optional columns follow in the
           // order Vehicle, the four profile columns, then Warnings.
           var row = new Row();
            var cell = CreateCell("Number", 2);
            row.Append(cell);
            cell = CreateCell("Name", 2);
            row.Append(cell); 
            cell = CreateCell("Start", 2);
            row.Append(cell);
            cell = CreateCell("End", 2);
            row.Append(cell);
            cell = CreateCell("Distance/km", 2);
            row.Append(cell);
            cell = CreateCell("Delta/km", 2);
            row.Append(cell);
            cell = CreateCell("Driving Time/min", 2);
            row.Append(cell);
            cell = CreateCell("Pause/min", 2);
            row.Append(cell);
            cell = CreateCell("Duration/min", 2);
            row.Append(cell);
            cell = CreateCell("Latitude", 2);
            row.Append(cell);
            cell = CreateCell("Longitude", 2);
            row.Append(cell);
            cell = CreateCell("Elevation/m", 2);
            row.Append(cell);
            cell = CreateCell("Address", 2);
            row.Append(cell);
            cell = CreateCell("Road Name", 2);
            row.Append(cell);
            cell = CreateCell("Speed Limit/kmh", 2);
            row.Append(cell);
            // GenerateRoutePointRow tests the same conditions, so every data row gets a cell for
            // each optional header. If any condition changes, both methods must change together.
            if (route.RoutePoints.Any(p => p.Vehicle != null))
            {
                cell = CreateCell("Vehicle", 2);
                row.Append(cell);
            }
            if (route.RoutePoints.Any(p => p.RoutingProfile != null))
            {
                cell = CreateCell("Profile", 2);
                row.Append(cell);
                cell = CreateCell("Driving-Speed", 2);
                row.Append(cell);
                cell = CreateCell("Avoids", 2);
                row.Append(cell);
                cell = CreateCell("Optimizations", 2);
                row.Append(cell);
            }
            // Added only when the route reports warnings; each point row then carries a matching
            // cell, empty if that point has none.
            if (route.HasWarnings)
            {
                cell = CreateCell("Warnings", 2);
                row.Append(cell);
            }
            return row;
        }

        /// <summary>
        /// Write route point row.
        /// </summary>
        public async Task<Row> GenerateRoutePointRow(RouteViewModel route, EditGpxRoutePointViewModel routePoint)
        {
            // Every branch appends the same number of cells, filling gaps with empty bordered
            // cells, so values stay under their headers. Only three conditions change the column
            // count: any point with a vehicle, any point with a profile, and route warnings.
            var tRow = new Row();

            Cell cell;
            cell = CreateCell(routePoint.Number);
            tRow.Append(cell);

            cell = CreateCell(routePoint.Name);
            tRow.Append(cell);

            // A missing start or end time becomes an empty string-typed cell, so the column is
            // kept.
            if (routePoint.Start != null)
            {
                cell = CreateCell(routePoint.Start);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }

            if (routePoint.End != null)
            {
                cell = CreateCell(routePoint.End);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }

            cell = CreateCell(routePoint.DistanceFromStart, 2);
            tRow.Append(cell);

            // The four timing columns (Delta, Driving Time, Pause, Duration) are written together.
            // A point without a calculated route gets four empty number cells instead.
            if (routePoint.HasCalculatedRoute)
            {
                cell = CreateCell(routePoint.CurrentCalculatedRoute.TotalDistance, 2);
                tRow.Append(cell);
                // A missing duration counts as 0 minutes; for example, 1 h 30 m gives 90.
                double dDriversTimeMinutes = (routePoint.CurrentCalculatedRoute.Duration != null ? routePoint.CurrentCalculatedRoute.Duration.Value.TotalMinutes : 0);
                cell = CreateCell(dDriversTimeMinutes, 2);
                tRow.Append(cell);

                double dPauseMinutes = (routePoint.HasPause ? routePoint.PauseViewModel.DurationInMinutes.Value : 0);
                // The Pause cell keeps only the whole minutes, while the Duration sum below uses
                // the unrounded value. For example, a 12.5-minute pause shows 12 in Pause, and 30
                // + 12.5 = 42.5 in Duration.
                cell = CreateCell((int)dPauseMinutes);
                tRow.Append(cell);

                cell = CreateCell(dDriversTimeMinutes + dPauseMinutes, 2);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                tRow.Append(cell);
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                tRow.Append(cell);
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                tRow.Append(cell);
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                tRow.Append(cell);
            }

            // Seven decimals for latitude and longitude, so coordinates are not cut to the default
            // two.
            cell = CreateCell(routePoint.Location.Latitude, 7);
            tRow.Append(cell);

            cell = CreateCell(routePoint.Location.Longitude, 7);
            tRow.Append(cell);

            if (routePoint.Elevation != null)
            {
                cell = CreateCell(routePoint.Elevation, 2);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                tRow.Append(cell);
            }

            // The ?. check treats both a null result and a result without FormattedAddress as no
            // address, which gives an empty cell.
            var address = await wayPointResolver.TryFindAddressAsync(routePoint.Location.Latitude, routePoint.Location.Longitude);
            if (address?.FormattedAddress != null)
            {
                cell = CreateCell(address.FormattedAddress);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }

            // Road name and speed limit come from one snap lookup. With no result, both columns
            // still get an empty cell.
            var snapPoint = await WayPointResolver.SnapPointToRoadAsync(routePoint.Location);
            if (snapPoint != null)
            {
                cell = CreateCell(snapPoint.Name);
                tRow.Append(cell);

                cell = CreateCell(snapPoint.SpeedLimit, 2);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);

                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }

            // Nested check: the outer test decides whether the column exists at all, the inner
            // test whether this point fills it.
            if (route.RoutePoints.Any(p => p.Vehicle != null))
            {
                if (routePoint.Vehicle != null)
                {
                    cell = CreateCell(routePoint.Vehicle.DisplayName);
                    tRow.Append(cell);
                }
                else
                {
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                }
            }
            if (route.RoutePoints.Any(p => p.RoutingProfile != null))
            {
                if (routePoint.RoutingProfile != null)
                {
                    cell = CreateCell(routePoint.RoutingProfile.DisplayName);
                    tRow.Append(cell);
                    cell = CreateCell(routePoint.RoutingProfile.RoutingAverageDrivingSpeedDisplayText);
                    tRow.Append(cell);
                    cell = CreateCell(routePoint.RoutingProfile.RoutingAvoidsDisplayText);
                    tRow.Append(cell);
                    cell = CreateCell(routePoint.RoutingProfile.RoutingOptimizationsDisplayText);
                    tRow.Append(cell);
                }
                else
                {
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                }
            }
            // The warning text of the point goes into one cell, joined by GetWarningsDisplayText.
            if (route.HasWarnings)
            {
                if (routePoint.HasWarnings)
                {
                    cell = CreateCell(GetWarningsDisplayText(routePoint));
                    tRow.Append(cell);
                }
                else
                {
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                }
            }
            return tRow;
        }

        /// <summary>
        /// Create header row for POIs.
        /// </summary>
        public Row CreatePOIHeaderRow(RouteViewModel route, List<PoiViewModel> pois)
        {
            var row = new Row();
            var cell = CreateCell("Distance Start/km", 2);
            row.Append(cell);
            cell = CreateCell("Distance Point/km", 2);
            row.Append(cell);
            cell = CreateCell("Distance Route/km", 2);
            row.Append(cell);
            cell = CreateCell("Name", 2);
            row.Append(cell); 
            cell = CreateCell("Type", 2);
            row.Append(cell);
            cell = CreateCell("Category", 2);
            row.Append(cell);
            cell = CreateCell("Phone", 2);
            row.Append(cell);
            cell = CreateCell("Address", 2);
            row.Append(cell);
            cell = CreateCell("Latitude", 2);
            row.Append(cell);
            cell = CreateCell("Longitude", 2);
            row.Append(cell);
            cell = CreateCell("Elevation/m", 2);
            row.Append(cell);
            cell = CreateCell("Description", 2);
            row.Append(cell);
            cell = CreateCell("Comment", 2);
            row.Append(cell);
            cell = CreateCell("WebSite", 2);
            row.Append(cell);
            cell = CreateCell("Pause/min", 2);
            row.Append(cell);
            return row;
        }

        /// <summary>
        /// Text of maxLength or less, and null or empty text, comes back unchanged. Longer text
        /// keeps its first maxLength characters plus "...". For example, a 40-character address
        /// with maxLength 32 becomes 35 characters.
        /// </summary>
        internal static string Shorten(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Doubles each quote so the text can sit inside a string literal in a spreadsheet formula:
        /// a"b becomes a""b. Null or empty text is returned as is.
        /// </summary>
        internal static string EscapeFormulaText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text.Replace("\"", "\"\"");
            }
            return text;
        }

        /// <summary>
        /// Write POI row.
        /// </summary>
        public async Task<Row> GeneratePOIRow(WorksheetPart worksheetPart, int rowId, RouteViewModel route, PoiViewModel poi)
        {
            // Writes fifteen cells in the header's order A–O. The website cell must stay
            // fourteenth (column N), because its reference is built from that letter.
            var tRow = new Row();

            Cell cell;
            cell = CreateCell(poi.DistanceToTrackOrRouteStart, 2);
            tRow.Append(cell);
            cell = CreateCell(poi.DistanceToPrecedingRoutePoint, 2);
            tRow.Append(cell);
            cell = CreateCell(poi.DistanceToRoute, 2);
            tRow.Append(cell);
            cell = CreateCell(poi.Name);
            tRow.Append(cell);
            cell = CreateCell(poi.Type);
            tRow.Append(cell);
            cell = CreateCell(poi.Category);
            tRow.Append(cell);
            // Forced to string, because the type inference in the one-argument overload would mark
            // an all-digit phone number as a number cell.
            cell = CreateCell(poi.Phone, DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
            tRow.Append(cell);
            cell = CreateCell(poi.Address);
            tRow.Append(cell);
            cell = CreateCell(poi.Location.Latitude, 7);
            tRow.Append(cell);
            cell = CreateCell(poi.Location.Longitude, 7);
            tRow.Append(cell);
            // A missing elevation is fetched and written back onto the POI, so a later export
            // reuses it instead of fetching it again.
            if (poi.Elevation == null)
            {
                poi.Elevation = await ElevationResolver.GetElevationDataAsync(poi.Location.Latitude, poi.Location.Longitude);
            }
            cell = CreateCell(poi.Elevation, 2);
            tRow.Append(cell);
            cell = CreateCell(poi.Description);
            tRow.Append(cell);
            cell = CreateCell(poi.Comment);
            tRow.Append(cell);

            if (poi.HasWebSite)
            {
                // Approach: limit text to 32 chars short. Generate a linke with name short
                try
                {
                    // This cell alone carries an explicit reference, N plus the row number from
                    // AddPOIDataToWorksheet. For example, the first POI gets N16.
                    Cell refCell = new Cell()
                    {
                        CellReference = String.Format("N{0}", rowId),
                        StyleIndex = 1,
                        DataType = CellValues.InlineString
                    };
                    CellValue cellValue = new CellValue();
                    CellFormula cellFormula = new CellFormula();
                    // The label is shortened before it is escaped, so a doubled quote can't be
                    // split by the cut. The spreadsheet application computes the shown link text
                    // from the formula.
                    cellFormula.Text = $"HYPERLINK(\"{EscapeFormulaText(poi.WebSite)}\", \"{EscapeFormulaText(Shorten(poi.WebSite, 32))}\")";
                    cellFormula.Space = SpaceProcessingModeValues.Preserve;
                    // The schema puts a cell's formula before its value, so they are appended in
                    // that order. The value is left empty and is filled when the formula is
                    // calculated.
                    refCell.Append(cellFormula);
                    refCell.Append(cellValue);

                    tRow.Append(refCell);
                }
                catch (Exception ex)
                {
                    // Any failure while building the link is logged, and an empty cell takes its
                    // place, so the Pause column stays in column O.
                    System.Diagnostics.Trace.WriteLine(string.Format("XlsXHelper.GeneratePOIRow failed: {0}", ex), "Error");
                    cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    tRow.Append(cell);
                }
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }
            // Stop
            var routePoint = RoutePointHelper.TryGetFirstMatchingRoutePoint(poi.Location, route.RoutePoints.ToList());
            if (routePoint != null && routePoint.HasPause)
            {
                cell = CreateCell(routePoint.PauseViewModel.DurationInMinutes);
                tRow.Append(cell);
            }
            else
            {
                cell = CreateEmptyCell(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                tRow.Append(cell);
            }

            return tRow;
        }

        #endregion

        #region Cells

        /// <summary>
        /// Get cell from worksheet part.
        /// </summary>
        private Cell GetCellInWorksheet(string columnName, uint rowIndex, WorksheetPart worksheetPart)
        {
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex.ToString();

            Row row;
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
            {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else
            {
                row = new Row() { RowIndex = (UInt32Value)rowIndex };
                sheetData.Append(row);
            }

            // If the cell you need already exists, return it.
            // If there is not a cell with the specified column name, insert one.  
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == columnName + rowIndex.ToString()).Count() > 0)
            {
                return row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }
            else
            {
                // Cells must be in sequential order according to CellReference. Determine where to insert the new cell.
                Cell refCell = null;
                foreach (Cell cell in row.Elements<Cell>())
                {
                    if (string.Compare(cell.CellReference.Value, cellReference, true) > 0)
                    {
                        refCell = cell;
                        break;
                    }
                }

                Cell newCell = new Cell() { CellReference = cellReference };
                row.InsertBefore(newCell, refCell);

                worksheet.Save();
                return newCell;
            }
        }

        private string GetColumnName(int columnNumber)
        {
            StringBuilder builder = new StringBuilder();
            int index = 0;
            for (int i = (int)(Math.Log(25 * (columnNumber + 1)) / Math.Log(26)) - 1; i >= 0; i--)
            {
                index = (int)((Math.Pow(26, i + 1) - 1) / 25 - 1);
                if (columnNumber > index)
                {
                    builder.Append(Convert.ToChar((int)(((columnNumber - index - 1) / Math.Pow(26, i) % 26) + 65)));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Leave warnings cell text empty if route point has no warnings
        /// </summary>
        private string GetWarningsDisplayText(EditGpxRoutePointViewModel routePoint)
        {
            // Returns an empty string for a null point or one without warnings, so callers get
            // text and not null.
            if (routePoint == null || !routePoint.HasWarnings)
            {
                return string.Empty;
            }

            var buffer = new StringBuilder();
            // Adds ", " after each warning that the IsLast extension does not report as last. For
            // example, warnings "A" and "B" give "A, B".
            foreach (var warning in routePoint.Warnings)
            {
                buffer.Append(warning.Text);
                if (!routePoint.Warnings.IsLast(warning))
                {
                    buffer.Append(", ");
                }
            }
            return buffer.ToString();
        }
        /// <summary>
        /// A bordered blank that keeps a column's grid line and declared type where a row has no
        /// value.
        /// </summary>
        public Cell CreateEmptyCell(DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues> style)
        {
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = style;
            cell.CellValue = new CellValue();
            return cell;
        }

        /// <summary>
        /// Format 1 with the data type inferred from the text, so "42" becomes a number cell and
        /// "Main St" a string cell.
        /// </summary>
        public Cell CreateCell(string text)
        {
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = ResolveCellDataTypeOnValue(text);
            cell.CellValue = new CellValue(text);
            return cell;
        }

        /// <summary>
        /// Create cell with custom type.
        /// </summary>
        public Cell CreateCell(string text, DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues> dataType)
        {
            // Format 1 with the caller's data type, which overrides inference for text such as
            // phone numbers.
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = dataType;
            cell.CellValue = new CellValue(text);
            return cell;
        }

        /// <summary>
        /// Create cell with DateTime.
        /// </summary>
        public Cell CreateCell(DateTime dateTime)
        {
            // The date is stored as text in the current culture's "g" pattern, not as a
            // spreadsheet date serial, so it cannot be sorted or calculated on as a date.
            Cell cell = new Cell();
            cell.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
            cell.StyleIndex = 1;

            CellValue cellValue = new CellValue(dateTime.ToString("g"));
            cell.Append(cellValue);
            return cell;
        }
        /// <summary>
        /// Create cell with DateTime.
        /// </summary>
        public Cell CreateCell(DateTime? dateTime)
        {
            // A null date gives a bordered string cell with an empty value, instead of the text of
            // a default date.
            Cell cell = new Cell();
            cell.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
            cell.StyleIndex = 1;

            if (dateTime != null)
            {
                CellValue cellValue = new CellValue(dateTime.Value.ToString("g"));
                cell.Append(cellValue);
            }
            else
            {
                cell.Append(new CellValue());
            }
            return cell;
        }

        /// <summary>
        /// Create new cell for time span information.
        /// </summary>
        public Cell CreateCell(TimeSpan? timeSpan)
        {
            // Stores total minutes rounded to two places; 90 seconds gives 1.5. A null span gives
            // 0, not an empty cell.
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = CellValues.Number;

            cell.CellValue = new CellValue(timeSpan != null ? Math.Round(timeSpan.Value.TotalMinutes, 2) : 0);
            return cell;
        }

        /// <summary>
        /// Create cell for int values.
        /// </summary>
        public Cell CreateCell(int value)
        {
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = CellValues.Number;
            cell.CellValue = new CellValue(value);
            return cell;
        }
        /// <summary>
        /// Create cell for int values.
        /// </summary>
        public Cell CreateCell(int? value)
        {
            // A null value is written as 0, so a missing number and a real zero look the same in
            // the sheet.
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = CellValues.Number;
            cell.CellValue = new CellValue(value != null ? value.Value : 0);
            return cell;
        }

        /// <summary>
        /// Create cell for double values.
        /// </summary>
        public Cell CreateCell(double value, int numberOfDigits = 2)
        {
            // Rounds with Math.Round's default midpoint rule before storing. For example, 12.3456
            // with 2 digits gives 12.35, and coordinates pass 7 to keep precision.
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = CellValues.Number;
            cell.CellValue = new CellValue(Math.Round(value, numberOfDigits));
            return cell;
        }
        /// <summary>
        /// Create cell for double values.
        /// </summary>
        public Cell CreateCell(double? value, int numberOfDigits = 2)
        {
            // A null value is written as 0 rounded to the given digits, not left blank.
            Cell cell = new Cell();
            cell.StyleIndex = 1;
            cell.DataType = CellValues.Number;
            cell.CellValue = new CellValue(Math.Round(value != null ? value.Value : 0.0, numberOfDigits));
            return cell;
        }

        /// <summary>
        /// Lets headers and title rows pick any format index from the stylesheet, for example 2 for
        /// headers. The data type is still inferred from the text.
        /// </summary>
        public Cell CreateCell(string text, UInt32 styleIndex)
        {
            Cell cell = new Cell();
            cell.StyleIndex = styleIndex;
            cell.DataType = ResolveCellDataTypeOnValue(text);
            cell.CellValue = new CellValue(text);
            return cell;
        }

        public Cell CreateNoFormattingCell(string text)
        {
            // Has no StyleIndex, so format 0 applies: no border, regular font. It is used for the
            // long info lines in the merged rows.
            Cell cell = new Cell();
            cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
            cell.CellValue = new CellValue(text);
            return cell;
        }

        /// <summary>
        /// Text that parses as an int or a double under the current culture becomes Number.
        /// Anything else, null included, becomes String. For example, "250" and "1.5" give Number,
        /// "A12" gives String.
        /// </summary>
        public EnumValue<CellValues> ResolveCellDataTypeOnValue(string text)
        {
            int intVal;
            double doubleVal;
            if (int.TryParse(text, out intVal) || double.TryParse(text, out doubleVal))
            {
                return CellValues.Number;
            }
            return CellValues.String;
        }

        #endregion
    }
}
