/*
 * Builds an .xlsx workbook for a route, with one sheet of route points and one of points of
 * interest, then opens it in Excel or lets the user save a copy. CreateXlsXFromRouteViewModel
 * drives the flow: an XlsXWriter fills sheet data and merged-cell ranges, this class wires them
 * into workbook parts, and the two private helpers add fixed column widths last. A shared progress
 * window is opened before writing and closed on every exit. The registry properties decide between
 * launching Excel and showing a save dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class XlsXHelper
    {
        /// <summary>
        /// Maps a uint format id to a .NET custom date/time pattern; several ids share one pattern,
        /// e.g. 34, 52, 53, 55, 56 and 170 all give yyyy-MM-dd. It is an instance field, so each
        /// XlsXHelper gets its own copy, while every other member here is static.
        /// </summary>
        public readonly Dictionary<uint, string> DateFormatDictionary = new Dictionary<uint, string>
        {
            {14, "dd/MM/yyyy"},
            {15, "d-MMM-yy"},
            {16, "d-MMM"},
            {17, "MMM-yy"},
            {18, "h:mm AM/PM"},
            {19, "h:mm:ss AM/PM"},
            {20, "h:mm"},
            {21, "h:mm:ss"},
            {22, "M/d/yy h:mm"},
            {30, "M/d/yy"},
            {34, "yyyy-MM-dd"},
            {45, "mm:ss"},
            {46, "[h]:mm:ss"},
            {47, "mmss.0"},
            {51, "MM-dd"},
            {52, "yyyy-MM-dd"},
            {53, "yyyy-MM-dd"},
            {55, "yyyy-MM-dd"},
            {56, "yyyy-MM-dd"},
            {58, "MM-dd"},
            {165, "M/d/yy"},
            {166, "dd MMMM yyyy"},
            {167, "dd/MM/yyyy"},
            {168, "dd/MM/yy"},
            {169, "d.M.yy"},
            {170, "yyyy-MM-dd"},
            {171, "dd MMMM yyyy"},
            {172, "d MMMM yyyy"},
            {173, "M/d"},
            {174, "M/d/yy"},
            {175, "MM/dd/yy"},
            {176, "d-MMM"},
            {177, "d-MMM-yy"},
            {178, "dd-MMM-yy"},
            {179, "MMM-yy"},
            {180, "MMMM-yy"},
            {181, "MMMM d, yyyy"},
            {182, "M/d/yy hh:mm t"},
            {183, "M/d/y HH:mm"},
            {184, "MMM"},
            {185, "MMM-dd"},
            {186, "M/d/yyyy"},
            {187, "d-MMM-yyyy"}
        };

        /// <summary>
        /// Reads the registry on every access, so each call reflects the current machine state.
        /// </summary>
        public static bool IsMicrosoftExcelInstalled
        {
            get
            {
                // OpenSubKey returns null when the key is absent, so a non-null key is enough to
                // count Excel as registered; the using disposes the handle either way.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("Excel.Application"))
                {
                    if (key != null)
                    {
                        return true;
                    }
                }

                // Fallback for a ProgId registered under the packaged COM index rather than
                // directly under the classes root; true if either key exists.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"PackagedCom\ProgIdIndex\Excel.Application"))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// Looks only under the 16.0 Office key and returns the full path to excel.exe, or null
        /// when the key, the folder or the file is missing.
        /// </summary>
        public static string ExcelInstallPath
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\Excel\InstallRoot"))
                {
                    if (key != null)
                    {
                        // A missing Path value yields null, and Directory.Exists(null) is false,
                        // so that case falls through to null; a non-string value would make the
                        // cast throw.
                        string value = (string)key.GetValue("Path");
                        if (Directory.Exists(value))
                        {
                            string pathFile = Path.Combine(value, "excel.exe");
                            if (File.Exists(pathFile))
                            {
                                return pathFile;
                            }
                        }
                    }
                }

                return null;
            }
        }

        public static async Task<string> CreateXlsXFromRouteViewModel(RouteViewModel route, BitmapSource screenShot, List<PoiViewModel> pois = null)
        {
           // Nothing to export: returns null before any file is touched or the progress window is
           // opened.
           if (route == null || route.RoutePoints.Count == 0)
            {
                return null;
            }

            try
            {
                string dxlsFilename = CachedFileHelper.GetDocXPath(route.FilenameXLSX);

                // Removes any earlier export at the cached path so the new workbook starts from an
                // empty file.
                if (File.Exists(dxlsFilename))
                {
                    File.Delete(dxlsFilename);
                }

                int total = route.RoutePoints.Count + pois?.Count ?? 0;
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, total, 0, $"{Properties.Resources.Progress_CreatingDocument}...");

                // Makes sure the route's metrics exist before the writer reads the route.
                if (!route.HasRouteMetrics)
                {
                    await RouteHelper.CalculateRouteMetricsAsync(route, true);
                }

                string routingUnit = Settings.Default.RoutingUnit;

                using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Create(dxlsFilename, SpreadsheetDocumentType.Workbook))
                {
                    XlsXWriter xlsXWriter = new XlsXWriter();
                    SheetData sheetData = await xlsXWriter.AddRouteDataToWorksheet(route);
                    // The writer keeps the merged-cell element in MergedCellsRoute, which is
                    // inserted into the worksheet further down.
                    xlsXWriter.CreateMergedCellsRoute();

                    // Returning inside the using disposes the document, and the finally block
                    // still closes the progress window.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }

                    WorkbookPart workbookPart = spreadSheet.AddWorkbookPart();
                    // Fills the workbook part itself; the Sheets lookup below relies on the
                    // Workbook created by this call.
                    xlsXWriter.GenerateWorksheetPartContent("Route", workbookPart, 1);
                    // The relationship ids rId1 and rId3 are fixed here, while the POI sheet's
                    // part gets an id assigned by the SDK that is read back with GetIdOfPart.
                    WorkbookStylesPart workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>("rId3");
                    xlsXWriter.GenerateWorkbookStylesPartContent(workbookStylesPart);

                    WorksheetPart worksheetPartRoute = workbookPart.AddNewPart<WorksheetPart>("rId1");
                    xlsXWriter.GenerateWorksheetPartContent(worksheetPartRoute, sheetData);
                    Worksheet workSheetRoute = worksheetPartRoute.Worksheet;
                    // The spreadsheet schema orders mergeCells after sheetData, so the merged
                    // ranges go directly after the SheetData element.
                    workSheetRoute.InsertAfter(xlsXWriter.MergedCellsRoute, workSheetRoute.Elements<SheetData>().First());
                    // Runs after the worksheet content exists, because the Columns element has to
                    // be placed before SheetData.
                    SetRoutePointsColumnWidth(worksheetPartRoute);

                    WorksheetPart worksheetPartPOIs = spreadSheet.WorkbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetDataPOIs = await xlsXWriter.AddPOIDataToWorksheet(worksheetPartPOIs, route, pois);
                    xlsXWriter.CreateMergedCellsPOIs();

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Unlike the route sheet, the POI worksheet is built directly from its sheet
                    // data.
                    worksheetPartPOIs.Worksheet = new Worksheet(sheetDataPOIs);

                    Sheets sheets = spreadSheet.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                    string relationshipIdPages = spreadSheet.WorkbookPart.GetIdOfPart(worksheetPartPOIs);

                    // Next free sheet id: with the route sheet at id 1, Max() + 1 gives 2; an
                    // empty Sheets list keeps 1.
                    uint sheetIdPages = 1;
                    if (sheets.Elements<Sheet>().Count() > 0)
                    {
                        sheetIdPages = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }

                    Worksheet worksheetPages = worksheetPartPOIs.Worksheet;
                    worksheetPages.InsertAfter(xlsXWriter.MergedCellsPOIs, worksheetPages.Elements<SheetData>().First());

                    Sheet sheetPages = new Sheet()
                    {
                        Id = relationshipIdPages,
                        SheetId = sheetIdPages,
                        Name = "Points-of-Interest",
                    };

                    // Appending the Sheet entry is what makes the POI worksheet appear as a tab;
                    // the part alone is not listed.
                    sheets.Append(sheetPages);

                    SetPOIsColumnWidth(worksheetPartPOIs);

                    // Saved before the using block disposes the package, so the file is complete
                    // before Excel or the copy step reads it.
                    spreadSheet.Save();
                }

                // Closed before launching Excel or showing the dialog so the progress window is
                // not left over them; the finally closes it again on every path.
                ProgressInfoManager.Current.Close();

                if (IsMicrosoftExcelInstalled && File.Exists(ExcelInstallPath))
                {
                    // The path is wrapped in quotes so a folder with spaces reaches Excel as one
                    // argument.
                    Process.Start(ExcelInstallPath, $"\"{dxlsFilename}\"");
                }
                else
                {
                    // Without Excel, the user picks where to keep a copy; FileName starts as the
                    // full cached path and the folder from the last save is reused.
                    SaveFileDialog dlg = new SaveFileDialog
                    {
                        Title = "Save Excel-Sheet",
                        Filter = "Excel;*.xlsx|All files;*.*",
                        DefaultExt = "xlsx",
                        FileName = dxlsFilename,
                        CheckPathExists = true,
                        InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastXlsXFolder),
                    };

                    // The dialog result is a nullable bool, so only an explicit true saves; false
                    // or null skip the copy.
                    if (CommonDialogHelper.ShowDialog(dlg) == true)
                    {
                        Settings.Default.LastXlsXFolder = System.IO.Path.GetDirectoryName(dlg.FileName);
                        Settings.Default.Save();
                        // Overwrites an existing file at the chosen path; the cached workbook
                        // stays where it is.
                        File.Copy(dxlsFilename, dlg.FileName, true);
                    }
                }

                // The cached path is returned even when the user cancelled the save dialog.
                return dxlsFilename;
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers see only the null return below.
                Trace.WriteLine($"Creating the docx failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }

            return null;
        }

        /// <summary>
        /// Appends 20 Column entries, one per column from 1 to 20, each with its own width in
        /// character units.
        /// </summary>
        private static void SetRoutePointsColumnWidth(WorksheetPart worksheetPartRoute)
        {
            Columns columns = worksheetPartRoute.Worksheet.GetFirstChild<Columns>();
            bool needToInsert = false;

            // A new Columns element is only created and inserted when the worksheet has none; an
            // existing one just receives the appended entries.
            if (columns == null)
            {
                //define the columns
                columns = new Columns();
                needToInsert = true;
            }

            uint columnIndex = 1;
            // Both counters start at 1 and advance together, so every entry has Min equal to Max
            // and covers exactly one column, e.g. the second entry is column 2 with width 20.
            uint columnIndex1 = 1;
            // CustomWidth must be set for the Width value to be treated as a chosen width.
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 9, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 11, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 12, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 9, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 9, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 11, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 30, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 15, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 15, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });

            if (needToInsert)
            {
                SheetData sheetData = worksheetPartRoute.Worksheet.GetFirstChild<SheetData>();
                // Columns must precede SheetData in the worksheet, so it is inserted before it
                // rather than appended.
                worksheetPartRoute.Worksheet.InsertBefore(columns, sheetData);
            }
        }

        /// <summary>
        /// Same scheme as the route sheet but for 15 POI columns, 1 to 15, with their own widths.
        /// </summary>
        private static void SetPOIsColumnWidth(WorksheetPart worksheetPartPOIs)
        {
            Columns columns = worksheetPartPOIs.Worksheet.GetFirstChild<Columns>();
            bool needToInsert = false;

            if (columns == null)
            {
                //define the columns
                columns = new Columns();
                needToInsert = true;
            }

            // Min and Max advance in step, so the fourth entry, for instance, is column 4 alone
            // with width 20.
            uint columnIndex = 1;
            uint columnIndex1 = 1;
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 17, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 17, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 17, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 12, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 20, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 9, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 9, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 11, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 30, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 30, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 33, CustomWidth = true });
            columns.Append(new Column { Min = columnIndex++, Max = columnIndex1++, Width = 10, CustomWidth = true });

            if (needToInsert)
            {
                SheetData sheetData = worksheetPartPOIs.Worksheet.GetFirstChild<SheetData>();
                // Placed before SheetData to keep the schema order that the worksheet requires.
                worksheetPartPOIs.Worksheet.InsertBefore(columns, sheetData);
            }
        }
    }
}
