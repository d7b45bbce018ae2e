using cyrovo.Helpers;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace cyrovo.Services
{
    /// <summary>
    /// Copies one day's worker figures from a "csltl" daily workbook into the "datact" sheet of a
    /// "lcntn" summary workbook. Each source sheet gets its own group of rows, headed by a marker
    /// row.
    /// </summary>
    public class CongNhanService
    {
        /// <summary>
        /// The workbook type tags compared against ExcelMetadataHelper.GetWorkbookExcelType. They
        /// are matched case-insensitively.
        /// </summary>
        private const string NEW_DAILY_TYPE = "csltl";
        private const string NEW_SUMMARY_TYPE = "lcntn";
        private const int NEW_DAILY_START_ROW = 4;
        private const int NEW_SUMMARY_START_ROW = 7;
        private const int GROUP_MARKER_COLOR = 0x90F150;
        /// <summary>
        /// Group markers are searched for and created only from this row down. Rows above it are
        /// never scanned or written by the grouping logic.
        /// </summary>
        private const int DEST_BASE_START_ROW = 300;
        /// <summary>
        /// This is the last column styled or cleared on a marker row. It covers the day columns,
        /// which end at 255 for day 31.
        /// </summary>
        private const int MARKER_LAST_COL = 258;

        // helper hiển thị Form tiến trình và trả về Form để caller đóng
        private Form? ShowProgressMessage(string message)
        {
            // The form is modeless, so the copy loop keeps running behind it. This returns null if
            // the form cannot be created, and every caller checks for null.
            try
            {
                var f = new Form
                {
                    Text = "Đang xử lý...",
                    Size = new Size(360, 110),
                    StartPosition = FormStartPosition.CenterScreen,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false,
                    MinimizeBox = false,
                    TopMost = true
                };
                var lbl = new System.Windows.Forms.Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true };
                f.Controls.Add(lbl);
                f.Show();
                // Refresh paints the label right away, before the long synchronous work blocks the
                // message loop.
                f.Refresh();
                return f;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Module mới: đồng bộ folder.
        /// Nếu đang ở file "csltl": lấy dữ liệu từ sheet kiểu "chotsl" và ghi vào file "lcntn" (ngay hoặc di tim file).
        /// </summary>
        public void ExecuteNewModule(Application application, string currentFileType)
        {
            // A null application or an empty type is a silent no-op, with no message shown.
            if (application == null || string.IsNullOrEmpty(currentFileType)) return;

            Workbook active = application.ActiveWorkbook;
            if (active == null)
            {
                UiHelper.ShowError("Không tìm thấy workbook đang mở.", "Lỗi");
                return;
            }

            Workbook? sourceWb = null;
            Workbook? targetWb = null;
            Form? progressForm = null;
            try
            {
                if (string.Equals(currentFileType, NEW_DAILY_TYPE, StringComparison.OrdinalIgnoreCase))
                {
                    sourceWb = active;
                    // Lookup order is: an already open workbook of the other type, then a file in
                    // the same folder, then a file dialog. A workbook opened by the later steps
                    // stays open and is not saved here.
                    targetWb = FindOpenWorkbookByType(application, NEW_SUMMARY_TYPE)
                               ?? FindWorkbookInSameDirectory(application, sourceWb, NEW_SUMMARY_TYPE)
                               ?? PromptSelectWorkbook(application, NEW_SUMMARY_TYPE, sourceWb);
                }
                else if (string.Equals(currentFileType, NEW_SUMMARY_TYPE, StringComparison.OrdinalIgnoreCase))
                {
                    targetWb = active;
                    sourceWb = FindOpenWorkbookByType(application, NEW_DAILY_TYPE)
                               ?? FindWorkbookInSameDirectory(application, targetWb, NEW_DAILY_TYPE)
                               ?? PromptSelectWorkbook(application, NEW_DAILY_TYPE, targetWb);
                }
                else
                {
                    UiHelper.ShowInfo("File hiện tại không thuộc module công nhân mới.", "Thông báo");
                    return;
                }

                // Either side can still be null here, for example when the dialog was cancelled or
                // the picked file was the wrong type.
                if (sourceWb == null || targetWb == null)
                {
                    UiHelper.ShowWarning("Không tìm thấy đủ cặp file nguồn / đích\nVui lòng đặt 2 file cùng thư mục hoặc chọn thủ công.", "Thiếu file");
                    return;
                }

                // Compute day from sheets
                var chot = GetChotSlSheets(sourceWb);
                int detectedDay = chot.day;
                var sheetsToCopy = chot.sheets;
                // A day of 0 means A2 could not be read. A value above 31 passes this check but
                // maps to no column, so nothing is written for it.
                if (detectedDay <= 0)
                {
                    UiHelper.ShowError("Không xác định được ngày từ ô A2 của sheet chốt sản lượng.", "Lỗi");
                    return;
                }
                if (sheetsToCopy.Count == 0)
                {
                    UiHelper.ShowInfo("Không tìm thấy sheet chốt sản lượng.", "Thông báo");
                    return;
                }

                // Hiển thị progress trong khi xử lý nhiều sheets
                progressForm = ShowProgressMessage("Đang sao chép dữ liệu công nhân...");

                int totalNew = 0, totalUpdated = 0;

                // Both settings are captured before being changed, so the finally block can put
                // them back even when a sheet throws.
                bool oldScreenUpdating = application.ScreenUpdating;
                // Only "automatic" is remembered. If calculation was semi-automatic before, it is
                // left manual afterwards.
                bool oldCalcAuto = application.Calculation == XlCalculation.xlCalculationAutomatic;
                try
                {
                    application.ScreenUpdating = false;
                    application.Calculation = XlCalculation.xlCalculationManual;

                    // Copy from each chotsl sheet to dest sheet(s)
                    int idx = 0;
                    int total = sheetsToCopy.Count;
                    foreach (var ws in sheetsToCopy)
                    {
                        idx++;
                        try
                        {
                            // Progress updates are best-effort. A failure while updating the label
                            // must not stop the copy.
                            if (progressForm != null && progressForm.Controls.Count > 0)
                            {
                                progressForm.Controls[0].Text = $"Đang sao chép {idx}/{total}: {ws.Name}";
                                progressForm.Refresh();
                                // DoEvents lets the progress form repaint while screen updating is
                                // off and the loop holds the UI thread.
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                        catch { }

                        var data = ReadChotSlData(ws);
                        if (data.Count == 0)
                        {
                            continue;
                        }
                        // The group key is the source sheet name. Two runs for the same sheet name
                        // write into the same group.
                        var res = CopyDataToDest(targetWb, ws.Name, data, detectedDay);
                        totalNew += res.newRows;
                        totalUpdated += res.updatedRows;
                    }
                }
                finally
                {
                    application.ScreenUpdating = oldScreenUpdating;
                    // The original calculation mode is restored before the form closes. The
                    // summary below counts every matched sheet, including ones skipped because
                    // they had no data.
                    if (oldCalcAuto) application.Calculation = XlCalculation.xlCalculationAutomatic;

                    if (progressForm != null)
                    {
                        try
                        {
                            progressForm.Close();
                            progressForm.Dispose();
                        }
                        catch { }
                    }
                }

                UiHelper.ShowInfo($"Hoàn tất sao chép dữ liệu công nhân.\n\nNgày: {detectedDay}\nTổng sheet: {sheetsToCopy.Count}\nDòng mới: {totalNew}\nDòng cập nhật: {totalUpdated}", "Hoàn tất");
            }
            catch (Exception ex)
            {
                // The form may already have been closed by the inner finally. Closing it again is
                // wrapped in try, so that case is harmless.
                if (progressForm != null)
                {
                    try
                    {
                        progressForm.Close();
                        progressForm.Dispose();
                    }
                    catch { }
                }
                UiHelper.ShowError($"Đã xảy ra lỗi khi thực thi.\n\n{ex.Message}", "Lỗi");
            }
        }

        // --- helper: tìm workbook đang mở theo wb_sheet (excelType) ---
        private Workbook? FindOpenWorkbookByType(Application app, string expectedType)
        {
            // A workbook whose metadata cannot be read is skipped rather than aborting the search.
            // The first match in Workbooks order wins.
            foreach (Workbook wb in app.Workbooks)
            {
                try
                {
                    if (string.Equals(ExcelMetadataHelper.GetWorkbookExcelType(wb), expectedType, StringComparison.OrdinalIgnoreCase))
                        return wb;
                }
                catch { }
            }
            return null;
        }

        // --- helper: tìm workbook trong cùng thư mục theo tên/type ---
        private Workbook? FindWorkbookInSameDirectory(Application app, Workbook reference, string expectedType)
        {
            try
            {
                string refFull = reference.FullName;
                string dir = Path.GetDirectoryName(refFull);
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return null;

                // check files in dir (xlsx, xls)
                var files = Directory.GetFiles(dir, "*.xls*", SearchOption.TopDirectoryOnly);
                foreach (var f in files)
                {
                    try
                    {
                        // skip same file
                        if (string.Equals(f, refFull, StringComparison.OrdinalIgnoreCase)) continue;

                        // quick filename hint
                        bool nameHint = Path.GetFileNameWithoutExtension(f)
                                             .ToLowerInvariant()
                                             .Contains(expectedType.ToLowerInvariant());

                        // open to check metadata robustly; a workbook the user already has open is
                        // used as it is and stays open
                        var opened = ExcelMetadataHelper.FindOpenWorkbook(app, f);
                        var wb = opened ?? app.Workbooks.Open(f, UpdateLinks: 0, ReadOnly: false, Notify: false, AddToMru: false);
                        string mt = ExcelMetadataHelper.GetWorkbookExcelType(wb);
                        // The file name is used only when the workbook carries no type metadata. A
                        // workbook tagged with a different type is rejected even if its name
                        // contains the expected type.
                        if (string.Equals(mt, expectedType, StringComparison.OrdinalIgnoreCase) || mt == null && nameHint)
                        {
                            // keep workbook opened deliberately
                            return wb;
                        }
                        // close if will not use
                        if (opened == null) wb.Close(SaveChanges: false);
                    }
                    catch { } // ignore individual file errors
                }
            }
            catch { }
            return null;
        }

        // --- helper: prompt user to choose a workbook ---
        private Workbook? PromptSelectWorkbook(Application app, string expectedType, Workbook reference)
        {
            try
            {
                using (var ofd = new OpenFileDialog
                {
                    Title = "Chọn file " + expectedType,
                    Filter = "Excel Files|*.xlsx;*.xls",
                    Multiselect = false,
                    InitialDirectory = reference != null ? Path.GetDirectoryName(reference.FullName) : Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                })
                {
                    // Cancelling the dialog returns null without any message.
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            var opened = ExcelMetadataHelper.FindOpenWorkbook(app, ofd.FileName);
                            var wb = opened ?? app.Workbooks.Open(ofd.FileName, UpdateLinks: 0, ReadOnly: false, Notify: false, AddToMru: false);
                            string mt = ExcelMetadataHelper.GetWorkbookExcelType(wb);
                            bool nameHint = Path.GetFileNameWithoutExtension(ofd.FileName).ToLowerInvariant().Contains(expectedType.ToLowerInvariant());
                            // This applies the same acceptance rule as the folder search: the
                            // metadata type first, and the file name only when metadata is
                            // missing.
                            if (string.Equals(mt, expectedType, StringComparison.OrdinalIgnoreCase) || (mt == null && nameHint))
                                return wb;
                            // not matching type: close (unless the user had it open) and inform
                            if (opened == null) wb.Close(SaveChanges: false);
                            UiHelper.ShowWarning($"File được chọn không đúng loại mong đợi ({expectedType}).", "Sai loại");
                        }
                        catch
                        {
                            UiHelper.ShowError("Không thể mở file được chọn.", "Lỗi");
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Lấy tất cả các sheet có cell A1 chứa "kiểu:chotsl" từ workbook nguồn.
        /// Đồng thời lấy ngày từ ô A2: chỉ lấy 'day' (ngày trong tháng).
        /// </summary>
        public (int day, List<Worksheet> sheets) GetChotSlSheets(Workbook sourceWorkbook)
        {
            var sheets = new List<Worksheet>();
            if (sourceWorkbook == null) return (0, sheets);

            foreach (Worksheet ws in sourceWorkbook.Worksheets)
            {
                try
                {
                    // Sheets are kept in workbook order. The first one also supplies the day for
                    // all of them.
                    if (ExcelMetadataHelper.SheetHasType(ws, "chotsl"))
                    {
                        sheets.Add(ws);
                    }
                }
                catch { }
            }

            int day = 0;
            // read A2 of first matched sheet to extract day
            if (sheets.Count > 0)
            {
                var ws = sheets[0];
                try
                {
                    Range rg = ws.Range["A2"];
                    // Value2 gives a date cell as a serial double, not a DateTime.
                    object cell = rg?.Value2;
                    if (cell != null)
                    {
                        // value usually displays dd/mm/yyyy but numeric could be OADate in Value2
                        if (cell is double d)
                        {
                            // The time fraction of the serial is ignored, so only the day of month
                            // is kept.
                            var dt = DateTime.FromOADate(d);
                            day = dt.Day;
                        }
                        else if (DateTime.TryParse(cell.ToString(), System.Globalization.CultureInfo.GetCultureInfo("vi-VN"), System.Globalization.DateTimeStyles.None, out DateTime dt2))
                        {
                            day = dt2.Day;
                        }
                        else
                        {
                            string s = cell.ToString().Trim();
                            var parts = s.Split(new char[] { '/', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            // This is the last resort: the leading number of the text. For
                            // example, "15/3" gives 15. The value is not range-checked here.
                            if (parts.Length >= 1 && int.TryParse(parts[0], out int dd)) day = dd;
                        }
                    }
                }
                catch { }
            }

            return (day, sheets);
        }

        /// <summary>
        /// Đọc dữ liệu công nhân từ 1 sheet kiểu "chotsl", bắt đầu từ dòng 10.
        /// Dừng khi ô cột GE trống.
        /// Cột: C=Mã NV Vesoft; D=Mã số; GF=emloyee_name; GE=giá trị ghi vào cột ngày.
        /// </summary>
        public List<Dictionary<string, object>> ReadChotSlData(Worksheet sheet)
        {
            var list = new List<Dictionary<string, object>>();
            if (sheet == null) return list;

            // Rows 1–9 are treated as the sheet header. Reading stops at the first row whose GE
            // (column 187) is empty, so a blank GE inside the data cuts off every row below it.
            int row = 10; // start at row 10
            try
            {
                while (true)
                {
                    object geV = sheet.Cells[row, 187].Value2; // GE
                    if (geV == null || (geV is string sGe && string.IsNullOrWhiteSpace(sGe))) break;

                    object cVal = sheet.Cells[row, 3].Value2; // C
                    bool isNonWorkerRow = false;
                    // Rows whose C column is empty, #NA/#N/A text, or the value 2042 are skipped
                    // as non-worker rows. They still do not end the loop.
                    if (cVal == null) isNonWorkerRow = true;
                    else if (cVal is string sc)
                    {
                        if (string.IsNullOrWhiteSpace(sc) || sc.Trim().Equals("#NA", StringComparison.OrdinalIgnoreCase) || sc.Trim().Equals("#N/A", StringComparison.OrdinalIgnoreCase))
                            isNonWorkerRow = true;
                    }
                    else if (cVal is double cNum && cNum == 2042) { isNonWorkerRow = true; }

                    if (!isNonWorkerRow)
                    {
                        // "ma_so" prefers column D and falls back to C. The raw C, D, GF (column
                        // 188) and GE values are kept for writing.
                        object dVal = sheet.Cells[row, 4].Value2;
                        var dict = new Dictionary<string, object>
                        {
                            ["ma_so"] = dVal ?? cVal,
                            ["colC"] = cVal,
                            ["colD"] = dVal,
                            ["colGF"] = sheet.Cells[row, 188].Value2,
                            ["colGE"] = geV
                        };
                        list.Add(dict);
                    }

                    row++;
                }
            }
            catch { }

            return list;
        }

        /// <summary>
        /// Map 'day' (1..31) to timesheet column (O..IU): 15 + (day-1)*8 then convert to letters.
        /// </summary>
        public string MapDayToColumn(int day)
        {
            // Returns an empty string outside 1..31. Callers treat that as "no column", because
            // LettersToColumnIndex gives 0 for it.
            if (day < 1 || day > 31) return string.Empty;
            int col1 = 15;
            int step = 8;
            // Each day takes 8 columns. Day 1 maps to 15 (O), day 2 to 23 (W), and day 31 to 15 +
            // 30·8 = 255 (IU).
            int colIndex = col1 + (day - 1) * step; // e.g. day=1 -> 15
            return ColumnIndexToLetters(colIndex);
        }

        // helper to convert 1-based column index to letters (A, B, ..., Z, AA, ...)
        private static string ColumnIndexToLetters(int colIndex)
        {
            if (colIndex <= 0) return string.Empty;
            string s = string.Empty;
            while (colIndex > 0)
            {
                // This is bijective base 26 with no zero digit. For example, 255 gives rem 20 (U),
                // then 9 gives rem 8 (I), so the result is "IU".
                int rem = (colIndex - 1) % 26;
                s = Convert.ToChar('A' + rem) + s;
                colIndex = (colIndex - 1) / 26;
            }
            return s;
        }

        /// <summary>
        /// Ensure group for sheetName in workbook's sheet of type 'datact'.
        /// Nếu chưa có nhóm, scan từ DEST_BASE_START_ROW để tìm dòng trống đầu tiên.
        /// Return (groupStart, groupEnd).
        /// </summary>
        public (int groupStart, int groupEnd) EnsureSheetGroup(Workbook targetWorkbook, string sheetName)
        {
            if (targetWorkbook == null || string.IsNullOrWhiteSpace(sheetName))
                return (0, 0);

            // Tìm sheet có type = 'datact'
            var ws = ExcelMetadataHelper.FindSheetByType(targetWorkbook, "datact");
            if (ws == null) return (0, 0);

            // A sheet with nothing used still gets scanned for at least one row. If the used range
            // ends above row 300, the marker loop does not run and a new group is created.
            int lastUsed = GetLastUsedRowSafe(ws);
            if (lastUsed < 1) lastUsed = 1;

            // Scan từ DEST_BASE_START_ROW để tìm marker
            for (int r = DEST_BASE_START_ROW; r <= lastUsed; r++)
            {
                // The first matching marker from row 300 down wins. Duplicate markers for the same
                // name further down are never reached.
                if (IsGroupMarkerRow(ws, r, sheetName))
                {
                    int start = r;
                    int end = 0;

                    // tìm marker của group kế tiếp làm giới hạn trên
                    int nextMarker = 0;
                    for (int rr = start + 1; rr <= lastUsed; rr++)
                    {
                        // The next marker of any name bounds this group. Without one, the group
                        // may run to the last used row.
                        if (IsAnyGroupMarkerRow(ws, rr)) { nextMarker = rr; break; }
                    }
                    int upperBound = (nextMarker > 0) ? nextMarker - 1 : lastUsed;

                    int lastNonEmpty = start;
                    int emptyStreak = 0;
                    for (int rr = start + 1; rr <= upperBound; rr++)
                    {
                        if (RowHasDataForGroup(ws, rr))
                        {
                            lastNonEmpty = rr;
                            emptyStreak = 0;
                        }
                        else
                        {
                            emptyStreak++;
                            // After 201 consecutive rows with no data the scan stops. The group
                            // end stays at the last row that had data.
                            if (emptyStreak > 200) break;
                        }
                    }

                    // The end is the last data row, or the marker row itself when the group has no
                    // rows yet.
                    end = lastNonEmpty;

                    return (start, end);
                }
            }

            // Chưa có nhóm, tìm dòng trống đầu tiên từ DEST_BASE_START_ROW
            int emptyRow = FindFirstEmptyRowFromBase(ws);


            // Ghi tên sheet vào cột B
            try
            {
                // The marker row is identified later by B holding the sheet name plus the marker
                // colour, or plus columns A and C–J being empty.
                ws.Cells[emptyRow, 2].Value2 = sheetName;
            }
            catch { }

            // Tô màu và bold marker (A đến MARKER_LAST_COL)
            try
            {
                Range markerRange = ws.Range[ws.Cells[emptyRow, 1], ws.Cells[emptyRow, MARKER_LAST_COL]];
                markerRange.Interior.Color = GROUP_MARKER_COLOR;
                markerRange.Font.Bold = true;
            }
            catch { }

            // Group chỉ có 1 dòng (marker) ban đầu
            return (emptyRow, emptyRow);
        }

        // Kiểm tra dòng có data không (trong group)
        private bool RowHasDataForGroup(Worksheet ws, int row)
        {
            try
            {
                // Columns B, C and H hold the IDs and name, and the day columns hold the figures.
                // Any non-blank one of these makes the row part of the group.
                int[] keys = new int[] { 2, 3, 8 }; // B, C, H
                foreach (var k in keys)
                {
                    object v = ws.Cells[row, k].Value2;
                    if (v != null && !string.IsNullOrWhiteSpace(v.ToString()))
                        return true;
                }

                // kiểm tra các cột timesheet e.g. col index 15 .. 15+30*8
                for (int i = 0; i < 31; i++)
                {
                    int colIndex = 15 + i * 8;
                    if (colIndex > MARKER_LAST_COL) break;
                    object cv = ws.Cells[row, colIndex].Value2;
                    if (cv != null && !string.IsNullOrWhiteSpace(cv.ToString()))
                        return true;
                }

                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Tìm hoặc tạo dòng mới trong group cho maSo.
        /// Khi group rỗng (groupStart + 1 > groupEndExclusive - 1) thì chèn ngay tại groupEndExclusive.
        /// </summary>
        public int FindOrCreateRowInGroup(Worksheet sheet, int groupStart, int groupEndExclusive, string maSo)
        {
            if (sheet == null || string.IsNullOrWhiteSpace(maSo)) return 0;
            // Returns 0 on a blank ID or invalid bounds. The caller then skips that worker.
            if (groupStart <= 0 || groupEndExclusive <= 0 || groupEndExclusive < groupStart) return 0;

            // The search covers rows strictly between the marker and groupEndExclusive.
            int rowStart = groupStart + 1;
            int rowEnd = groupEndExclusive - 1;

            // tìm trong phạm vi [rowStart..rowEnd]
            if (rowStart <= rowEnd)
            {
                for (int r = rowStart; r <= rowEnd; r++)
                {
                    try
                    {
                        object maV = sheet.Cells[r, 3].Value2; // maSO ở cột 3 (C)
                        if (maV == null) continue;
                        if (string.Equals(maV.ToString().Trim(), maSo.Trim(), StringComparison.OrdinalIgnoreCase))
                            return r;
                    }
                    catch { continue; }
                }
            }

            // chèn dòng mới: nếu group rỗng (rowStart > rowEnd) => insert tại groupEndExclusive
            try
            {
                int insertAt;
                // Both branches insert at groupEndExclusive. That is directly below the current
                // last row of the group, whether the group is empty or not.
                if (groupStart + 1 == groupEndExclusive)
                {
                    insertAt = groupEndExclusive; // chèn ngay trước marker kế tiếp
                    Range insertRow = sheet.Rows[insertAt];
                    // Inserting shifts every row below down by one, including the markers of later
                    // groups.
                    insertRow.Insert(XlInsertShiftDirection.xlShiftDown, CopyOrigin: false);
                }
                else
                {
                    // chèn ở cuối nhóm (trước marker kế tiếp)
                    insertAt = groupEndExclusive;
                    Range insertRow = sheet.Rows[insertAt];
                    insertRow.Insert(XlInsertShiftDirection.xlShiftDown, CopyOrigin: false);
                }

                // The trimmed ID goes into C, so later lookups in column C find this row.
                sheet.Cells[insertAt, 3].Value2 = maSo.Trim();

                // clear marker styling for the inserted row (cols 1..258)
                try
                {
                    // The new row sits right under a possibly coloured row. Its fill and bold are
                    // cleared so it is not later read as a marker.
                    Range markerRange = sheet.Range[sheet.Cells[insertAt, 1], sheet.Cells[insertAt, MARKER_LAST_COL]];
                    markerRange.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    markerRange.Font.Bold = false;
                }
                catch { }

                return insertAt;
            }
            catch { return 0; }
        }
    

        /// <summary>
        /// Copy dữ liệu vào file công nhân dest cho 1 sheet (theo ngày).
        /// Trả về (newRows, updatedRows).
        /// </summary>
        public (int newRows, int updatedRows) CopyDataToDest(Workbook targetWorkbook, string sheetName, List<Dictionary<string, object>> dataList, int day)
        {
            if (targetWorkbook == null || string.IsNullOrWhiteSpace(sheetName) || dataList == null || dataList.Count == 0)
                return (0, 0);

            // find sheet by type
            var ws = ExcelMetadataHelper.FindSheetByType(targetWorkbook, "datact");
            if (ws == null) return (0, 0);

            // The group is located on every call, so bounds are recomputed for each source sheet
            // after earlier sheets have inserted rows.
            var group = EnsureSheetGroup(targetWorkbook, sheetName);
            int groupStart = group.groupStart;
            int groupEnd = group.groupEnd;
            if (groupStart == 0) return (0, 0);

            // groupEnd exclusive for FindOrCreateRowInGroup expects groupEndExclusive
            int groupEndExclusive = groupEnd + 1;

            string col = MapDayToColumn(day);
            int colIndex = LettersToColumnIndex(col);
            if (colIndex == 0) return (0, 0);

            int newRows = 0, updatedRows = 0;

            foreach (var item in dataList)
            {
                string maSo = null;
                // The source dictionary already prefers D over C for "ma_so". The extra checks
                // matter only when "ma_so" is blank.
                if (item.TryGetValue("ma_so", out object mv) && mv != null && !string.IsNullOrWhiteSpace(mv.ToString()))
                    maSo = mv.ToString().Trim();
                else if (item.TryGetValue("colD", out object cv) && cv != null && !string.IsNullOrWhiteSpace(cv.ToString()))
                    maSo = cv.ToString().Trim();
                else if (item.TryGetValue("colC", out object cc) && cc != null && !string.IsNullOrWhiteSpace(cc.ToString()))
                    maSo = cc.ToString().Trim();

                if (string.IsNullOrEmpty(maSo)) continue;

                // tìm row trong group [groupStart+1 .. groupEnd]
                int rowIdx = FindRowInGroup(ws, groupStart, groupEnd, maSo);
                if (rowIdx == 0)
                {
                    // chèn mới tại cuối group (groupEndExclusive vì FindOrCreate sẽ chèn trước index này)
                    int inserted = FindOrCreateRowInGroup(ws, groupStart, groupEndExclusive, maSo);
                    if (inserted == 0) continue;
                    rowIdx = inserted;
                    // cập nhật group bounds (an toàn vì ta luôn add tại cuối group)
                    groupEnd += 1;
                    groupEndExclusive += 1;
                    newRows++;
                }
                else
                {
                    updatedRows++;
                }

                // Ghi dữ liệu: Mã NV Vesoft -> col 2 (B), Mã số -> col 3 (C), emloyee_name -> col 8 (H)
                WriteIfHas(item, "colC", ws, rowIdx, 2);
                WriteIfHas(item, "colD", ws, rowIdx, 3);
                WriteIfHas(item, "colGF", ws, rowIdx, 8);

                // timesheet: write item["colGE"] at (rowIdx, colIndex)
                if (item.TryGetValue("colGE", out object code))
                {
                    // Only the column for this day is written. Other days' figures in the row are
                    // left as they were.
                    ws.Cells[rowIdx, colIndex].Value2 = code;
                }
            }

            return (newRows, updatedRows);
        }

        private void WriteIfHas(Dictionary<string, object> dict, string key, Worksheet sheet, int row, int col)
        {
            // A null value is not written: an empty column D must not erase the ID that the row
            // got from column C.
            if (dict.TryGetValue(key, out object v) && v != null)
            {
                sheet.Cells[row, col].Value2 = v;
            }
        }

        // Tìm row trong [groupStart+1 .. groupEndInclusive] theo mã số ở cột 3 (C).
        // Trả 0 nếu không tìm thấy.
        private int FindRowInGroup(Worksheet sheet, int groupStart, int groupEndInclusive, string maSo)
        {
            // A group with only its marker row has no rows to search.
            if (groupEndInclusive <= groupStart) return 0;

            for (int r = groupStart + 1; r <= groupEndInclusive; r++)
            {
                try
                {
                    object v = sheet.Cells[r, 3].Value2;
                    if (v == null) continue;
                    // maSo is expected to be trimmed already. Only the cell side is trimmed here.
                    if (string.Equals(v.ToString().Trim(), maSo, StringComparison.OrdinalIgnoreCase))
                        return r;
                }
                catch { continue; }
            }

            return 0;
        }

        // Convert column letters to 1-based index (A=1, Z=26, AA=27)
        private int LettersToColumnIndex(string letters)
        {
            if (string.IsNullOrWhiteSpace(letters)) return 0;
            int result = 0;
            string s = letters.ToUpperInvariant();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c < 'A' || c > 'Z') return 0;
                // For example, "IU" gives 9·26 + 21 = 255. Any character outside A–Z makes the
                // whole result 0.
                result = result * 26 + (c - 'A' + 1);
            }
            return result;
        }

        // be robust when UsedRange may be null and between different Excel versions
        private int GetLastUsedRowSafe(Worksheet ws)
        {
            try
            {
                Range ur = ws.UsedRange;
                if (ur == null) return 0;
                // Use Row + Rows.Count - 1 to obtain last used row across Excel versions
                return ur.Row + ur.Rows.Count - 1;
            }
            catch { return 0; }
        }

        // Check whether row is a group marker: B equals sheetName (case-insensitive) and row has marker color or is mostly empty.
        private bool IsGroupMarkerRow(Worksheet ws, int row, string sheetName)
        {
            try
            {
                object bVal = ws.Cells[row, 2].Value2;
                if (bVal == null) return false;
                string bStr = bVal.ToString().Trim();
                // The name must match B case-insensitively. Without the marker colour, the row
                // still counts as a marker when columns A and C–J are empty.
                if (!bStr.Equals(sheetName, StringComparison.OrdinalIgnoreCase)) return false;
                // check interior color of marker row
                var ic = ws.Cells[row, 2].Interior.Color;
                // Interior.Color can come back as a non-int (such as a double) or as a mixed
                // value. In that case the emptiness check decides.
                if (ic is int i)
                {
                    if (i == GROUP_MARKER_COLOR) return true;
                    return RowIsMostlyEmpty(ws, row);
                }
                return RowIsMostlyEmpty(ws, row);
            }
            catch { return false; }
        }

        // Check whether row is any group marker (B non-empty and marker color or mostly empty row)
        private bool IsAnyGroupMarkerRow(Worksheet ws, int row)
        {
            try
            {
                object bVal = ws.Cells[row, 2].Value2;
                if (bVal == null) return false;
                string bStr = bVal.ToString().Trim();
                // This check does not compare names, so any group's marker ends the current group.
                if (string.IsNullOrEmpty(bStr)) return false;
                var ic = ws.Cells[row, 2].Interior.Color;
                if (ic is int i)
                {
                    if (i == GROUP_MARKER_COLOR) return true;
                }
                // fallback: check B non-empty and not obviously data (heuristic)
                return RowIsMostlyEmpty(ws, row);
            }
            catch { return false; }
        }

        private bool RowIsMostlyEmpty(Worksheet ws, int row)
        {
            // nếu các cột 1,3..10 đều rỗng thì coi là marker
            for (int c = 1; c <= 10; c++)
            {
                // Column B is skipped because a marker holds the sheet name there. Data rows
                // normally have an ID in C, which makes them not a marker.
                if (c == 2) continue;
                object v = ws.Cells[row, c].Value2;
                if (v != null && !string.IsNullOrWhiteSpace(v.ToString())) return false;
            }
            return true;
        }

        // tìm dòng trống đầu tiên từ DEST_BASE_START_ROW
        private int FindFirstEmptyRowFromBase(Worksheet ws)
        {
            int r = DEST_BASE_START_ROW;
            // At most 50000 rows are checked. If all of them are filled, the row after them
            // (50300) is returned unchecked.
            int guard = 50000; // tránh loop vô tận
            int count = 0;
            while (count < guard)
            {
                if (RowIsCompletelyEmpty(ws, r))
                    return r;
                r++;
                count++;
            }
            return r; // nếu không tìm thấy trong guard, trả về r (could be very large)
        }

        // kiểm tra row có hoàn toàn rỗng trên vài cột kiểm tra nhanh (B, C)
        private bool RowIsCompletelyEmpty(Worksheet ws, int row)
        {
            try
            {
                object b = ws.Cells[row, 2].Value2;
                if (b != null && !string.IsNullOrWhiteSpace(b.ToString())) return false;
                object c = ws.Cells[row, 3].Value2;
                if (c != null && !string.IsNullOrWhiteSpace(c.ToString())) return false;
                return true;
            }
            catch { return false; }
        }
    }
}
