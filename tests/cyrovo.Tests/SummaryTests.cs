/*
 * Checks the weekly and monthly violation summaries built by RunTongHop. The weekly test writes
 * day sheets with DaySheet and reads the Tổng hợp sheet back row by row with Row. The monthly test
 * writes weekly summary files into one folder and reads the per-group totals the run produces.
 * Workbooks differ in the second argument given to Build, and the run's result differs with it.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo.Tests
{
    public class SummaryTests
    {
        /// <summary>A day sheet: B employee number, C name, E department, N violations.</summary>
        private static void DaySheet(XLWorkbook wb, string name, params (string so, string ten, string phong, string viPham)[] rows)
        {
            IXLWorksheet ws = wb.AddWorksheet(name);
            ws.Cell(1, 2).Value = "Danh số";
            ws.Cell(1, 14).Value = "Vi phạm";
            for (int i = 0; i < rows.Length; i++)
            {
                ws.Cell(i + 2, 2).Value = rows[i].so;
                ws.Cell(i + 2, 3).Value = rows[i].ten;
                ws.Cell(i + 2, 5).Value = rows[i].phong;
                ws.Cell(i + 2, 14).Value = rows[i].viPham;
            }
        }

        /// <summary>
        /// Reads columns A to G. Value2 returns numbers as doubles, hence expectations such as 1d
        /// and 3d.
        /// </summary>
        private static object[] Row(Excel.Worksheet ws, int row) =>
            new[] { ws.Cells[row, 1].Value2, ws.Cells[row, 2].Value2, ws.Cells[row, 3].Value2, ws.Cells[row, 4].Value2, ws.Cells[row, 5].Value2, ws.Cells[row, 6].Value2, ws.Cells[row, 7].Value2 };

        [Fact]
        public void WeeklySummaryCountsTheDaySheetsViolationsAndRelocksThem()
        {
            using (var s = new Session())
            {
                // Built with a null second argument; it holds a day sheet but is still refused
                // with the structure error.
                string untyped = s.Build("other", null, wb => DaySheet(wb, "Thứ 2"));
                s.Start(untyped, s.Build("week", "rvnm", wb =>
                {
                    DaySheet(wb, "Thứ 2",
                        ("NV01", "Nguyễn Văn An", "SX", "Không chấm công; Trễ 10p; Vắng"),
                        ("NV02", "Trần Thị Bình", "KT", "Về sớm 5p"),
                        ("NV03", "Lê Văn Cường", "SX", "#N/A"));
                    DaySheet(wb, "Thứ 3",
                        ("NV02", "Trần Thị Bình (2)", "KT", "trễ 3p;sớm 2p;không chấm ra"),
                        ("NV01", "Nguyễn Văn An", "SX", "Vắng có phép"),
                        ("", "Không có số", "SX", "Trễ 1p"));
                    // A sheet not named as a weekday; its Trễ entry shows up nowhere in the
                    // totals.
                    DaySheet(wb, "DS phòng ban", ("X", "Y", "Z", "Trễ"));
                }));

                s.AddIn.RunTongHop();

                Assert.Equal("Thông báo: Đã tổng hợp xong vi phạm tuần!", s.Dialogs.Last);
                var sum = s.Sheet("Tổng hợp");
                Assert.Equal(new object[] { "Danh số", "Họ tên", "Bộ phận", "Không chấm công", "Trễ/sớm", "Vắng", "Tổng vi phạm (không tính vắng)" }, Row(sum, 1));
                // NV02: 'Về sớm 5p' counts one late/early, and 'trễ 3p;sớm 2p;không chấm ra' adds
                // two more plus one missed punch. That text is in lower case with no spaces after
                // the semicolons, giving a total of 1 + 3 = 4. The name keeps the first sheet's
                // spelling, not the (2) variant.
                Assert.Equal(new object[] { "NV02", "Trần Thị Bình", "KT", 1d, 3d, 0d, 4d }, Row(sum, 2));
                // NV01: one missed punch, one late, and two absences ('Vắng' and 'Vắng có phép').
                // Absences stay out of the total, so it is 1 + 1 = 2.
                Assert.Equal(new object[] { "NV01", "Nguyễn Văn An", "SX", 1d, 1d, 2d, 2d }, Row(sum, 3));
                // NV03 with #N/A and the row with an empty code add no summary row.
                Assert.Null(sum.Cells[4, 1].Value2);
                Assert.True((bool)sum.Cells[1, 1].Font.Bold);
                Assert.NotEqual(16777215d, (double)sum.Cells[2, 7].Interior.Color);
                // The day sheets are protected again after the run, while the new summary sheet is
                // not.
                Assert.True(s.Sheet("Thứ 2").ProtectContents && s.Sheet("Thứ 3").ProtectContents);
                Assert.False(s.Sheet("Tổng hợp").ProtectContents);

                s.Open(untyped);
                s.AddIn.RunTongHop();
                Assert.Equal("Lỗi: Cấu trúc file không phù hợp", s.Dialogs.Last);
            }
        }

        [Fact]
        public void MonthlySummarySumsTheWeeklyFilesOfTheChosenFolder()
        {
            using (var s = new Session())
            {
                string weeks = Path.Combine(s.Folder, "weeks");
                // Builds a Tổng hợp sheet with a fixed header row followed by the given rows.
                Action<XLWorkbook> summary(params object[][] rows) => wb => Session.Rows(wb, "Tổng hợp",
                    new object[][] { new object[] { "Danh số", "Họ tên", "Bộ phận", "KCC", "Trễ/sớm", "Vắng", "Tổng" } }.Concat(rows).ToArray());
                s.Build("w1", "rvnm", summary(new object[] { "NV01", "An", "SX", 1, 2, 0, 3 }, new object[] { "NV02", "Bình", "SX", 0, 1, 1, 1 }), weeks);
                s.Build("w2", "rvnm", summary(new object[] { "NV01", "An", "SX", 2, 2, 1, 4 }), weeks);
                // w3 and w4 carry other second arguments. w3's row lands on Tổng hợp VP, while
                // w4's row appears on neither checked sheet.
                s.Build("w3", "rvvp", summary(new object[] { "VP01", "Chi", "VP", 0, 1, 0, 1 }), weeks);
                s.Build("w4", "bangccn", summary(new object[] { "XX", "Khác", "SX", 9, 9, 9, 18 }), weeks);
                // Points the desktop directory variable at the weeks folder; the run then reads
                // that folder, as the file count shows.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", weeks);
                // The monthly workbook sits in the chosen folder too: it is read as it is and stays open.
                s.Start(s.Build("month", "rvth", wb => wb.AddWorksheet("Ghi chú"), weeks));

                s.AddIn.RunTongHop();

                // Five files: the four weekly ones plus the monthly workbook itself.
                Assert.Equal("Thông báo: Đã tổng hợp xong vi phạm tháng từ 5 file!", s.Dialogs.Last);
                var nm = s.Sheet("Tổng hợp NM");
                // NV01 sums w1 and w2 column by column: 1+2, 2+2, 0+1 and 3+4.
                Assert.Equal(new object[] { "NV01", "An", "SX", 3d, 4d, 1d, 7d }, Row(nm, 2));
                Assert.Equal(new object[] { "NV02", "Bình", "SX", 0d, 1d, 1d, 1d }, Row(nm, 3));
                Assert.Null(nm.Cells[4, 1].Value2);
                Assert.Equal(new object[] { "VP01", "Chi", "VP", 0d, 1d, 0d, 1d }, Row(s.Sheet("Tổng hợp VP"), 2));
                // Only the monthly workbook is open afterwards, so every weekly file opened for
                // reading has been closed.
                Assert.Single(s.Excel.Workbooks);
            }
        }
    }
}
