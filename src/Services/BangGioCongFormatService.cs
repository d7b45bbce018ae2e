/*
 * Reshapes and styles the active Excel worksheet as a working-hours table in one pass, driven by a
 * single public Format call on an Excel.Application. Format first refuses to run on a missing,
 * protected, filtered or empty sheet, then turns off screen updating, events and automatic
 * calculation, and its finally block writes those settings and the status bar back on every later
 * exit. The data pass moves columns C to J up one row, fills blanks in columns B and A downward,
 * and deletes rows whose column C is blank. The styling pass then resets fonts, fills and borders,
 * writes the header row, reapplies AutoFilter and sets number formats, alignment and widths.
 * Private helpers measure the used range, test cells for blanks and read protection flags, and
 * most of them swallow COM errors and fall back to a fixed answer.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.Windows.Forms;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    /// <summary>
    /// Holds no state; every call works only on the application passed in.
    /// </summary>
    public class BangGioCongFormatService
    {
        // Format bảng giờ công
        public void Format(Excel.Application app)
        {
            // A null application ends the call before any message or progress form is shown.
            if (app == null) return;

            Excel.Worksheet ws = null;
            // ActiveSheet may be a chart sheet, which the as-cast turns into null, so that case
            // and a failed COM read both end in the same error message.
            try { ws = app.ActiveSheet as Excel.Worksheet; } catch { }
            if (ws == null)
            {
                UiHelper.ShowError("Không tìm thấy sheet đang hoạt động.", "Lỗi");
                return;
            }

            // These checks run before the progress form and the try block exist, so their early
            // returns need no cleanup.
            if (IsSheetProtected(ws))
            {
                UiHelper.ShowError("Sheet đang bảo vệ nên không thể định dạng.", "Lỗi");
                return;
            }

            if (HasActiveFilter(ws))
            {
                UiHelper.ShowError("Sheet đang bật lọc. Hãy tắt lọc trước khi định dạng.", "Lỗi");
                return;
            }

            if (IsSheetEmpty(ws))
            {
                UiHelper.ShowError("Sheet không có dữ liệu để định dạng.", "Lỗi");
                return;
            }

            // From here on, each exit closes this form itself: the short-data warning, the success
            // path and the catch block.
            var frm = UiHelper.ShowProgress("Đang thực hiện định dạng bảng giờ công...");

            // Fallback values used if reading a setting throws; whatever is recorded is written
            // back in finally, including after the early return for short data.
            var oldScreenUpdating = false;
            var oldEnableEvents = true;
            var oldCalc = Excel.XlCalculation.xlCalculationAutomatic;
            object oldStatusBar = null;

            try
            {
                // Tối ưu hóa performance
                try { oldScreenUpdating = app.ScreenUpdating; app.ScreenUpdating = false; } catch { }
                try { oldEnableEvents = app.EnableEvents; app.EnableEvents = false; } catch { }
                try { oldCalc = app.Calculation; app.Calculation = Excel.XlCalculation.xlCalculationManual; } catch { }
                try { oldStatusBar = app.StatusBar; app.StatusBar = "Đang định dạng bảng giờ công..."; } catch { }

                // Unmerge
                try { ws.UsedRange?.UnMerge(); } catch { }

                // Recalc
                RecalcUsedRange(ws);
                // Both values are absolute sheet positions from GetLastRow and GetLastCol, taken
                // after the used range was unmerged and re-read.
                int lastRow = GetLastRow(ws);
                int lastCol = GetLastCol(ws);

                // The shift below reads from row 4, so fewer than four used rows leaves nothing to
                // move; this return still passes through finally, which restores the saved
                // settings.
                if (lastRow < 4)
                {
                    UiHelper.CloseProgress(frm);
                    UiHelper.ShowWarning("Dữ liệu quá ít để định dạng.", "Cảnh báo");
                    return;
                }

                // 1) Chép giá trị C4:Jn vào C3:Jn-1
                try
                {
                    // Source and target have the same shape, lastRow − 3 rows by 8 columns (C to
                    // J); with lastRow 10, C4:J10 lands on C3:J9. Columns A, B and anything past J
                    // stay in place.
                    var srcRange = ws.Range[ws.Cells[4, 3], ws.Cells[lastRow, 10]];
                    var tgtRange = ws.Range[ws.Cells[3, 3], ws.Cells[lastRow - 1, 10]];
                    
                    // Copy giá trị
                    object values = null;
                    // Value2 of a multi-cell range is a 2-D array, so one read and one write move
                    // the whole block; only values travel, and any formulas in the target become
                    // plain values.
                    try { values = srcRange.Value2; } catch { }
                    if (values != null)
                        tgtRange.Value2 = values;
                    else
                        tgtRange.Value2 = srcRange.Value2;

                    // Clear contents dòng cuối
                    try { ws.Range[ws.Cells[lastRow, 3], ws.Cells[lastRow, 10]].ClearContents(); } catch { }
                }
                catch { }

                // Row lastRow in C:J was emptied above, so the used range is re-read before
                // filling; that row now has a blank column C and is removed in step 4.
                RecalcUsedRange(ws);
                lastRow = GetLastRow(ws);
                lastCol = GetLastCol(ws);

                // 2) Fill theo cột B
                try
                {
                    // Fill-down: a blank cell takes the last non-blank value seen above it, and a
                    // non-blank cell becomes the new carry value. With B2 "X", B3 blank, B4 "Y",
                    // B5 blank, rows 3 and 5 become "X" and "Y". Comparisons and writes use the
                    // trimmed text from NormalizeString.
                    string prev = NormalizeString(((Excel.Range)ws.Cells[2, 2]).Value2);
                    for (int r = 3; r <= lastRow; r++)
                    {
                        string v = NormalizeString(((Excel.Range)ws.Cells[r, 2]).Value2);
                        if (string.IsNullOrEmpty(v) && !string.IsNullOrEmpty(prev))
                            ((Excel.Range)ws.Cells[r, 2]).Value2 = prev;
                        else if (!string.IsNullOrEmpty(v))
                            prev = v;
                    }
                }
                catch { }

                // 3) Fill theo cột A
                try
                {
                    // Like column B, column A is seeded from row 2 and filled from row 3, so the
                    // header text in row 1 never reaches a blank data cell.
                    string prev = NormalizeString(((Excel.Range)ws.Cells[2, 1]).Value2);
                    for (int r = 3; r <= lastRow; r++)
                    {
                        string v = NormalizeString(((Excel.Range)ws.Cells[r, 1]).Value2);
                        if (string.IsNullOrEmpty(v) && !string.IsNullOrEmpty(prev))
                            ((Excel.Range)ws.Cells[r, 1]).Value2 = prev;
                        else if (!string.IsNullOrEmpty(v))
                            prev = v;
                    }
                }
                catch { }

                // 4) Xóa dòng C trống (từ dưới lên)
                try
                {
                    // Rows are deleted from the bottom up so each deletion only shifts rows
                    // already visited; a top-down loop would skip the row moving into the deleted
                    // slot. Row 1 is never tested, so the header survives.
                    lastRow = GetLastRow(ws);
                    for (int r = lastRow; r >= 2; r--)
                    {
                        // A cell counts as blank only when empty or holding whitespace text; a
                        // zero or a date keeps the row.
                        if (IsBlank(((Excel.Range)ws.Cells[r, 3]).Value2))
                        {
                            try
                            {
                                ((Excel.Range)ws.Rows[r, Type.Missing]).Delete();
                            }
                            catch { }
                        }
                    }
                }
                catch { }

                // 5) Reset format to default
                RecalcUsedRange(ws);
                lastRow = GetLastRow(ws);
                lastCol = GetLastCol(ws);

                try
                {
                    // Formatting is reset across the whole used range before headers and column
                    // formats are applied, so those later steps override these defaults; each
                    // property sits in its own try so one failure does not skip the rest.
                    var ur = ws.UsedRange;
                    if (ur != null)
                    {
                        try { ur.Font.Name = "Tahoma"; } catch { }
                        try { ur.Font.Size = 11; } catch { }
                        try { ur.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter; } catch { }
                        try { ur.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone; } catch { }
                        // Removing conditional formats keeps rules from recolouring cells after
                        // the fill was cleared just above.
                        try { ur.FormatConditions.Delete(); } catch { }
                        try { ur.Font.Bold = false; } catch { }
                        try { ur.Font.Italic = false; } catch { }
                        try { ur.Font.Underline = false; } catch { }
                        // ColorTranslator.ToOle turns a .NET color into the integer Excel expects
                        // for Color properties.
                        try { ur.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black); } catch { }
                        try
                        {
                            // Setting LineStyle and Weight on the whole Borders collection gives
                            // every cell in the used range thin continuous edges, inner lines
                            // included.
                            var borders = ur.Borders;
                            if (borders != null)
                            {
                                borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                                borders.Weight = Excel.XlBorderWeight.xlThin;
                            }
                        }
                        catch { }
                    }
                }
                catch { }

                // 6) Headers
                try
                {
                    ((Excel.Range)ws.Cells[1, 1]).Value2 = "Bộ phận";
                    ((Excel.Range)ws.Cells[1, 2]).Value2 = "DS";
                    ((Excel.Range)ws.Cells[1, 3]).Value2 = "Họ và tên";

                    // Định dạng dòng tiêu đề
                    lastCol = GetLastCol(ws);
                    // The header band runs from column A to the current last used column, so it
                    // widens when data extends past J.
                    var rHeader = ws.Range[ws.Cells[1, 1], ws.Cells[1, lastCol]];
                    try
                    {
                        rHeader.Font.Bold = true;
                        rHeader.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                        rHeader.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.DarkGreen);
                        rHeader.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.White);
                    }
                    catch { }

                    RecalcUsedRange(ws);
                    lastCol = GetLastCol(ws);
                    lastRow = GetLastRow(ws);

                    // 7) AutoFilter
                    try
                    {
                        // Any existing AutoFilter is removed first so the new one is built on the
                        // current table bounds.
                        if (ws.AutoFilter != null) ws.AutoFilterMode = false;
                        var rf = ws.Range[ws.Cells[1, 1], ws.Cells[lastRow, lastCol]];
                        // Field 1 with no criteria adds the dropdown buttons without hiding any
                        // rows.
                        rf.AutoFilter(1, Type.Missing, Excel.XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                    }
                    catch
                    {
                        // If the full-table range is rejected, the filter is attached to the
                        // header row alone.
                        try
                        {
                            var r1 = ws.Range[ws.Cells[1, 1], ws.Cells[1, lastCol]];
                            r1.AutoFilter(1, Type.Missing, Excel.XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                        }
                        catch { }
                    }
                }
                catch { }

                // 8) Set row height = 17
                try { ws.UsedRange.Rows.RowHeight = 17; } catch { }

                // 9) Format columns
                try
                {
                    // Row 1 is the header, so number formats start at row 2 and apply only when at
                    // least one data row remains.
                    int lastData = GetLastRow(ws);
                    if (lastData >= 2)
                    {
                        // Column B (DS) - Text
                        try
                        {
                            // The "@" text format makes later entries in column B stay text.
                            ws.Range[ws.Cells[2, 2], ws.Cells[lastData, 2]].NumberFormat = "@";
                        }
                        catch { }

                        // Column D (Ngày) - dd/mm/yyyy
                        try
                        {
                            // Dates are stored as serial numbers; this format only changes how
                            // column D displays them.
                            ws.Range[ws.Cells[2, 4], ws.Cells[lastData, 4]].NumberFormat = "dd/mm/yyyy";
                        }
                        catch { }

                        // Columns F-I - hh:mm
                        try
                        {
                            ws.Range[ws.Cells[2, 6], ws.Cells[lastData, 9]].NumberFormat = "hh:mm";
                        }
                        catch { }
                    }

                    // Column D - Center
                    try
                    {
                        ws.Range[ws.Cells[2, 4], ws.Cells[lastData, 4]].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    }
                    catch { }

                    // 10) AutoFit columns
                    try { ws.Range[ws.Cells[1, 1], ws.Cells[1, 10]].EntireColumn.AutoFit(); } catch { }

                    // Căn giữa cột A
                    try { ws.Columns[1, Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; } catch { }

                    // Căn giữa cột C
                    try { ws.Columns[3, Type.Missing].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter; } catch { }

                    // Cột E-I căn giữa
                    try
                    {
                        var rE = ws.Range[ws.Cells[1, 5], ws.Cells[lastData, 9]];
                        rE.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    }
                    catch { }
                }
                catch { }

                UiHelper.CloseProgress(frm);
                UiHelper.ShowInfo("Đã định dạng bảng giờ công thành công.", "Thông báo");
            }
            catch (Exception ex)
            {
                // Step failures are swallowed inside their own try blocks, so this catch reports
                // only errors raised outside them.
                UiHelper.CloseProgress(frm);
                UiHelper.ShowError($"Lỗi khi định dạng bảng giờ công: {ex.Message}", "Lỗi");
            }
            finally
            {
                // Restore environment
                try { app.StatusBar = oldStatusBar; } catch { }
                // Settings are restored in the reverse order of saving; switching calculation back
                // to automatic, when it was automatic before, lets Excel recompute what changed
                // while it was manual.
                try { app.Calculation = oldCalc; } catch { }
                try { app.EnableEvents = oldEnableEvents; } catch { }
                try { app.ScreenUpdating = oldScreenUpdating; } catch { }
            }
        }

        private bool IsSheetProtected(Excel.Worksheet ws)
        {
            try
            {
                // The sheet counts as blocked only when some protection is on and none of the
                // three formatting permissions is granted; any one of them lets Format proceed,
                // and a read error counts as unprotected.
                if (!ws.ProtectContents && !ws.ProtectDrawingObjects && !ws.ProtectScenarios)
                    return false;

                bool allowCells = GetProtFlag(ws, "AllowFormattingCells");
                bool allowRows = GetProtFlag(ws, "AllowFormattingRows");
                bool allowCols = GetProtFlag(ws, "AllowFormattingColumns");
                return !(allowCells || allowRows || allowCols);
            }
            catch
            {
                return false;
            }
        }

        private bool GetProtFlag(Excel.Worksheet ws, string flag)
        {
            try
            {
                var prot = ws.Protection;
                // A missing Protection object reads as not allowed.
                if (prot == null) return false;

                // The flag is read late-bound, which reaches the COM object's IDispatch too, and
                // comes back false when the property is missing, null or not a bool.
                var v = prot.GetType().InvokeMember(flag, System.Reflection.BindingFlags.GetProperty, null, prot, null);
                if (v is bool b) return b;
                return false;
            }
            catch
            {
                return false;
            }
        }

        private bool HasActiveFilter(Excel.Worksheet ws)
        {
            try
            {
                var af = ws.AutoFilter;
                if (af == null) return false;

                // Filters is probed by index from 1; the first index that throws ends the scan,
                // and at most 200 columns are checked. The filter counts as active when any column
                // reports On.
                for (int i = 1; i <= 200; i++)
                {
                    try
                    {
                        var f = af.Filters[i];
                        if (f == null) continue;
                        bool isOn = false;
                        try { isOn = f.On; } catch { }
                        if (isOn) return true;
                    }
                    catch { break; }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        private bool IsSheetEmpty(Excel.Worksheet ws)
        {
            try
            {
                var ur = ws.UsedRange;
                if (ur == null) return true;

                // UsedRange may start below row 1 or right of column A, so its end is first
                // position plus count minus one; C5:E9 gives row 9, column 5.
                int lastRow = ur.Row + ur.Rows.Count - 1;
                int lastCol = ur.Column + ur.Columns.Count - 1;

                // When the used range ends at A1 only that cell is inspected; a blank sheet
                // reports A1 as its used range.
                if (lastRow <= 1 && lastCol <= 1)
                {
                    var v = ((Excel.Range)ws.Cells[1, 1]).Value2;
                    return IsBlank(v);
                }

                bool found = false;
                // The scan is capped at the first 200 rows and 50 columns from A1, so data lying
                // wholly beyond that block reads as empty.
                int maxRows = Math.Min(lastRow, 200);
                int maxCols = Math.Min(lastCol, 50);

                // The outer condition stops at the next row once a hit has broken out of the inner
                // loop.
                for (int r = 1; r <= maxRows && !found; r++)
                {
                    for (int c = 1; c <= maxCols; c++)
                    {
                        object val = ((Excel.Range)ws.Cells[r, c]).Value2;
                        if (!IsBlank(val))
                        {
                            found = true;
                            break;
                        }
                    }
                }

                return !found;
            }
            catch
            {
                // An error while scanning reports the sheet as empty, which makes Format stop with
                // the no-data message.
                return true;
            }
        }

        private bool IsBlank(object v)
        {
            // Value2 returns numbers and dates as double, booleans as bool and cell errors as
            // integers, so all of these count as content here.
            if (v == null) return true;
            string s = v as string;
            if (s != null) return string.IsNullOrWhiteSpace(s);
            return false;
        }

        private string NormalizeString(object v)
        {
            if (v == null) return null;
            string s = v as string;
            if (s != null) return s.Trim();
            // Non-string values such as the double 12 become "12" through ToString, which follows
            // the current culture.
            return v.ToString().Trim();
        }

        private void RecalcUsedRange(Excel.Worksheet ws)
        {
            // Reading UsedRange makes Excel re-measure the used area after rows are deleted or
            // cleared; ToString only gives the read a statement to sit in.
            try { ws.UsedRange?.ToString(); } catch { }
        }

        private int GetLastRow(Excel.Worksheet ws)
        {
            try
            {
                var ur = ws.UsedRange;
                if (ur == null) return 1;
                // With used range B3:J20 the last row is 3 + 18 − 1 = 20; a null range or COM
                // error yields 1.
                return ur.Row + ur.Rows.Count - 1;
            }
            catch { return 1; }
        }

        private int GetLastCol(Excel.Worksheet ws)
        {
            try
            {
                var ur = ws.UsedRange;
                if (ur == null) return 1;
                // With used range B3:J20 the last column is 2 + 9 − 1 = 10, column J; a null range
                // or COM error yields 1.
                return ur.Column + ur.Columns.Count - 1;
            }
            catch { return 1; }
        }
    }
}
