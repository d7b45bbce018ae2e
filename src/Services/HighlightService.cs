using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    public class HighlightService
    {
        private Range oldRow = null;
        private int[] oldBackgroundColors = null;
        private readonly Color highlightColor = Color.FromArgb(248, 150, 171);
        private bool highlightEnabled = false;
        private bool highlightSuspended = false; // tạm ngưng do thao tác chọn nhiều ô
        public event Action<bool> OnHighlightToggled;
        public bool IsEnabled => highlightEnabled;
        public bool IsSuspended => highlightSuspended;

        // Cache theo sheet để giảm thời gian xác định vùng
        private class SheetSpanCacheEntry
        {
            public int FirstCol;
            public int LastCol;
            public DateTime LastUpdate;
        }
        private readonly Dictionary<string, SheetSpanCacheEntry> sheetSpanCache = new Dictionary<string, SheetSpanCacheEntry>();
        private const int SheetSpanCacheMs = 750; // thời gian giữ cache

        public void ToggleHighlight()
        {
            if (highlightEnabled)
            {
                // Khi tắt: luôn khôi phục nếu có dòng cũ
                if (oldRow != null)
                    RestoreOldRowBackgroundInternal(true);
                highlightEnabled = false;
                highlightSuspended = false; // reset trạng thái tạm ngưng
                OnHighlightToggled?.Invoke(false);
            }
            else
            {
                highlightEnabled = true;
                highlightSuspended = false;
                OnHighlightToggled?.Invoke(true);
            }
        }

        /// <summary>
        /// Tắt highlight và khôi phục dòng cũ nếu đang bật.
        /// </summary>
        public void DisableAndRestore(bool silent = false)
        {
            if (!highlightEnabled)
                return;
            if (oldRow != null)
                RestoreOldRowBackgroundInternal(false);
            highlightEnabled = false;
            highlightSuspended = false;
            // Silent mode lets callers switch off without firing the toggle event, for example
            // when no UI update is wanted.
            if (!silent)
                OnHighlightToggled?.Invoke(false);
        }

        /// <summary>
        /// Tạm ngưng highlight cho tới khi người dùng chọn lại 1 ô đơn.
        /// </summary>
        public void SuspendTemporarily()
        {
            if (!highlightEnabled || highlightSuspended)
                return;
            if (oldRow != null)
                RestoreOldRowBackgroundInternal(false);
            // Set after the restore so a later single-cell selection or reapply call ends the
            // pause.
            highlightSuspended = true;
        }

        /// <summary>
        /// Tái áp highlight nếu đang tạm ngưng mà người dùng chọn lại 1 ô đơn (tránh event vì phím điều hướng).
        /// </summary>
        public void ReapplyIfSuspended(Microsoft.Office.Interop.Excel.Application app)
        {
            if (!highlightEnabled || !highlightSuspended) return;
            try
            {
                Microsoft.Office.Interop.Excel.Range activeCell = null;
                try { activeCell = app?.ActiveCell; } catch { }
                // Without an active cell there is nothing to repaint, so the pause is simply
                // ended.
                if (activeCell == null)
                {
                    highlightSuspended = false; // bỏ phụ thuộc trạng thái tạm
                    return;
                }
                // Giả lập xử lý giống selection mới
                HandleSelectionChange(activeCell.Worksheet, activeCell);
            }
            catch { }
            finally
            {
                // The pause always ends here, even if reapplying threw.
                highlightSuspended = false;
            }
        }

        public void HandleSelectionChange(object sh, Range target)
        {
            if (!highlightEnabled) return;
            // Nếu selection null (Esc khi đang ở vùng merged / trạng thái frozen) thì không tạm ngưng hay tái áp.
            if (target == null) return;
            // Any new non-null selection ends a pause before the single-cell check runs.
            if (highlightSuspended)
            {
                // Selection hợp lệ mới: kết thúc tạm ngưng, tiếp tục xử lý bình thường (tô)
                highlightSuspended = false;
            }

            Microsoft.Office.Interop.Excel.Worksheet worksheet = sh as Microsoft.Office.Interop.Excel.Worksheet;
            if (worksheet == null) return;

            // Chỉ highlight khi chọn 1 ô duy nhất
            if (target.Rows.Count > 1 || target.Columns.Count > 1)
            {
                if (oldRow != null)
                    RestoreOldRowBackgroundInternal(false);
            }
            else
            {
                int firstCol, lastCol;
                // Dùng cache nếu còn hiệu lực
                if (!TryGetCachedSheetSpan(worksheet, out firstCol, out lastCol))
                {
                    // Dùng helper chuẩn đã dùng ở các chức năng khác
                    if (ExcelMetadataHelper.TryGetSheetContentSpan(worksheet, out firstCol, out lastCol))
                    {
                        SetCachedSheetSpan(worksheet, firstCol, lastCol);
                    }
                    else
                    {
                        // Fallback: vùng dữ liệu của dòng, cuối cùng dùng chính cột đang chọn
                        if (!ExcelMetadataHelper.TryGetRowContentSpan(worksheet, target.Row, out firstCol, out lastCol))
                        {
                            // When neither the sheet nor the row has content, only the selected
                            // cell is highlighted.
                            try { firstCol = lastCol = target.Column; } catch { return; }
                        }
                    }
                }
                // Đảm bảo luôn đi từ cột A
                if (firstCol > 1)
                    firstCol = 1;
                Range rowRange = null;
                try
                {
                    rowRange = worksheet.Range[worksheet.Cells[target.Row, firstCol], worksheet.Cells[target.Row, lastCol]];
                }
                catch (COMException)
                {
                    // Invalid parameters (merged cells, etc.), skip highlighting
                    return;
                }
                // A row captured earlier can become unusable (sheet deleted, workbook closed);
                // dropping it here keeps the restore step from writing through a dead reference.
                if (!IsRangeValid(oldRow))
                    ClearOldRowState();
                if (oldRow != null)
                {
                    try
                    {
                        string oldAddress = oldRow.Address[true, true, XlReferenceStyle.xlA1, true];
                        string newAddress = rowRange.Address[true, true, XlReferenceStyle.xlA1, true];
                        // Comparing external addresses (workbook and sheet included) means moving
                        // within the same row on the same sheet does nothing, while the same row
                        // number on another sheet is treated as a new row.
                        if (oldAddress == newAddress)
                        {
                            // Same row, no change needed
                            return;
                        }
                    }
                    catch (COMException)
                    {
                        // Invalid old range, clear it
                        ClearOldRowState();
                    }
                }
                // Restore old row
                if (oldRow != null)
                    RestoreOldRowBackgroundInternal(false);

                // Save background of new row
                SaveRowBackground(rowRange);

                // Apply highlight
                try
                {
                    rowRange.Interior.Color = ColorTranslator.ToOle(highlightColor);
                }
                catch (COMException)
                {
                    // Invalid operation (merged cells, protected sheet, etc.)
                    ClearOldRowState();
                    return;
                }

                // Lưu dòng mới là dòng cũ cho lần sau
                oldRow = rowRange;
            }
        }

        private bool TryGetCachedSheetSpan(Worksheet ws, out int firstCol, out int lastCol)
        {
            firstCol = 0; lastCol = 0;
            try
            {
                string key = GetWorksheetCacheKey(ws);
                if (sheetSpanCache.TryGetValue(key, out var entry))
                {
                    // Entries older than 750 ms are ignored so a sheet whose used columns grow is
                    // picked up on a later selection without rescanning on every move.
                    var age = (DateTime.UtcNow - entry.LastUpdate).TotalMilliseconds;
                    if (age <= SheetSpanCacheMs)
                    {
                        firstCol = entry.FirstCol;
                        lastCol = entry.LastCol;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        private void SetCachedSheetSpan(Worksheet ws, int firstCol, int lastCol)
        {
            try
            {
                string key = GetWorksheetCacheKey(ws);
                if (!sheetSpanCache.TryGetValue(key, out var entry))
                {
                    entry = new SheetSpanCacheEntry();
                    sheetSpanCache[key] = entry;
                }
                entry.FirstCol = firstCol;
                entry.LastCol = lastCol;
                entry.LastUpdate = DateTime.UtcNow;
            }
            catch { }
        }

        private string GetWorksheetCacheKey(Worksheet ws)
        {
            try
            {
                // Key kết hợp tên workbook + tên sheet (đủ phân biệt trong phiên làm việc)
                var wb = ws.Parent as Workbook;
                // Both names are read separately so one failed COM call still yields a usable key;
                // the full path keeps two same-named workbooks apart.
                string wbName = string.Empty;
                try { wbName = wb?.FullName ?? wb?.Name ?? string.Empty; } catch { }
                string shName = string.Empty;
                try { shName = ws.Name ?? string.Empty; } catch { }
                return wbName + "|" + shName;
            }
            catch { return Guid.NewGuid().ToString(); }
        }

        private void RestoreOldRowBackgroundInternal(bool clearSuspension = false)
        {
            if (oldRow != null && oldBackgroundColors != null)
            {
                try
                {
                    int highlightOle = ColorTranslator.ToOle(highlightColor);

                    // Column count comes from the stored range, which has the same width as the
                    // saved color array captured with it.
                    int maxCols = oldRow.Columns.Count;
                    for (int i = 1; i <= maxCols; i++)
                    {
                        // Safety: only restore when current color matches our highlight
                        int currentOle;
                        try
                        {
                            currentOle = (int)oldRow.Cells[1, i].Interior.Color;
                        }
                        catch { currentOle = highlightOle; }

                        // Cells the user recolored while highlighted are left alone; only cells
                        // still showing the highlight color get their saved fill back. An
                        // unreadable color is assumed to be the highlight so the cell is still
                        // restored.
                        if (currentOle == highlightOle)
                        {
                            int savedColor = oldBackgroundColors[i - 1];
                            // A saved value of -1 marks "no fill"; setting Color cannot express
                            // that, so pattern and color index are cleared instead.
                            if (savedColor == -1)
                            {
                                // Restore no fill (matches the Pattern.None state)
                                oldRow.Cells[1, i].Interior.Pattern = XlPattern.xlPatternNone;
                                oldRow.Cells[1, i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                            }
                            else
                            {
                                oldRow.Cells[1, i].Interior.Color = savedColor;
                            }
                        }
                    }
                }
                catch (COMException)
                {
                    // Old row may be invalid, skip restore
                }
            }
            ClearOldRowState();
            if (clearSuspension) highlightSuspended = false;
        }

        private void SaveRowBackground(Range rowRange)
        {
            int columnCount;
            try
            {
                columnCount = rowRange.Columns.Count;
            }
            catch (COMException)
            {
                return;
            }
            oldBackgroundColors = new int[columnCount];
            for (int i = 1; i <= columnCount; i++)
            {
                try
                {
                    var cell = rowRange.Cells[1, i];
                    int colorIndex = (int)cell.Interior.ColorIndex;
                    // A cell with no fill also reports a Color value, so the color index is
                    // checked first to tell "no fill" apart from a real white fill.
                    oldBackgroundColors[i - 1] = colorIndex == (int)XlColorIndex.xlColorIndexNone ? -1 : (int)cell.Interior.Color;
                }
                catch (COMException)
                {
                    oldBackgroundColors[i - 1] = -1;
                }
            }
        }

        private bool IsRangeValid(Range rng)
        {
            if (rng == null) return false;
            try
            {
                // Access a simple property to check if range object is still valid
                _ = rng.Address[false, false];
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        private void ClearOldRowState()
        {
            oldRow = null;
            oldBackgroundColors = null;
        }

        public string GetStatusText() => highlightEnabled ? "BẬT" : "TẮT";
    }
}
