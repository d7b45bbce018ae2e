using System;
using System.Linq;
using ClosedXML.Excel;
using cyrovo.Helpers;
using Xunit;

namespace cyrovo.Tests
{
    public class CopyTests
    {
        /// <summary>
        /// Writes each (column, value) pair into one row through XLCellValue.FromObject, so strings
        /// stay text (a time like "07:00" is stored as text), while numbers and DateTimes keep
        /// their own cell types.
        /// </summary>
        private static void Put(IXLWorksheet ws, int row, params (int col, object value)[] cells)
        {
            foreach (var (col, value) in cells) ws.Cell(row, col).Value = XLCellValue.FromObject(value);
        }

        /// <summary>
        /// Weekday i of the daily sheet (i = 0 is Monday) ends up in summary day column 42 + i and
        /// night column 60 + i, as the assertions below show; copied rows start at row 7 of the
        /// summary.
        /// </summary>
        [Fact]
        public void CongNhatCopiesRowsAndSplitsHoursIntoDayAndNightColumns()
        {
            using (var s = new Session())
            {
                string summary = s.Build("tonghop", "chotluongcn", wb =>
                {
                    var ws = wb.AddWorksheet("Chốt");
                    Session.SheetType(ws, "chotcongnhat");
                    // A date on the 3rd of the month in row 1; after the copy, column 20 of that
                    // row reads "KỲ 1".
                    ws.Cell(1, 25).Value = new DateTime(2026, 1, 3);
                    // A stale row: column B gets overwritten and column 38 must end up empty.
                    Put(ws, 7, (2, "cũ"), (38, 5));
                });
                string daily = s.Build("ngay", "bangccn", wb =>
                {
                    var t1 = wb.AddWorksheet("T1");
                    // Weekday i: check-in in column 7 + 3i, hours in column 9 + 3i; column 28 marks a data row.
                    Put(t1, 4, (2, "C01"), (3, "An"), (4, "NV01"), (6, "SX"), (28, "x"),
                        (13, "07:00"), (15, 15), (16, 22.0 / 24), (18, 8), (25, "22:00"), (27, 14));
                    // Monday (i = 0) starts at 22:00 for 14 h; Tuesday (i = 1) starts at 13:59 for
                    // 8 h and still counts as a day shift, while the 14:00 start on T2 lands in a
                    // night column.
                    Put(t1, 5, (2, "C02"), (3, "Bình"), (4, "NV02"), (6, "KT"), (28, "x"), (7, "22:00"), (9, 14), (10, "13:59"), (12, 8));
                    // No marker in column 28, so this row is not copied: the total is 3 and T1's
                    // end marker sits at row 9.
                    Put(t1, 6, (2, "C09"), (3, "Sau dòng trống"));
                    var t2 = wb.AddWorksheet("T2");
                    // Friday (i = 4) from 14:00 for 7 h goes wholly into night column 64 = 60 + 4.
                    Put(t2, 4, (2, "C03"), (3, "Chi"), (4, "NV03"), (6, "SX"), (28, "x"), (19, "14:00"), (21, 7));
                });
                // A workbook with no type, used at the end to see the command refuse it.
                string untyped = s.Build("khac", null, wb => wb.AddWorksheet("A"));
                s.Start(untyped, summary, daily);

                s.AddIn.CopyNgayCong_CongNhat();

                // The first dialog asks to confirm the copy; the last one reports the row count.
                Assert.StartsWith("Xác nhận sao chép:", s.Dialogs.Seen[0]);
                Assert.Contains("Tổng số dòng đã sao chép: 3", s.Dialogs.Last);
                var ws = (Microsoft.Office.Interop.Excel.Worksheet)s.Open(summary).Worksheets["Chốt"];
                Assert.Equal("KỲ 1", ws.Cells[1, 20].Value2);
                // Columns 2 to 4 keep their places, while column 6 of the daily row lands in
                // column 9.
                Assert.Equal(new object[] { "C01", "An", "NV01", "SX" }, new[] { ws.Cells[7, 2].Value2, ws.Cells[7, 3].Value2, ws.Cells[7, 4].Value2, ws.Cells[7, 9].Value2 });
                Assert.Null(ws.Cells[7, 38].Value2);
                // Day shift over 12 h: 12 in the day column, the rest in the same day's night column.
                Assert.Equal(12d, ws.Cells[7, 44].Value2);
                Assert.Equal(3d, ws.Cells[7, 62].Value2);
                // Night shift (22:00 as a serial and as text); night overtime goes to the next day, Sunday wrapping to Monday.
                Assert.Equal(8d, ws.Cells[7, 63].Value2);
                Assert.Equal(12d, ws.Cells[7, 66].Value2);
                Assert.Equal(2d, ws.Cells[7, 42].Value2);
                // Monday night's 2 h of overtime and Tuesday's 8 day hours share Tuesday's day column.
                Assert.Equal(12d, ws.Cells[8, 60].Value2);
                Assert.Equal(10d, ws.Cells[8, 43].Value2);
                // Each source sheet's rows are followed by an end-of-sheet marker row in column B,
                // so T2's first row comes at 10.
                Assert.Equal("--- Kết thúc sheet T1 ---", ws.Cells[9, 2].Value2);
                Assert.Equal("C03", ws.Cells[10, 2].Value2);
                Assert.Equal(7d, ws.Cells[10, 64].Value2);
                Assert.Equal("--- Kết thúc sheet T2 ---", ws.Cells[11, 2].Value2);

                // With the untyped workbook opened again, the same command refuses it as an
                // unsupported file type.
                s.Open(untyped);
                s.AddIn.CopyNgayCong_CongNhat();
                Assert.StartsWith("Loại file không hỗ trợ:", s.Dialogs.Last);
            }
        }

        /// <summary>
        /// Each source sheet becomes a group in the "Data" sheet starting at row 300: a header row
        /// with the sheet name in B, then one row per worker. A second run on a later day updates
        /// known workers in place and inserts new ones inside their group.
        /// </summary>
        [Fact]
        public void CongNhanWritesTheDayColumnIntoEachSheetsGroup()
        {
            using (var s = new Session())
            {
                string target = s.Build("luong", "lcntn", wb =>
                {
                    var ws = wb.AddWorksheet("Data");
                    Session.SheetType(ws, "datact");
                    ws.Cell(1, 2).Value = "Lương công nhân";
                });
                string source = s.Build("chot", "csltl", wb =>
                {
                    var fl1 = wb.AddWorksheet("FL1");
                    Session.SheetType(fl1, "chotsl");
                    // The day in A2 (the 5th) picks the target column: 47 for day 5 here, and 55
                    // for day 6 in the second run.
                    fl1.Cell(2, 1).Value = new DateTime(2026, 3, 5);
                    // Column 3 is the ID, 4 the code, 187 the day's value and 188 the name. They
                    // land in target columns 2, 3, the day column and 8.
                    Put(fl1, 10, (3, "V01"), (4, "MS01"), (187, 8), (188, "An"));
                    // An ID of "#N/A" skips the row, so MS02 follows MS01 directly at row 302.
                    Put(fl1, 11, (3, "#N/A"), (4, "MS0X"), (187, 5));
                    Put(fl1, 12, (3, "V02"), (4, "MS02"), (187, 7.5), (188, "Bình"));
                    var fl2 = wb.AddWorksheet("FL2");
                    Session.SheetType(fl2, "chotsl");
                    Put(fl2, 10, (3, "V03"), (4, "MS03"), (187, 6), (188, "Chi"));
                    // No code in column 4, so target column 3 takes the ID "V05" instead.
                    Put(fl2, 11, (3, "V05"), (187, 3));
                });
                s.Start(target, source);

                s.AddIn.CopyNgayCong_CongNhan();

                // FL1 yields header 300 plus two rows and FL2 yields header 303 plus two rows,
                // giving four new rows and no updates.
                Assert.Equal("Hoàn tất: Hoàn tất sao chép dữ liệu công nhân.\n\nNgày: 5\nTổng sheet: 2\nDòng mới: 4\nDòng cập nhật: 0", s.Dialogs.Last);
                var dest = (Microsoft.Office.Interop.Excel.Worksheet)s.Open(target).Worksheets["Data"];
                Assert.Equal("FL1", dest.Cells[300, 2].Value2);
                Assert.Equal(new object[] { "V01", "MS01", "An", 8d }, new[] { dest.Cells[301, 2].Value2, dest.Cells[301, 3].Value2, dest.Cells[301, 8].Value2, dest.Cells[301, 47].Value2 });
                Assert.Equal("MS02", dest.Cells[302, 3].Value2);
                Assert.Equal("FL2", dest.Cells[303, 2].Value2);
                Assert.Equal("MS03", dest.Cells[304, 3].Value2);
                // No column D: the ID from column C stays.
                Assert.Equal("V05", dest.Cells[305, 3].Value2);

                // The next day: a new worker joins FL1, whose group grows and pushes FL2's down.
                var fl1Sheet = (Microsoft.Office.Interop.Excel.Worksheet)s.Open(source).Worksheets["FL1"];
                // The date is written as an OLE Automation serial through Value2, as Excel code
                // stores dates.
                fl1Sheet.Range["A2"].Value2 = new DateTime(2026, 3, 6).ToOADate();
                fl1Sheet.Cells[10, 187].Value2 = 9;
                fl1Sheet.Cells[13, 3].Value2 = "V04";
                fl1Sheet.Cells[13, 4].Value2 = "MS04";
                fl1Sheet.Cells[13, 187].Value2 = 4;
                // V01, V02, V03 and V05 are updated and V04 is new. V04 is inserted at the end of
                // FL1's group, which moves FL2's header from 303 to 304.
                s.AddIn.CopyNgayCong_CongNhan();

                Assert.EndsWith("Ngày: 6\nTổng sheet: 2\nDòng mới: 1\nDòng cập nhật: 4", s.Dialogs.Last);
                // Day 6's value 9 goes to column 55, and day 5's 8 in column 47 is left as it was.
                Assert.Equal(new object[] { 8d, 9d }, new[] { dest.Cells[301, 47].Value2, dest.Cells[301, 55].Value2 });
                Assert.Equal(new object[] { "MS04", 4d }, new[] { dest.Cells[303, 3].Value2, dest.Cells[303, 55].Value2 });
                Assert.Equal("FL2", dest.Cells[304, 2].Value2);
                // FL2's source rows did not change, so day 6 repeats their values next to day 5's.
                Assert.Equal(new object[] { "MS03", 6d, 6d }, new[] { dest.Cells[305, 3].Value2, dest.Cells[305, 47].Value2, dest.Cells[305, 55].Value2 });
                Assert.Equal(new object[] { "V05", 3d, 3d }, new[] { dest.Cells[306, 3].Value2, dest.Cells[306, 47].Value2, dest.Cells[306, 55].Value2 });

                // A daily-timesheet workbook is refused by this command with its own message.
                s.Open(s.Build("ngay", "bangccn", wb => wb.AddWorksheet("A")));
                s.AddIn.CopyNgayCong_CongNhan();
                Assert.Equal("Thông báo: File hiện tại không thuộc module công nhân mới.", s.Dialogs.Last);

                // No summary open or beside it: the folder search leaves a workbook the user has open there as it was.
                string folder = System.IO.Path.Combine(s.Folder, "khac");
                // A second folder holds a workbook that is open and edited but not saved; the
                // folder search must neither close it nor reload it from disk.
                var other = s.Open(s.Build("ghichu", null, wb => wb.AddWorksheet("A"), folder));
                ((Microsoft.Office.Interop.Excel.Worksheet)other.Worksheets["A"]).Cells[1, 1].Value2 = "chưa lưu";
                // Closing the summary without saving leaves no target workbook open.
                s.Open(target).Close(false);
                // A new source built in the second folder, where no summary has been built, so the
                // command ends with the missing-file message.
                s.Open(s.Build("chot2", "csltl", wb => Session.SheetType(wb.AddWorksheet("FL1"), "chotsl"), folder));
                s.AddIn.CopyNgayCong_CongNhan();
                Assert.StartsWith("Thiếu file:", s.Dialogs.Last);
                Assert.Contains(other, s.Excel.Workbooks.Cast<Microsoft.Office.Interop.Excel.Workbook>());
                Assert.Equal("chưa lưu", ((Microsoft.Office.Interop.Excel.Worksheet)other.Worksheets["A"]).Cells[1, 1].Value2);
            }
        }

        /// <summary>
        /// Buttons change state only through UpdateCopyNgayCongButtonsStatus, which enables at most
        /// one of the two per type string.
        /// </summary>
        [Fact]
        public void CopyButtonsAreEnabledOnlyForTheirWorkbookTypes()
        {
            using (var s = new Session())
            {
                s.Start(s.Build("a", null, wb => wb.AddWorksheet("A")));
                s.Open(s.Build("ngay", "bangccn", wb => wb.AddWorksheet("A")));
                // Opening a "bangccn" workbook does not by itself turn the button on here; the
                // calls below do.
                Assert.False(s.Ribbon.btnCopyNgayCongCongNhat.Enabled);

                RibbonHelper.UpdateCopyNgayCongButtonsStatus("bangccn");
                Assert.True(s.Ribbon.btnCopyNgayCongCongNhat.Enabled);
                Assert.False(s.Ribbon.btnCopyNgayCongCongNhan.Enabled);
                RibbonHelper.UpdateCopyNgayCongButtonsStatus("lcntn");
                Assert.False(s.Ribbon.btnCopyNgayCongCongNhat.Enabled);
                Assert.True(s.Ribbon.btnCopyNgayCongCongNhan.Enabled);
                // A null type turns both buttons off.
                RibbonHelper.UpdateCopyNgayCongButtonsStatus(null);
                Assert.False(s.Ribbon.btnCopyNgayCongCongNhat.Enabled || s.Ribbon.btnCopyNgayCongCongNhan.Enabled);
            }
        }

        /// <summary>
        /// Every FLC sheet is copied into the FLT sheet from row 8, each under a marker row. Some
        /// source columns are added together into one target column.
        /// </summary>
        [Fact]
        public void MergeFlScCopiesEachFlcSheetUnderItsMarker()
        {
            using (var s = new Session())
            {
                // Has an FLC sheet but no FLT sheet, so the merge on it ends with the
                // missing-sheet message.
                string noTarget = s.Build("thieu", null, wb => Session.SheetType(wb.AddWorksheet("FLC1"), "FLC"));
                s.Start(noTarget, s.Build("chot", null, wb =>
                {
                    var flt = wb.AddWorksheet("FLT");
                    Session.SheetType(flt, "FLT");
                    flt.Cell(20, 2).Value = "cũ";
                    // Old content far below the new rows (row 805) must also be cleared, not only
                    // the rows the merge writes.
                    flt.Cell(805, 2).Value = "cũ, từ lần gộp dài hơn";
                    var fl1 = wb.AddWorksheet("FLC1");
                    Session.SheetType(fl1, "FLC");
                    // Columns 7 and 11 add into column 8 (3 + 4.5 = 7.5), and columns 8 and 12
                    // into column 9 (1 + 2 = 3); columns 71 and 80 move to 6 and 15.
                    Put(fl1, 9, (2, "NV01"), (3, "An"), (5, "SX"), (7, 3), (11, 4.5), (8, 1), (12, 2), (71, "a"), (80, "z"));
                    // This row is left out of the copy: NV02 follows NV01 directly at row 10.
                    Put(fl1, 10, (2, "NV0X"), (5, 2007));
                    Put(fl1, 11, (2, "NV02"), (5, "KT"), (7, 1));
                    // Comes after the empty row 12 and is not copied, so FLC1 contributes two rows
                    // and FLC2's marker sits at row 11.
                    Put(fl1, 13, (2, "NV09"), (5, "SX"));
                    var fl2 = wb.AddWorksheet("FLC2");
                    Session.SheetType(fl2, "FLC");
                    // Columns 15 and 19 add into column 12: 2 + 3 = 5.
                    Put(fl2, 9, (2, "NV03"), (5, "SX"), (15, 2), (19, 3));
                }));

                s.AddIn.MergeFlScSheets();

                Assert.Equal("Hoàn tất: Đã chép 2 sheet, 3 dòng.", s.Dialogs.Last);
                var ws = s.Sheet("FLT");
                // Each sheet's block starts with its name in column B, merged across B:C.
                Assert.Equal("FLC1", ws.Cells[8, 2].Value2);
                Assert.Equal(true, ws.Range["B8:C8"].MergeCells);
                Assert.Equal(new object[] { "NV01", "An", "SX", 7.5, 3d, "a", "z" },
                    new[] { ws.Cells[9, 2].Value2, ws.Cells[9, 3].Value2, ws.Cells[9, 5].Value2, ws.Cells[9, 8].Value2, ws.Cells[9, 9].Value2, ws.Cells[9, 6].Value2, ws.Cells[9, 15].Value2 });
                Assert.Equal(new object[] { "NV02", 1d }, new[] { ws.Cells[10, 2].Value2, ws.Cells[10, 8].Value2 });
                Assert.Equal("FLC2", ws.Cells[11, 2].Value2);
                Assert.Equal(new object[] { "NV03", 5d }, new[] { ws.Cells[12, 2].Value2, ws.Cells[12, 12].Value2 });
                Assert.Null(ws.Cells[20, 2].Value2);
                Assert.Null(ws.Cells[805, 2].Value2);
                // False is the StatusBar value that hands the status bar back to Excel, so the
                // merge restores it when done.
                Assert.Equal(false, s.Excel.StatusBar);

                s.Open(noTarget);
                s.AddIn.MergeFlScSheets();
                Assert.Equal("Thiếu dữ liệu: Không tìm thấy sheet đích hoặc sheet nguồn", s.Dialogs.Last);
            }
        }
    }
}
