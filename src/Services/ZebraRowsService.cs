/*
 * Paints alternating fill colors onto the body rows of the active worksheet's data block or of a
 * multi-row selection, and leaves the first row of that block unpainted as a heading. Apply first
 * refuses protected or filtered sheets with a warning. It then works out the row span by searching
 * for the first and last non-empty rows, and the column span through the content helper, each
 * falling back to UsedRange and then to the full sheet. After the user picks odd and even colors
 * in two dialogs, it turns off screen updating, events and automatic calculation. It then deletes
 * older MOD(ROW()) stripe rules, sets each row's Interior.Color and restores the three settings.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    public class ZebraRowsService
    {
        /// <summary>
        /// Returns silently when there is no application, no active worksheet, no usable span or a
        /// cancelled color dialog; only the protection and filter checks show a message.
        /// </summary>
        public void Apply(Excel.Application app)
        {
            if (app == null) return;

            Excel.Worksheet ws = null;
            Excel.Range selection = null;

            try { selection = app.Selection as Excel.Range; } catch { }
            try { ws = app.ActiveSheet as Excel.Worksheet; } catch { }

            if (ws == null) return;

            // Precheck: sheet protection may block formatting
            if (IsFormattingLocked(ws))
            {
                cyrovo.Helpers.UiHelper.ShowWarning("Không thể format: Sheet đang bảo vệ và không cho phép chỉnh sửa định dạng.", "Công cụ format");
                return;
            }

            // Precheck: AutoFilter active
            if (HasActiveAutoFilter(ws))
            {
                cyrovo.Helpers.UiHelper.ShowWarning("Không thể format khi sheet đang bật lọc (AutoFilter). Hãy tắt lọc rồi thử lại.", "Công cụ format");
                return;
            }

            bool multi = false;
            // A selection counts as multi when it spans more than one row or more than one column;
            // a single cell, or a selection that cannot be read, falls through to the whole-sheet
            // span.
            try { multi = selection != null && (selection.Rows.Count > 1 || selection.Columns.Count > 1); } catch { multi = false; }

            // Determine sheet-wide used row span (not limited to screen)
            int sheetFirstRow, sheetLastRow;
            // The Find-based span fails on an empty sheet; UsedRange is then tried, and if that
            // also throws the span becomes every row of the sheet.
            if (!TryGetSheetUsedRowSpan(ws, out sheetFirstRow, out sheetLastRow))
            {
                try
                {
                    var used = ws.UsedRange;
                    sheetFirstRow = used.Row;
                    sheetLastRow = used.Row + used.Rows.Count - 1;
                }
                catch
                {
                    sheetFirstRow = 1;
                    sheetLastRow = ws.Rows.Count;
                }
            }

            // Column span: always use content-based columns
            int sheetFirstCol, sheetLastCol;
            if (!cyrovo.Helpers.ExcelMetadataHelper.TryGetSheetContentSpan(ws, out sheetFirstCol, out sheetLastCol))
            {
                try
                {
                    var used = ws.UsedRange;
                    sheetFirstCol = used.Column;
                    sheetLastCol = used.Column + used.Columns.Count - 1;
                }
                catch
                {
                    sheetFirstCol = 1;
                    sheetLastCol = ws.Columns.Count;
                }
            }

            int firstRow, lastRow, firstCol, lastCol;
            // Selecting B5:D40 on a sheet whose content ends at row 30 gives rows 5 to 30 and
            // columns B to D, with row 5 kept as the heading. Selecting B5:D5 covers only one row,
            // so the whole-sheet block is used instead.
            if (multi)
            {
                firstCol = selection.Column;
                lastCol = selection.Column + selection.Columns.Count - 1;
                firstRow = selection.Row;
                int selLastRow = selection.Row + selection.Rows.Count - 1;
                // Still clip to sheet used range
                lastRow = Math.Min(selLastRow, sheetLastRow);
                // Nếu chỉ một hàng được chọn, mở rộng hiệu lực ra toàn bộ vùng dữ liệu toàn sheet
                if (!(selection.Rows.Count > 1))
                {
                    firstCol = sheetFirstCol;
                    lastCol = sheetLastCol;
                    firstRow = sheetFirstRow;
                    lastRow = sheetLastRow;
                }
            }
            else
            {
                firstCol = sheetFirstCol;
                lastCol = sheetLastCol;
                firstRow = sheetFirstRow;
                lastRow = sheetLastRow;
            }

            if (firstRow <= 0 || lastRow <= 0 || firstCol <= 0 || lastCol <= 0) return;
            // A one-row span has no body rows once the heading is removed, so this returns before
            // any dialog is shown. A selection starting below the last content row also lands
            // here, because its clipped last row is smaller than its first.
            if (lastRow <= firstRow)
            {
                // Nothing to stripe (single-row ranges)
                return;
            }

            // Colors: default white/light-gray; user may override via dialog
            var evenColor = System.Drawing.Color.White;
            // These defaults only seed the dialogs; AskForColors writes the chosen colors back
            // through ref.
            var oddColor = System.Drawing.Color.FromArgb(230, 230, 230);
            // First pick ODD color, then EVEN color
            if (!AskForColors(ref evenColor, ref oddColor))
            {
                return; // user cancelled
            }

            // Repaint entire vùng dữ liệu (loại bỏ heading) mỗi lần áp dụng để cập nhật dải màu đúng hướng
            int bodyFirstRow = firstRow + 1;
            int bodyLastRow = lastRow;
            if (bodyLastRow < bodyFirstRow) return;

            // The three settings are captured before they change so the finally block can restore
            // the user's values even if painting throws. Manual calculation and disabled events
            // keep the per-row writes from triggering recalculation or event handlers.
            bool prevScreen = app.ScreenUpdating;
            bool prevEvents = app.EnableEvents;
            Excel.XlCalculation prevCalc = app.Calculation;
            try
            {
                app.ScreenUpdating = false;
                app.EnableEvents = false;
                app.Calculation = Excel.XlCalculation.xlCalculationManual;

                // Xóa định dạng cũ trước khi tạo màu mới
                try
                {
                    // Only the body range is cleared. Conditional formatting shows over a direct
                    // cell fill in Excel, so leftover stripe rules would hide the new colors.
                    var mainRange = ws.Range[ws.Cells[bodyFirstRow, firstCol], ws.Cells[bodyLastRow, lastCol]];
                    RemoveExistingZebraCf(mainRange);
                }
                catch { }

                // Áp dụng màu trực tiếp lên range (không dùng FormatConditions)
                int totalBodyRows = bodyLastRow - bodyFirstRow + 1;
                // Each row is painted as one range from the first to the last column, so a row
                // costs one COM write rather than one per cell.
                int runStart = firstCol;
                int runEnd = lastCol;

                for (int r = 0; r < totalBodyRows; r++)
                {
                    int rowIndex = bodyFirstRow + r;
                    // r counts from 0, so the first body row gets oddColor and the next gets
                    // evenColor. With body rows 2 to 5, rows 2 and 4 take the odd color and rows 3
                    // and 5 the even color. A row that fails is skipped and the loop goes on.
                    System.Drawing.Color col = ((r + 1) % 2 == 0) ? evenColor : oddColor;
                    try
                    {
                        var seg = ws.Range[ws.Cells[rowIndex, runStart], ws.Cells[rowIndex, runEnd]];
                        seg.Interior.Color = ToOle(col);
                    }
                    catch { }
                }
            }
            finally
            {
                // Each restore is guarded on its own so that one failing setter does not stop the
                // others from running.
                try { app.Calculation = prevCalc; } catch { }
                try { app.EnableEvents = prevEvents; } catch { }
                try { app.ScreenUpdating = prevScreen; } catch { }
            }
        }

        /// <summary>
        /// Shows the odd-color dialog, then the even-color dialog, each with the custom-color panel
        /// open and seeded with the current value. Cancelling either dialog, or any exception,
        /// returns false. If the second dialog is cancelled, oddColor has already changed, but the
        /// caller discards both colors on false.
        /// </summary>
        private bool AskForColors(ref System.Drawing.Color evenColor, ref System.Drawing.Color oddColor)
        {
            try
            {
                using (var dlg1 = new System.Windows.Forms.ColorDialog())
                {
                    dlg1.Color = oddColor;
                    dlg1.FullOpen = true;
                    if (dlg1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                    oddColor = dlg1.Color;
                }
                using (var dlg2 = new System.Windows.Forms.ColorDialog())
                {
                    dlg2.Color = evenColor;
                    dlg2.FullOpen = true;
                    if (dlg2.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                    evenColor = dlg2.Color;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns true only when some protection is on and none of the three formatting
        /// permissions reads true. An unprotected sheet, or any exception while reading the flags,
        /// counts as not locked.
        /// </summary>
        private bool IsFormattingLocked(Excel.Worksheet ws)
        {
            try
            {
                // If not protected at all, allowed
                if (!ws.ProtectContents && !ws.ProtectDrawingObjects && !ws.ProtectScenarios) return false;
                // Best-effort check on specific formatting permissions (may return null if unavailable)
                var allowCells = GetProp(ws, "Protection", "AllowFormattingCells") as bool?;
                var allowRows = GetProp(ws, "Protection", "AllowFormattingRows") as bool?;
                var allowCols = GetProp(ws, "Protection", "AllowFormattingColumns") as bool?;
                // Treat null as false to be conservative in locked sheets
                return !((allowCells ?? false) || (allowRows ?? false) || (allowCols ?? false));
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads obj.prop1 and then prop2 on that result through reflection-based late binding. It
        /// returns null when the first value is null or either read throws, and the caller's as
        /// bool? cast keeps that null.
        /// </summary>
        private object GetProp(object obj, string prop1, string prop2)
        {
            try
            {
                // Late-bound reads reach a COM object's IDispatch, where GetProperty finds nothing;
                // a missing property throws and gives null.
                var type = obj.GetType();
                var v1 = type.InvokeMember(prop1, System.Reflection.BindingFlags.GetProperty, null, obj, null);
                if (v1 == null) return null;
                var t1 = v1.GetType();
                return t1.InvokeMember(prop2, System.Reflection.BindingFlags.GetProperty, null, v1, null);
            }
            catch { return null; }
        }

        /// <summary>
        /// Only a filter whose On is true counts, so a sheet that shows AutoFilter arrows without
        /// criteria in any column is not reported. Columns are probed from 1 up to 100, and the
        /// first index that throws ends the scan as past the last filter.
        /// </summary>
        private bool HasActiveAutoFilter(Excel.Worksheet ws)
        {
            try
            {
                var af = ws.AutoFilter;
                if (af == null) return false;
                int maxCols = 100;
                for (int i = 1; i <= maxCols; i++)
                {
                    try
                    {
                        var f = af.Filters[i];
                        if (f != null)
                        {
                            bool on = false; try { on = f.On; } catch { }
                            if (on) return true;
                        }
                    }
                    catch { break; }
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Deletes only rules whose first formula, upper-cased with spaces removed, starts with
        /// =MOD(ROW( and contains ,2)=. For example, '=mod(row(), 2) = 0' becomes '=MOD(ROW(),2)=0'
        /// and is removed. Rules without a readable Formula1 are skipped, and errors on any single
        /// rule are ignored.
        /// </summary>
        private void RemoveExistingZebraCf(Excel.Range rng)
        {
            try
            {
                Excel.FormatConditions fcs = rng.FormatConditions;
                if (fcs == null) return;
                dynamic fcsDyn = fcs;
                int count = fcsDyn.Count;
                // Iterate from end to start because deleting shifts the indexes of the following ones
                for (int i = count; i >= 1; i--)
                {
                    try
                    {
                        dynamic fc = fcsDyn[i];
                        string f1 = null;
                        try { f1 = (string)fc.Formula1; } catch { }
                        if (string.IsNullOrEmpty(f1)) continue;
                        string u = f1.ToUpperInvariant().Replace(" ", "");
                        // Delete if it's our zebra formula
                        if (u.StartsWith("=MOD(ROW(") && u.Contains(",2)="))
                        {
                            try { fc.Delete(); } catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Searches all cells for '*' in formulas, by rows, going forward for the first row with
        /// content and backward for the last. Because formulas count, a formula showing an empty
        /// string still extends the span. Returns false with both outs at 0 for a null sheet, an
        /// empty sheet or any failure, and swaps the rows if they come back reversed.
        /// </summary>
        private bool TryGetSheetUsedRowSpan(Excel.Worksheet sheet, out int firstRow, out int lastRow)
        {
            firstRow = 0;
            lastRow = 0;
            if (sheet == null) return false;
            try
            {
                var cells = sheet.Cells;
                var found = cells.Find("*", Type.Missing,
                    Excel.XlFindLookIn.xlFormulas,
                    Type.Missing,
                    Excel.XlSearchOrder.xlByRows,
                    Excel.XlSearchDirection.xlNext,
                    false,
                    Type.Missing,
                    Type.Missing);
                if (found == null) return false;
                var foundLast = cells.Find("*", Type.Missing,
                    Excel.XlFindLookIn.xlFormulas,
                    Type.Missing,
                    Excel.XlSearchOrder.xlByRows,
                    Excel.XlSearchDirection.xlPrevious,
                    false,
                    Type.Missing,
                    Type.Missing);
                if (foundLast == null) return false;
                firstRow = found.Row;
                lastRow = foundLast.Row;
                if (firstRow <= 0 || lastRow <= 0) return false;
                if (lastRow < firstRow) { int tmp = firstRow; firstRow = lastRow; lastRow = tmp; }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Packs the color into Excel's BGR layout with red in the low byte: (230, 230, 230) gives
        /// 0xE6E6E6, and pure red (255, 0, 0) gives 255. Alpha is dropped.
        /// </summary>
        private int ToOle(System.Drawing.Color c)
        {
            return (c.B << 16) | (c.G << 8) | (c.R);
        }
    }
}
