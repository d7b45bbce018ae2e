/*
 * Combines the rows of every worksheet tagged FLC into the one worksheet tagged FLT, starting at
 * row 8. MergeFLCToFLT, called directly or through Merge, finds the sheets and erases old markers
 * and contents in B:AI. Then, for each source, it writes a sheet-name marker row with
 * InsertMarker, reads the rows with GetSourceData and writes them below the marker with CopyData.
 * Each step returns the next free row, and the loop carries that row forward so markers and data
 * stack without gaps. Screen updating and calculation are switched off during the copy, and the
 * last run's sheet, sources and counts are kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    /// <summary>
    /// Gộp nhiều sheet FL/SC vào một sheet FLT.
    /// </summary>
    public class MergeFlScService
    {
        // Field state
        private Excel.Worksheet? _lastDestSheet;
        /// <summary>
        /// These fields record the outcome of the last MergeFLCToFLT run that reached the end of
        /// its copy loop. They are set only after the loop, so an exception leaves the previous
        /// values in place.
        /// </summary>
        private List<Excel.Worksheet>? _lastSourceSheets;
        private int _lastSheetCount = 0;
        private int _lastRowCount = 0;

        private void ShowProgress(string msg)
        {
            // Status bar errors are swallowed, so progress text cannot stop a merge.
            try { Globals.ThisAddIn.Application.StatusBar = msg; } catch { }
        }

        private void ClearProgress()
        {
            // Setting StatusBar to false hands the status bar back to Excel's own text.
            try { Globals.ThisAddIn.Application.StatusBar = false; } catch { }
        }

        /// <summary>
        /// Unmerges and unstyles the sheet-name markers in B:C of rows 8 to lastRow, the same rows
        /// that MergeFLCToFLT clears in B:AI. It does this before the clear, so stale markers do not
        /// carry their merge, highlight or size into the new layout.
        /// </summary>
        public void ClearOldMarkers(Excel.Worksheet wsDest, int lastRow = 800)
        {
            if (wsDest == null) return;
            // Only B:C pairs that are merged are treated as markers; unmerged cells keep their
            // formatting.
            for (int r = 8; r <= lastRow; r++)
            {
                try
                {
                    Excel.Range merge = wsDest.Range[wsDest.Cells[r, 2], wsDest.Cells[r, 3]];
                    if (merge.MergeCells is true)
                    {
                        try { merge.UnMerge(); } catch { }
                        for (int c = 2; c <= 3; c++)
                        {
                            try
                            {
                                var cell = wsDest.Cells[r, c];
                                cell.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
                                cell.Font.ColorIndex = Excel.XlColorIndex.xlColorIndexAutomatic;
                                cell.Font.Bold = false;
                                // Column D is neither marker nor data: its size is the sheet's own.
                                cell.Font.Size = wsDest.Cells[r, 4].Font.Size;
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }

        // Return type List<object[]> matches usage in MergeFLCToFLT (copies columns per row)
        public List<object[]> GetSourceData(Excel.Worksheet wsSrc)
        {
            // Returns one object[] of raw Value2 values per kept row, in the order of cols. The
            // list is empty for a null sheet or when E9 is empty.
            var result = new List<object[]>();
            if (wsSrc == null) return result;

            try
            {
                // Index i of each row holds source column cols[i], and CopyData relies on this
                // order; for example, index 3 is column G and index 19 is column 71.
                int[] cols = { 2, 3, 5, 7, 8, 11, 12, 15, 16, 19, 20, 23, 24, 27, 28, 31, 32, 35, 36, 71, 72, 75, 76, 79, 80 };
                // Rows whose column E value is one of these codes are left out. A double is
                // truncated first, so 2000.0 and 2000.7 both match 2000.
                int[] excludedCodes = { 2000, 2007, 2015, 2023, 2029, 2036, 2042 };

                int startRow = 9;

                int maxRow = 0;
                try
                {
                    var ur = wsSrc.UsedRange;
                    if (ur != null) maxRow = ur.Row + ur.Rows.Count - 1;
                }
                catch { }

                // If UsedRange cannot be read or ends above row 9, the bound becomes 20009; the
                // empty-row break below is what actually ends the scan.
                if (maxRow < startRow) maxRow = startRow + 20000;

                for (int r = startRow; r <= maxRow; r++)
                {
                    Excel.Range? rangeCheck = null;
                    object? cellValue = null;
                    string? cellText = null;
                    bool isEmptyRow = false;
                    bool shouldSkip = false;

                    try
                    {
                        rangeCheck = wsSrc.Cells[r, 5] as Excel.Range; // cột E để kiểm tra, bao quát nhiều định dạng
                        cellValue = rangeCheck!.Value2;
                        cellText = rangeCheck.Text as string;

                        if (cellValue == null) isEmptyRow = true;
                        else if (cellText != null && string.IsNullOrWhiteSpace(cellText)) isEmptyRow = true;

                        // The scan stops at the first row whose E cell is empty or shows only
                        // whitespace, so rows after such a gap are never read.
                        if (isEmptyRow)
                        {
                            // dừng lại khi gặp dòng trống (không tiếp tục quét thêm)
                            break;
                        }

                        // Displayed text starting with '#' covers Excel error values such as #N/A,
                        // so those rows are skipped.
                        if (!string.IsNullOrEmpty(cellText) && cellText.StartsWith("#"))
                        {
                            shouldSkip = true;
                        }
                        else if (cellValue is int vi && excludedCodes.Contains(vi))
                        {
                            shouldSkip = true;
                        }
                        else if (cellValue is double vd && excludedCodes.Contains((int)vd))
                        {
                            shouldSkip = true;
                        }
                        else if (cellValue is string s)
                        {
                            var up = s.Trim().ToUpperInvariant();
                            if (up == "#NA" || up == "#N/A") shouldSkip = true;
                        }
                    }
                    catch
                    {
                    }

                    // If reading column E threw, shouldSkip stays false and the row is still
                    // copied.
                    if (shouldSkip) continue;

                    object[] arr = new object[cols.Length];
                    for (int i = 0; i < cols.Length; i++)
                    {
                        try
                        {
                            arr[i] = wsSrc.Cells[r, cols[i]].Value2;
                        }
                        catch
                        {
                            // A cell that cannot be read leaves a null in its slot instead of
                            // dropping the whole row.
                            arr[i] = null!;
                        }
                    }
                    result.Add(arr);
                }
            }
            catch { }
            return result;
        }

        // Lightweight parser: convert object? to double
        private static double ParseDoubleSimple(object? v)
        {
            try
            {
                // Null, non-numeric text and anything whose ToString fails all count as 0, so a
                // blank cell adds nothing to a sum. Strings are parsed with the current culture.
                if (v == null) return 0.0;
                if (v is double d) return d;
                if (double.TryParse(v.ToString(), out double r)) return r;
                return 0.0;
            }
            catch { return 0.0; }
        }

        public int CopyData(Excel.Worksheet wsDest, int rowDest, object[,] data)
        {
            if (wsDest == null || data == null) return 0;

            int rows = data.GetLength(0);
            int cols = data.GetLength(1);
            // Rows narrower than the 25 columns GetSourceData produces are refused, and 0 is
            // returned.
            if (cols < 25) return 0;

            int copied = 0;
            for (int r = 0; r < rows; r++)
            {
                // dr advances once per source row even when a write throws, so a failed row leaves
                // a gap instead of shifting later rows up.
                int dr = rowDest + copied;
                try
                {
                    wsDest.Cells[dr, 2].Value2 = data[r, 0];
                    wsDest.Cells[dr, 3].Value2 = data[r, 1];
                    wsDest.Cells[dr, 5].Value2 = data[r, 2];

                    // Source columns 71, 72, 75, 76, 79 and 80 (indices 19 to 24) go unchanged
                    // into F, G, J, K, N and O.
                    wsDest.Cells[dr, 6].Value2 = data[r, 19];
                    wsDest.Cells[dr, 7].Value2 = data[r, 20];
                    wsDest.Cells[dr, 10].Value2 = data[r, 21];
                    wsDest.Cells[dr, 11].Value2 = data[r, 22];
                    wsDest.Cells[dr, 14].Value2 = data[r, 23];
                    wsDest.Cells[dr, 15].Value2 = data[r, 24];

                    // Each summed column adds two source columns four apart. For example,
                    // destination H is source G plus source K, so 2.5 in G and "4" in K give 6.5.
                    wsDest.Cells[dr, 8].Value2 = ParseDoubleSimple(data[r, 3]) + ParseDoubleSimple(data[r, 5]);
                    wsDest.Cells[dr, 9].Value2 = ParseDoubleSimple(data[r, 4]) + ParseDoubleSimple(data[r, 6]);
                    wsDest.Cells[dr, 12].Value2 = ParseDoubleSimple(data[r, 7]) + ParseDoubleSimple(data[r, 9]);
                    wsDest.Cells[dr, 13].Value2 = ParseDoubleSimple(data[r, 8]) + ParseDoubleSimple(data[r, 10]);
                    wsDest.Cells[dr, 16].Value2 = ParseDoubleSimple(data[r, 11]) + ParseDoubleSimple(data[r, 13]);
                    wsDest.Cells[dr, 17].Value2 = ParseDoubleSimple(data[r, 12]) + ParseDoubleSimple(data[r, 14]);
                    wsDest.Cells[dr, 20].Value2 = ParseDoubleSimple(data[r, 15]) + ParseDoubleSimple(data[r, 17]);
                    wsDest.Cells[dr, 21].Value2 = ParseDoubleSimple(data[r, 16]) + ParseDoubleSimple(data[r, 18]);
                }
                catch { }

                copied++;
            }

            // The return value counts every row tried, and MergeFLCToFLT adds it to the start row
            // to find the next marker row.
            return copied;
        }

        public int InsertMarker(Excel.Worksheet wsDest, int rowDest, string sheetName)
        {
            // With a null sheet or a row below 1, nothing is written and the row is returned
            // unchanged.
            if (wsDest == null || rowDest < 1) return rowDest;
            try
            {
                Excel.Range mark = wsDest.Range[wsDest.Cells[rowDest, 2], wsDest.Cells[rowDest, 3]];
                // Unmerging and then merging leaves B:C as a single merged cell whether or not it
                // was merged before.
                try { mark.UnMerge(); } catch { }
                try { mark.Merge(Type.Missing); } catch { }
                mark.Value2 = sheetName;
                mark.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Yellow);
                mark.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Red);
                mark.Font.Bold = true;
                mark.Font.Size = 16;
            }
            catch { }

            // The row after the marker is returned even if styling failed, so data always starts
            // one row below the marker: a marker at row 8 means data from row 9.
            return rowDest + 1;
        }

        public void MergeFLCToFLT(Excel.Workbook wb)
        {
            if (wb == null)
            {
                UiHelper.ShowError("Workbook không hợp lệ", "Lỗi");
                return;
            }

            try
            {
                ShowProgress("Đang tìm sheet đích FLT và nguồn FLC...");
                // The destination and the sources are chosen by the type the helper reads from
                // each sheet, not by sheet name, and the sources keep workbook order.
                Excel.Worksheet? wsDest = ExcelMetadataHelper.FindSheetByType(wb, "FLT");
                List<Excel.Worksheet> sources = new List<Excel.Worksheet>();
                foreach (Excel.Worksheet ws in wb.Worksheets)
                {
                    try { if (ExcelMetadataHelper.SheetHasType(ws, "FLC")) sources.Add(ws); }
                    catch { }
                }
                if (wsDest == null || sources.Count == 0)
                {
                    ClearProgress();
                    UiHelper.ShowWarning("Không tìm thấy sheet đích hoặc sheet nguồn", "Thiếu dữ liệu");
                    return;
                }
                // Markers are removed before the contents are cleared, down to row 800 or to the
                // last row an earlier, longer merge wrote.
                int lastRow = 800;
                try
                {
                    // Searching backwards by rows for "*" returns the last non-empty cell in B:AI,
                    // so a previous merge that ran past row 800 is fully erased.
                    Excel.Range? lastWritten = wsDest.Range["B8", "AI" + wsDest.Rows.Count].Find(What: "*",
                        LookIn: Excel.XlFindLookIn.xlFormulas, SearchOrder: Excel.XlSearchOrder.xlByRows, SearchDirection: Excel.XlSearchDirection.xlPrevious);
                    if (lastWritten != null) lastRow = Math.Max(lastRow, lastWritten.Row);
                }
                catch { }
                ClearOldMarkers(wsDest, lastRow);
                try
                {
                    ShowProgress("Đang xóa dữ liệu cũ...");
                    wsDest.Range["B8", "AI" + lastRow].ClearContents();
                }
                catch { }
                int rowDest = 8, sheetCopied = 0, totalRows = 0;
                int totalSheets = sources.Count;
                // Both settings are saved before they are changed, so the finally block can
                // restore them even if a source throws.
                bool screenUpdating = wb.Application.ScreenUpdating;
                bool automaticCalc = wb.Application.Calculation == Excel.XlCalculation.xlCalculationAutomatic;
                try
                {
                    wb.Application.ScreenUpdating = false;
                    wb.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
                    for (int i = 0; i < sources.Count; i++)
                    {
                        var ws = sources[i];
                        sheetCopied++;
                        ShowProgress($"Đang xử lý sheet {i + 1}/{totalSheets}: {ws.Name}");
                        // Trace: a marker at row 8 and three data rows at 9 to 11 put the next
                        // source's marker on row 12. A source with no rows still gets its marker,
                        // and the next source begins right below it.
                        int nextRow = InsertMarker(wsDest, rowDest, ws.Name);
                        var data = GetSourceData(ws);
                        if (data.Count > 0)
                        {
                            // The jagged list is copied into a 2D array because CopyData takes
                            // object[,]. The width comes from the first row, since GetSourceData
                            // makes every row the same width.
                            int cols = data[0].Length;
                            object[,] arrData = new object[data.Count, cols];
                            for (int r = 0; r < data.Count; r++)
                            {
                                var row = data[r];
                                for (int c = 0; c < cols; c++) arrData[r, c] = row[c];
                            }
                            int copied = CopyData(wsDest, nextRow, arrData);
                            rowDest = nextRow + copied;
                            totalRows += copied;
                        }
                        else
                        {
                            rowDest = nextRow;
                        }
                    }
                }
                finally
                {
                    wb.Application.ScreenUpdating = screenUpdating;
                    // Calculation is set back to automatic only if it was automatic before;
                    // otherwise it stays manual, as the loop set it.
                    if (automaticCalc) wb.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                }
                _lastDestSheet = wsDest;
                _lastSourceSheets = sources;
                _lastSheetCount = sheetCopied;
                _lastRowCount = totalRows;
                ClearProgress();
                // sheetCopied counts every source visited, including sources that had no rows.
                UiHelper.ShowInfo($"Đã chép {sheetCopied} sheet, {totalRows} dòng.", "Hoàn tất");
            }
            catch (Exception ex)
            {
                ClearProgress();
                UiHelper.ShowError($"Lỗi khi gộp FL/SC:\n{ex.Message}", "Lỗi");
            }
        }

        public void Merge(Excel.Application app)
        {
            if (app == null) { UiHelper.ShowError("Không tìm thấy ứng dụng Excel.", "Lỗi"); return; }
            // The workbook that is active at call time is the one merged.
            var wb = app.ActiveWorkbook;
            if (wb == null) { UiHelper.ShowError("Không có workbook đang hoạt động.", "Lỗi"); return; }
            try
            {
                ShowProgress("Bắt đầu gộp FL/SC...");
                MergeFLCToFLT(wb);
            }
            catch (Exception ex)
            {
                UiHelper.ShowError($"Lỗi khi gộp FL/SC:\n{ex.Message}", "Lỗi");
            }
            finally
            {
                // Clearing again in finally leaves the status bar reset whichever path
                // MergeFLCToFLT took.
                ClearProgress();
            }
        }
    }
}
