/*
 * Copies daily attendance hours from a daily timesheet workbook into the summary sheet of a
 * matching summary workbook in Excel, and passes the newer pair of file types to CongNhanService.
 * CopyNgayCong reads the active workbook's type stamp and picks the path. For the traditional
 * pair, the missing partner is looked for among open workbooks, then in the active file's folder,
 * then through a file dialog. After the pair is checked and the user confirms, rows 7 to 700 of
 * the summary sheet are cleared and each daily sheet's rows are appended in turn, with a shaded
 * separator after every sheet that gave data. Hours for seven days are split into day-shift and
 * night-shift columns, with anything over 12 hours moved to an overtime column.
 */
using System;
using MSExcel = Microsoft.Office.Interop.Excel;
using WinForms = System.Windows.Forms;
using DrawingColor = System.Drawing.Color;
using System.IO;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    /// <summary>
    /// Its only field is the CongNhanService used for the newer file pair; everything else is
    /// passed in on each call.
    /// </summary>
    public class CongNhatService
    {
        /// <summary>
        /// Type stamps compared with ExcelMetadataHelper.GetWorkbookExcelType results; these two
        /// form the traditional pair that this class copies between.
        /// </summary>
        private const string DAILY_TIMESHEET_TYPE = "bangccn";
        private const string SUMMARY_TIMESHEET_TYPE = "chotluongcn";

        // File types for the new module
        private const string NEW_DAILY_TYPE = "csltl";
        /// <summary>
        /// These two are only recognised here and routed to CongNhanService.ExecuteNewModule; this
        /// class never copies them itself.
        /// </summary>
        private const string NEW_SUMMARY_TYPE = "lcntn";

        /// <summary>
        /// First data row read in every daily sheet; rows above it are never read as data.
        /// </summary>
        private const int DAILY_START_ROW = 4;
        /// <summary>
        /// First row written in the summary sheet; the hardcoded ranges in ClearOldSummaryData also
        /// start at row 7 and do not read this constant.
        /// </summary>
        private const int SUMMARY_START_ROW = 7;

        private readonly CongNhanService _congNhanService;

        public CongNhatService()
        {
            _congNhanService = new CongNhanService();
        }

        /// <summary>
        /// Entry point: an empty or unrecognised stamp on the active workbook only shows the list
        /// of supported files. Any exception that escapes either module is caught here and replaced
        /// by one general error message, so callers never see it.
        /// </summary>
        public void CopyNgayCong(MSExcel.Application application)
        {
            try
            {
                string currentFileType = ExcelMetadataHelper.GetWorkbookExcelType(application?.ActiveWorkbook);
                if (string.IsNullOrEmpty(currentFileType))
                {
                    ShowUnsupportedFileMessage();
                    return;
                }

                ModuleType moduleType = DetermineModuleType(currentFileType);
                if (moduleType == ModuleType.Unsupported)
                {
                    ShowUnsupportedFileMessage();
                    return;
                }

                switch (moduleType)
                {
                    case ModuleType.Traditional:
                        ExecuteTraditionalModule(application, currentFileType);
                        break;
                    case ModuleType.NewType:
                        _congNhanService.ExecuteNewModule(application, currentFileType);
                        break;
                }
            }
            catch (Exception)
            {
                UiHelper.ShowError(
                    "Đã xảy ra lỗi trong quá trình sao chép ngày công.\n\n" +
                    "Vui lòng thử lại hoặc liên hệ bộ phận IT để được hỗ trợ.",
                    "Lỗi");
            }
        }

        /// <summary>
        /// Exact, case-sensitive string match: a stamp differing only in letter case, or any other
        /// value, gives Unsupported.
        /// </summary>
        private ModuleType DetermineModuleType(string fileType)
        {
            if (fileType == DAILY_TIMESHEET_TYPE || fileType == SUMMARY_TIMESHEET_TYPE)
            {
                return ModuleType.Traditional;
            }
            else if (fileType == NEW_DAILY_TYPE || fileType == NEW_SUMMARY_TYPE)
            {
                return ModuleType.NewType;
            }

            return ModuleType.Unsupported;
        }

        /// <summary>
        /// Shown both for an empty stamp and for an unrecognised one; it lists the four supported
        /// file kinds in the same grouping as DetermineModuleType.
        /// </summary>
        private void ShowUnsupportedFileMessage()
        {
            UiHelper.ShowWarning(
                "Để sử dụng tính năng này, bạn cần mở một trong các loại file sau:\n\n" +
                "Công nhật:\n" +
                "1. Bảng chấm công ngày\n" +
                "2. Bảng chấm công tổng hợp\n\n" +
                "Công nhân:\n" +
                "3. Chốt sản lượng tính lương\n" +
                "4. Lương công nhân theo ngày",
                "Loại file không hỗ trợ");
        }

        /// <summary>
        /// Only daily or summary stamps reach here, so the else branch can treat anything not daily
        /// as the summary file. The active workbook fixes one side and FindOrSelectFile supplies
        /// the other; a null result falls through to ValidateTraditionalFilePair, which reports it.
        /// Exceptions thrown later by the copy itself, such as a missing target sheet or a bad
        /// daily row, also land in this catch and are shown with their message after the search
        /// text held in expectedFileInfo.
        /// </summary>
        private void ExecuteTraditionalModule(MSExcel.Application application, string currentFileType)
        {
            MSExcel.Workbook dailyWorkbook = null;
            MSExcel.Workbook summaryWorkbook = null;
            string expectedFileInfo = "";

            try
            {
                if (currentFileType == DAILY_TIMESHEET_TYPE)
                {
                    // User is in daily file, need to find summary file
                    dailyWorkbook = application.ActiveWorkbook;
                    expectedFileInfo = "Đang tìm file bảng chấm công tổng hợp...";
                    summaryWorkbook = FindOrSelectFile(application, dailyWorkbook, SUMMARY_TIMESHEET_TYPE);
                }
                else
                {
                    // User is in summary file, need to find daily file
                    summaryWorkbook = application.ActiveWorkbook;
                    expectedFileInfo = "Đang tìm file bảng chấm công ngày...";
                    dailyWorkbook = FindOrSelectFile(application, summaryWorkbook, DAILY_TIMESHEET_TYPE);
                }

                if (!ValidateTraditionalFilePair(dailyWorkbook, summaryWorkbook)) return;
                ExecuteTraditionalCopy(dailyWorkbook, summaryWorkbook);
            }
            catch (Exception ex)
            {
                UiHelper.ShowError("Lỗi khi tìm file cần thiết.\n\n" + expectedFileInfo + "\n\n" + ex.Message, "Lỗi");
            }
        }

        /// <summary>
        /// Nothing is written unless the user answers Yes. The progress form is closed once on
        /// success before the result message, so it does not sit over that box, and again in
        /// finally so an exception from the copy does not leave it on screen. The sheet count in
        /// the message counts every worksheet of the daily workbook, including ones that gave no
        /// rows.
        /// </summary>
        private void ExecuteTraditionalCopy(MSExcel.Workbook dailyWorkbook, MSExcel.Workbook summaryWorkbook)
        {
            string dailyFileName = GetWorkbookNameSafely(dailyWorkbook, "File bảng chấm công ngày");
            string summaryFileName = GetWorkbookNameSafely(summaryWorkbook, "File bảng chấm công tổng hợp");

            if (!ConfirmCopyOperation(dailyFileName, summaryFileName)) return;

            WinForms.Form processingForm = ShowProgressMessage("Đang sao chép dữ liệu ngày công...");

            try
            {
                int copiedData = CopyDataFromDailyToSummary(dailyWorkbook, summaryWorkbook);

                processingForm?.Close();

                UiHelper.ShowInfo(
                    $"Đã sao chép dữ liệu ngày công thành công!\n\n" +
                    $"Tổng số dòng đã sao chép: {copiedData}\n" +
                    $"Từ {dailyWorkbook.Worksheets.Count} sheet trong file '{dailyFileName}'",
                    "Sao chép thành công");
            }
            finally
            {
                processingForm?.Close();
            }
        }

        /// <summary>
        /// Rejects a missing side before reading any stamp, then accepts the two traditional stamps
        /// in either order; for example two daily files, or a summary file paired with a
        /// newer-module file, fail with both stamps shown.
        /// </summary>
        private bool ValidateTraditionalFilePair(MSExcel.Workbook file1, MSExcel.Workbook file2)
        {
            if (file1 == null || file2 == null)
            {
                UiHelper.ShowError(
                    "Không thể tìm thấy file cần thiết để thực hiện sao chép.\n\n" +
                    "Vui lòng đảm bảo:\n" +
                    "1. Cả 2 file đều có sẵn trong cùng thư mục\n" +
                    "2. Hoặc mở sẵn cả 2 file trong Excel\n" +
                    "3. Cặp file phải có cùng loại",
                    "Lỗi");
                return false;
            }

            string type1 = ExcelMetadataHelper.GetWorkbookExcelType(file1);
            string type2 = ExcelMetadataHelper.GetWorkbookExcelType(file2);

            bool isValidPair = (type1 == DAILY_TIMESHEET_TYPE && type2 == SUMMARY_TIMESHEET_TYPE) ||
                               (type1 == SUMMARY_TIMESHEET_TYPE && type2 == DAILY_TIMESHEET_TYPE);

            if (!isValidPair)
            {
                UiHelper.ShowError(
                    $"Cặp file không khớp với nhau.\n\nĐang có: {type1} và {type2}\nCần có: {DAILY_TIMESHEET_TYPE} và {SUMMARY_TIMESHEET_TYPE}\n\n" +
                    "Vui lòng đảm bảo mở đúng cặp file thuộc module truyền thống.", "Lỗi cặp file");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception while reading Name yields the given label instead, so the confirmation
        /// text can always be built.
        /// </summary>
        private string GetWorkbookNameSafely(MSExcel.Workbook workbook, string defaultName)
        {
            try { return workbook.Name; } catch { return defaultName; }
        }

        /// <summary>
        /// Returns true only for Yes; answering No or closing the box cancels the copy before
        /// anything is changed.
        /// </summary>
        private bool ConfirmCopyOperation(string sourceName, string targetName)
        {
            WinForms.DialogResult result = UiHelper.ShowYesNo(
                $"Bạn có chắc chắn muốn sao chép dữ liệu từ:\nFile nguồn: {sourceName}\nĐến file đích: {targetName}\n\n" +
                "Dữ liệu hiện tại trong file đích có thể bị ghi đè.", "Xác nhận sao chép");

            return result == WinForms.DialogResult.Yes;
        }

        /// <summary>
        /// Tries three sources in order and returns the first workbook whose stamp equals
        /// expectedType: open workbooks, then Excel files in the current workbook's folder, then a
        /// file dialog. An error on one candidate is ignored and the search moves on, while an
        /// error in the folder scan as a whole skips straight to the dialog. The current workbook
        /// cannot match in the first loop, because its own stamp is the other type of the pair.
        /// </summary>
        private MSExcel.Workbook FindOrSelectFile(MSExcel.Application application, MSExcel.Workbook currentWorkbook, string expectedType)
        {
            // Search opened workbooks first
            foreach (MSExcel.Workbook wb in application.Workbooks)
            {
                try
                {
                    if (ExcelMetadataHelper.GetWorkbookExcelType(wb) == expectedType)
                    {
                        return wb;
                    }
                }
                catch {}
            }

            // Try to find a matching workbook in the same directory
            try
            {
                string currentPath = currentWorkbook.FullName;
                string directory = Path.GetDirectoryName(currentPath);
                // The *.xls* pattern matches .xls, .xlsx, .xlsm and similar extensions, and only
                // this folder is searched, not its subfolders.
                string[] files = Directory.GetFiles(directory, "*.xls*", SearchOption.TopDirectoryOnly);

                foreach (string file in files)
                {
                    // Skips the current workbook itself; the comparison ignores case, as Windows
                    // paths do.
                    if (string.Equals(file, currentPath, StringComparison.OrdinalIgnoreCase)) continue;

                    try
                    {
                        // Each candidate is opened for real to read its type stamp. A match stays
                        // open and is returned; any other file is closed without saving, unless
                        // the user already had it open.
                        MSExcel.Workbook opened = ExcelMetadataHelper.FindOpenWorkbook(application, file);
                        // UpdateLinks 0 opens without refreshing external links, false opens the
                        // file read-write, and AddToMru false keeps it out of Excel's recent-files
                        // list.
                        MSExcel.Workbook wb = opened ?? application.Workbooks.Open(file, 0, false, Notify: false, AddToMru: false);
                        string type = ExcelMetadataHelper.GetWorkbookExcelType(wb);
                        if (type == expectedType)
                        {
                            return wb;
                        }
                        else if (opened == null)
                        {
                            wb.Close(false);
                        }
                    }
                    catch {}
                }
            }
            catch {}

            // Fallback to dialog
            return SelectFileWithDialog(GetDialogTitle(expectedType), expectedType, application);
        }

        /// <summary>
        /// Gives a specific dialog title for the two traditional types; any other type gets a
        /// generic title.
        /// </summary>
        private string GetDialogTitle(string fileType)
        {
            if (fileType == DAILY_TIMESHEET_TYPE) return "Chọn file bảng chấm công ngày";
            if (fileType == SUMMARY_TIMESHEET_TYPE) return "Chọn file bảng chấm công tổng hợp";
            return "Chọn file Excel";
        }

        /// <summary>
        /// Builds a small modeless window with one centred label. Show does not block, so the copy
        /// starts right after; Refresh paints the label now, because the thread then stays busy
        /// with the copy and would not repaint until it ends. Returns null if the form cannot be
        /// built, which is why callers close it with null-conditional calls.
        /// </summary>
        private WinForms.Form ShowProgressMessage(string message)
        {
            try
            {
                WinForms.Form form = new WinForms.Form { Text = "Đang xử lý...", Size = new System.Drawing.Size(300, 100), StartPosition = WinForms.FormStartPosition.CenterScreen, FormBorderStyle = WinForms.FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
                WinForms.Label label = new WinForms.Label { Text = message, Dock = WinForms.DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
                
                form.Controls.Add(label);
                form.Show();
                form.Refresh();
                return form;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The target is the first worksheet whose sheet stamp equals chotcongnhat, ignoring case;
        /// sheets whose stamp cannot be read are skipped, and finding none throws. Returns the
        /// number of employee rows written, without separator rows. For example, daily sheets
        /// giving 3, 0 and 2 rows fill rows 7 to 9, separator 10, rows 11 to 12, separator 13, and
        /// return 5.
        /// </summary>
        private int CopyDataFromDailyToSummary(MSExcel.Workbook dailyWorkbook, MSExcel.Workbook summaryWorkbook)
        {
            // Find target worksheet in summary workbook by stamp first.
            MSExcel.Worksheet summarySheet = null;
            foreach (MSExcel.Worksheet ws in summaryWorkbook.Worksheets)
            {
                try
                {
                    string sheetType = ExcelMetadataHelper.GetSheetType(ws);
                    if (string.Equals(sheetType, "chotcongnhat", StringComparison.OrdinalIgnoreCase))
                    {
                        summarySheet = ws;
                        break;
                    }
                }
                catch {}
            }

            if (summarySheet == null)
            {
                throw new Exception("Không tìm thấy sheet đích phù hợp file bảng chấm công tổng hợp. Vui lòng kiểm tra lại file đích.");
            }

            // If cell Y1 holds a date, write the pay cycle label "KỲ {n}" into cell T1.
            try
            {
                // Y1 may come back as a DateTime, as an OLE Automation serial number, which is how
                // Value2 returns dates, or as text; each becomes a date with no time part. Text is
                // parsed with the current culture's rules, and a failure of any kind leaves T1 as
                // it was while the copy goes on.
                object y1Value = summarySheet.Cells[1, 25].Value2; // Column Y = 25
                DateTime y1Date = DateTime.MinValue;
                bool hasDate = false;

                if (y1Value is DateTime dateValue)
                {
                    y1Date = dateValue.Date;
                    hasDate = true;
                }
                else if (y1Value is double serial)
                {
                    y1Date = DateTime.FromOADate(serial).Date;
                    hasDate = true;
                }
                else if (y1Value != null)
                {
                    // Try parse string
                    string y1Text = y1Value.ToString();
                    if (DateTime.TryParse(y1Text, out DateTime parsedY1))
                    {
                        y1Date = parsedY1.Date;
                        hasDate = true;
                    }
                }

                if (hasDate)
                {
                    // The cycle number comes from ExcelMetadataHelper.GetPayCycle, and the label
                    // goes into column 20 (T) of row 1.
                    int payCycle = ExcelMetadataHelper.GetPayCycle(y1Date);
                    summarySheet.Cells[1, 20].Value2 = $"KỲ {payCycle}";
                }
            }
            catch {}

            int summaryRow = SUMMARY_START_ROW;
            int totalCopiedRows = 0;

            // Start performance optimization
            MSExcel.Application app = dailyWorkbook.Application;
            // Both settings are captured before they change, so finally can restore them even if a
            // daily sheet throws.
            bool screenUpdatingOriginal = app.ScreenUpdating;
            bool automaticCalc = app.Calculation == MSExcel.XlCalculation.xlCalculationAutomatic;

            try
            {
                app.ScreenUpdating = false;
                // Manual calculation keeps formulas from recalculating after every single cell
                // write.
                app.Calculation = MSExcel.XlCalculation.xlCalculationManual;

                // Runs after the settings change, so the clearing is also done without redraw.
                ClearOldSummaryData(summarySheet);

                foreach (MSExcel.Worksheet dailySheet in dailyWorkbook.Worksheets)
                {
                    int rowsFromThisSheet = ProcessDailySheet(dailySheet, summarySheet, summaryRow);
                    // Consecutive sheets are packed with no gap other than the separator row.
                    summaryRow += rowsFromThisSheet;
                    totalCopiedRows += rowsFromThisSheet;

                    // A sheet that gave no rows gets no separator, so sheets without timesheet
                    // data leave no trace in the summary.
                    if (rowsFromThisSheet > 0)
                    {
                        AddSeparatorRowOptimized(summarySheet, summaryRow, dailySheet.Name);
                        summaryRow++;
                    }
                }
            }
            finally
            {
                app.ScreenUpdating = screenUpdatingOriginal;
                // Calculation is switched back only when it was automatic before the copy; a
                // workbook that was already manual stays manual.
                if (automaticCalc) app.Calculation = MSExcel.XlCalculation.xlCalculationAutomatic;
            }

            return totalCopiedRows;
        }

        private void ClearOldSummaryData(MSExcel.Worksheet summarySheet)
        {
            try
            {
                summarySheet.Range["B7", "D700"].ClearContents();
                summarySheet.Range["I7", "I700"].ClearContents();
                summarySheet.Range["AL7", "BN700"].ClearContents();

                // Reset colors
                // Column DM (117) is the last one a separator row shades.
                MSExcel.Range rng = summarySheet.Range["A7", "DM700"];
                // No fill removes the separator shading left by earlier runs.
                rng.Interior.ColorIndex = MSExcel.XlColorIndex.xlColorIndexNone;
                rng.Font.Bold = false;
            }
            catch {}
        }

        /// <summary>
        /// Walks daily rows from row 4 to the last row of the used range and stops at the first row
        /// whose column 28 (AB) is blank. Rows with nothing in both column 2 and column 4 are
        /// skipped without ending the loop; every other row is copied to the next summary row. The
        /// result is the count of rows copied, which the caller uses to move its row pointer.
        /// </summary>
        private int ProcessDailySheet(MSExcel.Worksheet dailySheet, MSExcel.Worksheet summarySheet, int startRow)
        {
            int currentRow = startRow;
            int dailyDataRow = DAILY_START_ROW;
            int copiedCount = 0;

            try
            {
                MSExcel.Range dailyUsedRange = dailySheet.UsedRange;
                if (dailyUsedRange == null) return 0;
                // UsedRange may not start at row 1, so its start row is added: a used range
                // starting at row 2 with 50 rows ends at row 51.
                int dailyLastRow = dailyUsedRange.Rows.Count + dailyUsedRange.Row - 1;

                while (dailyDataRow <= dailyLastRow)
                {
                    object startCellData = dailySheet.Cells[dailyDataRow, 28].Value2;
                    // A blank AB cell ends the sheet even if later rows hold data.
                    if (startCellData == null || string.IsNullOrWhiteSpace(startCellData.ToString()))
                    {
                        break;
                    }

                    object name = dailySheet.Cells[dailyDataRow, 2].Value2;
                    object code = dailySheet.Cells[dailyDataRow, 4].Value2;

                    bool hasName = name != null && !string.IsNullOrWhiteSpace(name.ToString());
                    bool hasCode = code != null && !string.IsNullOrWhiteSpace(code.ToString());

                    if (!hasName && !hasCode)
                    {
                        dailyDataRow++;
                        continue;
                    }

                    CopyRowData(dailySheet, summarySheet, dailyDataRow, currentRow);
                    currentRow++;
                    dailyDataRow++;
                    copiedCount++;
                }
            }
            catch (Exception)
            {
                // Any error, including one already wrapped by the copy helpers, is replaced by a
                // message naming the sheet and daily row, which ExecuteTraditionalModule then
                // shows.
                throw new Exception($"Lỗi khi xử lý sheet '{dailySheet.Name}' tại dòng {dailyDataRow}. Vui lòng kiểm tra dữ liệu trong sheet này.");
            }

            return copiedCount;
        }

        /// <summary>
        /// Writes employee data first, then hours, both into the same summary row.
        /// </summary>
        private void CopyRowData(MSExcel.Worksheet dailySheet, MSExcel.Worksheet summarySheet, int dailyRow, int summaryRow)
        {
            CopyBasicEmployeeDataOptimized(dailySheet, summarySheet, dailyRow, summaryRow);
            CopyWorkHoursDataOptimized(dailySheet, summarySheet, dailyRow, summaryRow);
        }

        /// <summary>
        /// Daily columns 2, 3, 4 and 6 go to summary columns 2, 3, 4 and 9; values are copied as
        /// raw Value2, so numbers and dates keep their stored form rather than their displayed
        /// text.
        /// </summary>
        private void CopyBasicEmployeeDataOptimized(MSExcel.Worksheet dailySheet, MSExcel.Worksheet summarySheet, int dailyRow, int summaryRow)
        {
            try
            {
                object cardId = dailySheet.Cells[dailyRow, 2].Value2;
                object fullName = dailySheet.Cells[dailyRow, 3].Value2;
                object employeeCode = dailySheet.Cells[dailyRow, 4].Value2;
                object department = dailySheet.Cells[dailyRow, 6].Value2;

                summarySheet.Cells[summaryRow, 2].Value2 = cardId;
                summarySheet.Cells[summaryRow, 3].Value2 = fullName;
                summarySheet.Cells[summaryRow, 4].Value2 = employeeCode;
                summarySheet.Cells[summaryRow, 9].Value2 = department;
            }
            catch (Exception)
            {
                throw new Exception($"Lỗi khi sao chép thông tin nhân viên tại dòng {dailyRow}. Vui lòng kiểm tra dữ liệu cơ bản.");
            }
        }

        /// <summary>
        /// Handles seven days, each with an hours column in the daily sheet (9, 12 and so on up to
        /// 27) and a check-in column two to its left (7 up to 25). Day-shift hours go to summary
        /// column 42 + i and night-shift hours to 60 + i, where i is the day from 0 to 6.
        /// Non-numeric, zero or negative hours are skipped. Up to 12 hours stay in the shift's own
        /// column, and the rest is overtime.
        /// </summary>
        private void CopyWorkHoursDataOptimized(MSExcel.Worksheet dailySheet, MSExcel.Worksheet summarySheet, int dailyRow, int summaryRow)
        {
            try
            {
                int[] workHoursColumns = { 9, 12, 15, 18, 21, 24, 27 };
                int[] dailyCheckInColumns = { 7, 10, 13, 16, 19, 22, 25 };

                object[] workHoursData = new object[7];
                object[] checkInTimes = new object[7];

                // A night shift's overtime goes to the next day's day-shift column, which that
                // day's own hours use too, so the hours written to one cell add up.
                double[] written = new double[67];
                void WriteHours(int column, double value)
                {
                    written[column] += value;
                    summarySheet.Cells[summaryRow, column].Value2 = written[column];
                }

                for (int i = 0; i < 7; i++)
                {
                    workHoursData[i] = dailySheet.Cells[dailyRow, workHoursColumns[i]].Value2;
                    if (workHoursData[i] != null)
                    {
                        // The check-in time is read only for days that have hours, and it decides
                        // day or night shift below.
                        checkInTimes[i] = dailySheet.Cells[dailyRow, dailyCheckInColumns[i]].Value2;
                    }
                }

                for (int i = 0; i < 7; i++)
                {
                    if (workHoursData[i] == null) continue;

                    // The text is parsed with the current culture's number format.
                    if (!double.TryParse(workHoursData[i].ToString(), out double hours) || hours <= 0)
                        continue;

                    bool isNightShift = IsNightShift(checkInTimes[i]);

                    if (hours <= 12)
                    {
                        // Example: 8 hours on day 0 with a 07:00 check-in go to column 42; the
                        // same hours with a 22:00 check-in go to column 60.
                        int targetColumn = isNightShift ? (60 + i) : (42 + i);
                        WriteHours(targetColumn, hours);
                    }
                    else
                    {
                        // Example: a 15-hour day shift on day 2 writes 12 to column 44 and 3 to
                        // column 62.
                        double firstShift = 12;
                        double overtime = hours - 12;

                        int firstShiftColumn = isNightShift ? (60 + i) : (42 + i);
                        WriteHours(firstShiftColumn, firstShift);

                        int overtimeColumn;
                        if (isNightShift)
                        {
                            // Night-shift overtime moves to the next day's day column, wrapping
                            // from the last day to the first: 14 night hours on day 6 put 12 in
                            // column 66 and 2 in column 42. Days are processed in order, so day 0
                            // is already written by then, and the 2 is added to its total through
                            // WriteHours.
                            int nextDayOvertimeIndex = (i + 1) % 7;
                            overtimeColumn = 42 + nextDayOvertimeIndex;
                        }
                        else
                        {
                            // Day-shift overtime goes to the same day's night column.
                            overtimeColumn = 60 + i;
                        }
                        WriteHours(overtimeColumn, overtime);
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception($"Lỗi khi sao chép dữ liệu giờ làm việc tại dòng {dailyRow}. Vui lòng kiểm tra dữ liệu chấm công.");
            }
        }

        /// <summary>
        /// A check-in at or after 14:00, or before 01:00, counts as night shift: 15:00 and 00:30
        /// are night, while 13:59 and 01:00 are not. A double is read as an Excel serial, so 0.625
        /// is 15:00 and counts as night. Null, unreadable text and any conversion error all count
        /// as day shift.
        /// </summary>
        private bool IsNightShift(object checkInTime)
        {
            if (checkInTime == null) return false;

            try
            {
                DateTime timeValue;
                if (checkInTime is DateTime checkInDate)
                {
                    timeValue = checkInDate;
                }
                else if (checkInTime is double serial)
                {
                    timeValue = DateTime.FromOADate(serial);
                }
                else
                {
                    // Text goes through ParseTimeStringOptimized, whose DateTime.MinValue result
                    // marks text that could not be read.
                    string checkInStr = checkInTime.ToString()?.Trim();
                    timeValue = ParseTimeStringOptimized(checkInStr);
                    if (timeValue == DateTime.MinValue) return false;
                }

                TimeSpan timeOfDay = timeValue.TimeOfDay;
                return timeOfDay.TotalHours >= 14 || timeOfDay.TotalHours < 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries four forms in turn and returns the first that works: a TimeSpan string such as
        /// 07:30 placed on today's date, text with the SA or CH markers, a plain hour:minute pair
        /// within 0 to 23 and 0 to 59, and finally any date-time text. IsNightShift uses only the
        /// time of day, so the date part does not matter there. Returns DateTime.MinValue for blank
        /// or unreadable text.
        /// </summary>
        private DateTime ParseTimeStringOptimized(string timeStr)
        {
            if (string.IsNullOrWhiteSpace(timeStr)) return DateTime.MinValue;

            try
            {
                if (TimeSpan.TryParse(timeStr, out TimeSpan timeSpan))
                {
                    return DateTime.Today.Add(timeSpan);
                }

                if (timeStr.Contains("CH") || timeStr.Contains("SA"))
                {
                    // The markers are swapped for AM and PM so that DateTime.TryParse, using the
                    // current culture, can read the text as a 12-hour time.
                    string convertedStr = timeStr.Replace("SA", " AM").Replace("CH", " PM");
                    if (DateTime.TryParse(convertedStr, out DateTime convertedTime))
                        return convertedTime;
                }

                if (timeStr.Contains(":"))
                {
                    string[] parts = timeStr.Split(':');
                    if (parts.Length == 2 && 
                        int.TryParse(parts[0], out int hour) && 
                        int.TryParse(parts[1], out int minute) &&
                        hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, hour, minute, 0);
                    }
                }

                if (DateTime.TryParse(timeStr, out DateTime fullDateTime))
                    return fullDateTime;

                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Writes a label naming the finished sheet into column B, then shades and bolds columns 1
        /// to 117 of that row with a fixed fill colour. Errors are ignored, so a failed separator
        /// does not stop the copy. On the next run ClearOldSummaryData removes both the text and
        /// the formatting.
        /// </summary>
        private void AddSeparatorRowOptimized(MSExcel.Worksheet summarySheet, int row, string sheetName)
        {
            try
            {
                MSExcel.Range separatorCell = summarySheet.Cells[row, 2];
                separatorCell.Value2 = $"--- Kết thúc sheet {sheetName} ---";

                MSExcel.Range rng = summarySheet.Range[summarySheet.Cells[row, 1], summarySheet.Cells[row, 117]];
                rng.Interior.Color = 9498960;
                rng.Font.Bold = true;
            }
            catch {}
        }

        /// <summary>
        /// Asks for one file and reuses it if it is already open, otherwise opens it the same way
        /// as the folder scan. A wrong stamp closes a file this method opened, shows an error and
        /// returns null. A failure to open or a cancelled dialog also returns null, and the
        /// caller's pair check then reports the missing file.
        /// </summary>
        private MSExcel.Workbook SelectFileWithDialog(string title, string expectedType, MSExcel.Application application)
        {
            using (WinForms.OpenFileDialog openFileDialog = new WinForms.OpenFileDialog())
            {
                openFileDialog.Title = title;
                // The filter offers only .xlsx and .xls, fewer extensions than the folder scan's
                // pattern matches.
                openFileDialog.Filter = "Excel Files|*.xlsx;*.xls";
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    try
                    {
                        MSExcel.Workbook opened = ExcelMetadataHelper.FindOpenWorkbook(application, openFileDialog.FileName);
                        MSExcel.Workbook wb = opened ?? application.Workbooks.Open(openFileDialog.FileName, 0, false, Notify: false, AddToMru: false);
                        string type = ExcelMetadataHelper.GetWorkbookExcelType(wb);

                        if (type == expectedType)
                        {
                            return wb;
                        }
                        else
                        {
                            if (opened == null) wb.Close(false);
                            UiHelper.ShowError(
                                "File được chọn không đúng loại.\n\nVui lòng chọn file có đúng định dạng yêu cầu.",
                                "Lỗi loại file");
                        }
                    }
                    catch (Exception)
                    {
                        UiHelper.ShowError(
                            "Không thể mở file được chọn.\n\nVui lòng kiểm tra:\n1. File không bị hỏng\n2. File không đang được mở bởi chương trình khác\n3. Bạn có quyền truy cập file",
                            "Lỗi mở file");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Shows an information message and returns; no workbook is read or changed.
        /// </summary>
        public void PasteNgayCong(MSExcel.Application application, bool valuesOnly = false)
        {
            UiHelper.ShowInfo(
                "Tính năng này đã được tích hợp vào chức năng 'Sao chép ngày công' chính.", 
                "Thông báo");
        }

        /// <summary>
        /// Like PasteNgayCong, shows the same message and leaves the workbook untouched.
        /// </summary>
        public void CopyNgayCongToNewSheet(MSExcel.Application application)
        {
            UiHelper.ShowInfo(
                "Tính năng này đã được tích hợp vào chức năng 'Sao chép ngày công' chính.", 
                "Thông báo");
        }

        /// <summary>
        /// Unsupported is listed first, so it is also the enum's default value.
        /// </summary>
        private enum ModuleType
        {
            Unsupported,
            Traditional,
            NewType
        }
    }
}
