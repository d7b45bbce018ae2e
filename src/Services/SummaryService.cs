/*
 * Builds violation summary sheets in the active Excel workbook through Office Interop. RunTongHop
 * reads the workbook's type and either totals a weekly workbook's day sheets into a "Tổng hợp"
 * sheet, or, for a monthly workbook, reads the "Tổng hợp" sheets of weekly files in a chosen
 * folder into "Tổng hợp NM" and "Tổng hợp VP". Both paths gather per-employee ViolationSummary
 * values in dictionaries keyed by the employee number text. They then share the same
 * get-or-create, header, data and formatting steps. The weekly path unprotects the day sheets
 * first and relies on LockDaySheets at the end to filter and protect them again.
 */
using cyrovo.Helpers;
using cyrovo.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace cyrovo.Services
{
    public class SummaryService
    {
        /// <summary>
        /// Names are compared after trimming and lowercasing, so entries must stay lowercase. "tổng
        /// hợp" is the sheet this class writes, so a rerun never reads its own output as a day
        /// sheet.
        /// </summary>
        private readonly string[] ignoreSheets = { "tổng hợp", "mẫu trắng", "ds phòng ban", "tênpb", "bảng đối chiếu ra vào" };
        /// <summary>
        /// The same password unprotects the day sheets in ChayTongHopTuan and protects them again
        /// in LockDaySheets.
        /// </summary>
        private readonly string password = "<SHEET_PASSWORD>";

        /// <summary>
        /// Entry point: checks that a workbook is open and has one of three known types, then picks
        /// the weekly or the monthly path. Any other type, or none, stops with an error before
        /// anything is changed.
        /// </summary>
        public void RunTongHop(Application application)
        {
            Workbook workbook = application.ActiveWorkbook;
            if (workbook == null)
            {
                UiHelper.ShowError("Không tìm thấy file Excel đang mở.", "Lỗi");
                return;
            }

            string excelType = ExcelMetadataHelper.GetWorkbookExcelType(workbook);
            var validTypes = new[] { "rvnm", "rvvp", "rvth" };
            if (excelType == null || !validTypes.Contains(excelType))
            {
                UiHelper.ShowError("Cấu trúc file không phù hợp", "Lỗi");
                return;
            }

            // "rvnm" and "rvvp" are weekly workbooks with day sheets; "rvth" is the monthly
            // workbook that collects them.
            if (excelType == "rvnm" || excelType == "rvvp")
            {
                ChayTongHopTuan(workbook);
            }
            else if (excelType == "rvth")
            {
                ChayTongHopThang(workbook);
            }
        }

        /// <summary>
        /// The order matters: sheets are unprotected and unfiltered first, then read, then the
        /// summary is written, and only then are the day sheets filtered and protected again.
        /// </summary>
        private void ChayTongHopTuan(Workbook workbook)
        {
            Sheets worksheets = workbook.Worksheets;
            var violationSummary = new Dictionary<string, ViolationSummary>();
            var validSheetNames = new List<string>();

            foreach (Worksheet sheet in worksheets)
            {
                // Original names are kept for lookup below; only the comparison uses the trimmed
                // lowercase form.
                var sheetName = sheet.Name.Trim().ToLower();
                if (Array.IndexOf(ignoreSheets, sheetName) >= 0)
                    continue;

                validSheetNames.Add(sheet.Name);

                // Bỏ bảo vệ tạm thời và tắt autofilter nếu có
                try
                {
                    // Failures are ignored, so a sheet that is not protected, or one the password
                    // does not open, is still read.
                    sheet.Unprotect(password);
                }
                catch { }

                if (sheet.AutoFilter != null)
                {
                    try { sheet.AutoFilterMode = false; } catch { }
                }
            }

            CollectViolationData(worksheets, validSheetNames, violationSummary);
            CreateWeeklySummarySheet(workbook, violationSummary);
            LockDaySheets(workbook, validSheetNames);

            UiHelper.ShowInfo("Đã tổng hợp xong vi phạm tuần!", "Thông báo");
        }

        /// <summary>
        /// Sums every day sheet's rows into the summary, so an employee who appears on several days
        /// gets one entry with the counts added. Row 1 is taken as the header; column 2 holds the
        /// employee number, 3 the name, 5 the department and 14 the violation text.
        /// </summary>
        private void CollectViolationData(Sheets sheets, List<string> sheetNames, Dictionary<string, ViolationSummary> summary)
        {
            foreach (string sheetName in sheetNames)
            {
                var sheet = sheets[sheetName] as Worksheet;
                if (sheet == null)
                    continue;

                var usedRange = sheet.UsedRange;
                if (usedRange == null)
                    continue;

                int rowCount = usedRange.Rows.Count;

                for (int row = 2; row <= rowCount; row++)
                {
                    object danhSoObj = sheet.Cells[row, 2].Value2;
                    object hoTenObj = sheet.Cells[row, 3].Value2;
                    object boPhanObj = sheet.Cells[row, 5].Value2;
                    object viPhamObj = sheet.Cells[row, 14].Value2;

                    string danhSo = danhSoObj?.ToString();
                    // Rows without an employee number are skipped, which also passes over blank
                    // rows inside the used range.
                    if (string.IsNullOrWhiteSpace(danhSo))
                        continue;

                    string hoTen = hoTenObj?.ToString() ?? "";
                    string boPhan = boPhanObj?.ToString() ?? "";
                    string viPham = viPhamObj?.ToString() ?? "";

                    // "#N/A" is the text a failed lookup leaves in the violation column; Value2 gives
                    // such an error as an Int32 error code. Such rows, and rows with no violations,
                    // add nothing and create no entry for the employee.
                    if (string.IsNullOrWhiteSpace(viPham) || viPham == "#N/A" || viPhamObj is int)
                        continue;

                    ViolationSummary parsed = ParseViolations(viPham);

                    // The first row seen for an employee supplies the name and department; later
                    // counts are merged in through Add.
                    if (!summary.ContainsKey(danhSo))
                        summary[danhSo] = new ViolationSummary(hoTen, boPhan, 0, 0, 0);

                    summary[danhSo] = summary[danhSo].Add(parsed);
                }
            }
        }

        /// <summary>
        /// Splits the violation text on ';' and counts each entry by keyword. For "Trễ;Vắng;Không
        /// chấm công" this gives khongChamCong 1, treSom 1, vang 1. An entry is tested against all
        /// three keywords, so it can count in more than one category, but at most once in each; "về
        /// sớm trễ" adds 1 to treSom only.
        /// </summary>
        private ViolationSummary ParseViolations(string viPham)
        {
            int khongChamCong = 0;
            int treSom = 0;
            int vang = 0;

            var violations = viPham.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var v in violations)
            {
                string lower = v.ToLower();
                if (lower.Contains("không chấm")) khongChamCong++;
                if (lower.Contains("trễ") || lower.Contains("sớm")) treSom++;
                if (lower.Contains("vắng")) vang++;
            }

            // Name and department are left empty here; the caller supplies them when it creates
            // the employee's entry.
            return new ViolationSummary("", "", khongChamCong, treSom, vang);
        }

        /// <summary>
        /// Employees are listed by TotalViolations, highest first; ties keep the dictionary's
        /// order.
        /// </summary>
        private void CreateWeeklySummarySheet(Workbook workbook, Dictionary<string, ViolationSummary> summary)
        {
            Worksheet targetSheet = GetOrCreateSummarySheet(workbook, "Tổng hợp");
            WriteHeaders(targetSheet);
            var sortedData = summary.OrderByDescending(kv => kv.Value.TotalViolations).ToList();
            WriteViolationData(targetSheet, sortedData);
            FormatSummarySheet(targetSheet, sortedData.Count);
        }

        /// <summary>
        /// The column layout written here is the one ReadMonthlySummaryData reads back from weekly
        /// files, so the two must change together.
        /// </summary>
        private void WriteHeaders(Worksheet sheet)
        {
            sheet.Cells[1, 1].Value2 = "Danh số";
            sheet.Cells[1, 2].Value2 = "Họ tên";
            sheet.Cells[1, 3].Value2 = "Bộ phận";
            sheet.Cells[1, 4].Value2 = "Không chấm công";
            sheet.Cells[1, 5].Value2 = "Trễ/sớm";
            sheet.Cells[1, 6].Value2 = "Vắng";
            sheet.Cells[1, 7].Value2 = "Tổng vi phạm (không tính vắng)";
        }

        private void WriteViolationData(Worksheet sheet, List<KeyValuePair<string, ViolationSummary>> sortedData)
        {
            int row = 2;
            foreach (var kv in sortedData)
            {
                sheet.Cells[row, 1].Value2 = kv.Key;
                sheet.Cells[row, 2].Value2 = kv.Value.HoTen;
                sheet.Cells[row, 3].Value2 = kv.Value.BoPhan;
                sheet.Cells[row, 4].Value2 = kv.Value.KhongChamCong;
                sheet.Cells[row, 5].Value2 = kv.Value.TreSom;
                sheet.Cells[row, 6].Value2 = kv.Value.Vang;
                sheet.Cells[row, 7].Value2 = kv.Value.TotalViolations;
                row++;
            }
        }

        /// <summary>
        /// Finds the sheet by trimmed, case-insensitive name, or adds it after the last sheet. An
        /// existing sheet is cleared of values and formats, so rows and colors from an earlier run
        /// do not remain.
        /// </summary>
        private Worksheet GetOrCreateSummarySheet(Workbook workbook, string sheetName)
        {
            Worksheet sheet = null;
            foreach (Worksheet sh in workbook.Worksheets)
            {
                if (sh.Name.Trim().ToLower() == sheetName.ToLower())
                {
                    sheet = sh;
                    break;
                }
            }

            if (sheet == null)
            {
                sheet = (Worksheet)workbook.Worksheets.Add(After: workbook.Worksheets[workbook.Worksheets.Count]);
                sheet.Name = sheetName;
            }
            else
            {
                sheet.Cells.Clear();
            }

            return sheet;
        }

        /// <summary>
        /// With no data rows the sheet keeps its plain headers and nothing is formatted. Otherwise
        /// the table spans A1 to G(count+1); with 5 employees that is A1:G6.
        /// </summary>
        private void FormatSummarySheet(Worksheet sheet, int dataRowCount)
        {
            if (dataRowCount <= 0)
                return;

            int lastRow = dataRowCount + 1;

            Range range = sheet.Range[$"A1:G{lastRow}"];
            Range headerRange = sheet.Range["A1:G1"];

            // Header: in đậm + nền vàng nhạt
            headerRange.Font.Bold = true;
            headerRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightYellow);

            // Đường viền thường cho toàn bộ bảng
            range.Borders.LineStyle = XlLineStyle.xlContinuous;
            range.Borders.Weight = XlBorderWeight.xlThin;

            // Tô nền cho các dòng có vi phạm (tổng vi phạm > 3)
            for (int r = 2; r <= lastRow; r++)
            {
                object tongViPhamObj = sheet.Cells[r, 7].Value2;
                // Only the total cell in column 7 is colored, and only when the total is 4 or
                // more.
                if (tongViPhamObj != null && Convert.ToInt32(tongViPhamObj) > 3)
                {
                    sheet.Cells[r, 7].Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightCoral);
                }
            }

            // Tự động điều chỉnh độ rộng cột
            range.Columns.AutoFit();

            // Bật AutoFilter cho hàng tiêu đề
            try
            {
                if (sheet.AutoFilterMode)
                {
                    sheet.AutoFilterMode = false;
                }
                // AutoFilter is applied through Select and Selection, which changes the user's
                // selection and requires the sheet to be active: on a rerun it may not be.
                sheet.Activate();
                sheet.Range["A1:G1"].Select();
                sheet.Application.Selection.AutoFilter();
            }
            catch
            {
                // Ignore if AutoFilter fails
            }
        }

        /// <summary>
        /// For each day sheet read earlier: turns AutoFilter on if it is off and the sheet has more
        /// than a header row, then protects it with filtering, sorting, row insertion and deletion
        /// and formatting still allowed.
        /// </summary>
        private void LockDaySheets(Workbook workbook, List<string> sheetNames)
        {
            foreach (string sheetName in sheetNames)
            {
                Worksheet sheet = workbook.Worksheets[sheetName] as Worksheet;
                if (sheet == null)
                    continue;

                // Áp dụng AutoFilter nếu cần
                try
                {
                    if (!sheet.AutoFilterMode)
                    {
                        var usedRange = sheet.UsedRange;
                        if (usedRange != null && usedRange.Rows.Count > 1)
                        {
                            var excelApp = workbook.Application;
                            var oldActiveSheet = excelApp.ActiveSheet;

                            sheet.Activate();
                            sheet.Range["A1"].Select();
                            // Ctrl+Shift+L toggles AutoFilter in Excel. Keystrokes go to the
                            // active window, which is why the sheet is activated first and the
                            // toggle is only sent when filtering is off. The short pause gives
                            // Excel time to handle the keys before the previous sheet is made
                            // active again.
                            System.Windows.Forms.SendKeys.SendWait("^+l");
                            System.Threading.Thread.Sleep(100);

                            if (oldActiveSheet != null && oldActiveSheet != sheet)
                            {
                                oldActiveSheet.Activate();
                            }
                        }
                    }
                }
                catch
                {
                    // Ignore
                }

                try
                {
                    // Any failure to protect is ignored and the loop moves on to the next sheet.
                    sheet.Protect(password, AllowFormattingCells: true, AllowFormattingRows: true, AllowInsertingRows: true, AllowDeletingRows: true, AllowSorting: true, AllowFiltering: true);
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Asks for a folder of weekly files; cancelling stops without changes.
        /// </summary>
        private void ChayTongHopThang(Workbook workbook)
        {
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowser.Description = "Chọn thư mục chứa các file tổng hợp tuần";

            if (folderBrowser.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string folderPath = folderBrowser.SelectedPath;
            // Only the top folder is searched. The wildcard also matches .xls and .xlsb, so the
            // filter keeps just .xlsx and .xlsm.
            var excelFiles = Directory.GetFiles(folderPath, "*.xls*")
                                      .Where(f => f.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ||
                                                  f.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase))
                                      .ToArray();

            if (excelFiles.Length == 0)
            {
                UiHelper.ShowInfo("Không tìm thấy file Excel nào trong thư mục đã chọn.", "Thông báo");
                return;
            }

            // Factory ("rvnm") and office ("rvvp") totals are kept apart and written to separate
            // sheets.
            var summaryNM = new Dictionary<string, ViolationSummary>();
            var summaryVP = new Dictionary<string, ViolationSummary>();

            ProcessMonthlyFiles(excelFiles, summaryNM, summaryVP, workbook.Application);

            // A sheet is only created or cleared when its type had data, so a sheet from an
            // earlier run for a type with no data now is left as it was.
            if (summaryNM.Count > 0)
            {
                CreateMonthlySummarySheet(workbook, summaryNM, "Tổng hợp NM");
            }

            if (summaryVP.Count > 0)
            {
                CreateMonthlySummarySheet(workbook, summaryVP, "Tổng hợp VP");
            }

            // The count is every file found, including files that were skipped for their type or a
            // missing summary sheet.
            UiHelper.ShowInfo($"Đã tổng hợp xong vi phạm tháng từ {excelFiles.Length} file!", "Thông báo");
        }

        /// <summary>
        /// Reads each file's "Tổng hợp" sheet into the dictionary for its type. Files of any other
        /// type, including "rvth", are skipped. An error in one file shows a warning and processing
        /// goes on with the next.
        /// </summary>
        private void ProcessMonthlyFiles(string[] excelFiles, Dictionary<string, ViolationSummary> summaryNM, Dictionary<string, ViolationSummary> summaryVP, Application application)
        {
            foreach (string filePath in excelFiles)
            {
                // Files are opened read-only and closed without saving, also when reading one
                // fails. A file the user already has open, such as the monthly workbook itself,
                // is read as it is and stays open.
                Workbook opened = ExcelMetadataHelper.FindOpenWorkbook(application, filePath);
                Workbook weeklyWorkbook = null;
                try
                {
                    weeklyWorkbook = opened ?? application.Workbooks.Open(filePath, ReadOnly: true);
                    string excelType = ExcelMetadataHelper.GetWorkbookExcelType(weeklyWorkbook);

                    if (excelType != "rvnm" && excelType != "rvvp")
                    {
                        if (opened == null) weeklyWorkbook.Close(false);
                        continue;
                    }

                    Worksheet tongHopSheet = null;
                    foreach (Worksheet sheet in weeklyWorkbook.Worksheets)
                    {
                        if (sheet.Name.Trim().ToLower() == "tổng hợp")
                        {
                            tongHopSheet = sheet;
                            break;
                        }
                    }

                    if (tongHopSheet == null)
                    {
                        if (opened == null) weeklyWorkbook.Close(false);
                        continue;
                    }

                    // Any type that is not "rvnm" here can only be "rvvp", because other types
                    // were skipped above.
                    var targetSummary = excelType == "rvnm" ? summaryNM : summaryVP;
                    ReadMonthlySummaryData(tongHopSheet, targetSummary);

                    if (opened == null) weeklyWorkbook.Close(false);
                }
                catch (Exception ex)
                {
                    if (opened == null) try { weeklyWorkbook?.Close(false); } catch { }
                    UiHelper.ShowWarning($"Lỗi khi xử lý file {Path.GetFileName(filePath)}: {ex.Message}", "Lỗi");
                }
            }
        }

        /// <summary>
        /// Adds each row of a weekly summary to the monthly totals, so an employee found in several
        /// weeks gets the sum. Column 7 is not read; the total comes from the merged counts.
        /// </summary>
        private void ReadMonthlySummaryData(Worksheet tongHopSheet, Dictionary<string, ViolationSummary> targetSummary)
        {
            var usedRange = tongHopSheet.UsedRange;
            if (usedRange == null)
                return;

            int rowCount = usedRange.Rows.Count;

            for (int r = 2; r <= rowCount; r++)
            {
                object danhSoObj = tongHopSheet.Cells[r, 1].Value2;
                object hoTenObj = tongHopSheet.Cells[r, 2].Value2;
                object boPhanObj = tongHopSheet.Cells[r, 3].Value2;
                object khongChamObj = tongHopSheet.Cells[r, 4].Value2;
                object treSomObj = tongHopSheet.Cells[r, 5].Value2;
                object vangObj = tongHopSheet.Cells[r, 6].Value2;

                string danhSo = danhSoObj?.ToString();
                if (string.IsNullOrWhiteSpace(danhSo))
                    continue;

                string hoTen = hoTenObj?.ToString() ?? "";
                string boPhan = boPhanObj?.ToString() ?? "";
                // Value2 gives numbers as doubles, and Convert.ToInt32 rounds them; an empty cell
                // counts as 0. Text that is not a number throws, the caller reports the file, and
                // rows already added from that sheet stay in the totals.
                int khongCham = Convert.ToInt32(khongChamObj ?? 0);
                int treSom = Convert.ToInt32(treSomObj ?? 0);
                int vang = Convert.ToInt32(vangObj ?? 0);

                if (!targetSummary.ContainsKey(danhSo))
                    targetSummary[danhSo] = new ViolationSummary(hoTen, boPhan, 0, 0, 0);

                targetSummary[danhSo] = targetSummary[danhSo].Add(new ViolationSummary("", "", khongCham, treSom, vang));
            }
        }

        /// <summary>
        /// The same steps as the weekly summary, written to the sheet named by the caller.
        /// </summary>
        private void CreateMonthlySummarySheet(Workbook workbook, Dictionary<string, ViolationSummary> summary, string sheetName)
        {
            Worksheet targetSheet = GetOrCreateSummarySheet(workbook, sheetName);
            WriteHeaders(targetSheet);
            var sortedData = summary.OrderByDescending(kv => kv.Value.TotalViolations).ToList();
            WriteViolationData(targetSheet, sortedData);
            FormatSummarySheet(targetSheet, sortedData.Count);
        }
    }
}
