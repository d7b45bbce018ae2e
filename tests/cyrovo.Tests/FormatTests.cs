/*
 * Drives three formatting commands of the add-in against real Excel sheets: the row highlight,
 * zebra stripes and the timesheet reshape. Each test builds workbooks with ClosedXML through
 * Session, opens them with Start or Open, and calls the add-in command. It then reads fills,
 * values and dialog text back through interop. Where a test also covers a refusal, the protected
 * copy is built first but opened last, so the working path is checked before it.
 */
using System.Drawing;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo.Tests
{
    public class FormatTests
    {
        /// <summary>
        /// A header row plus four body rows over four columns. A full-row highlight or stripe is
        /// expected in columns 1 to 4, and column 5 serves as the outside-the-table check.
        /// </summary>
        private static readonly object[][] Table =
        {
            new object[] { "Mã", "Họ tên", "Bộ phận", "Giờ" },
            new object[] { "001", "Nguyễn Văn An", "SX", 8 },
            new object[] { "002", "Trần Thị Bình", "KT", 7.5 },
            new object[] { "003", "Lê Văn Cường", "SX", 8 },
            new object[] { "004", "Phạm Thị Dung", "VP", 6 },
        };

        /// <summary>
        /// Interior.Color comes back as a double OLE value, so expected colours go through
        /// ColorTranslator.ToOle and are compared as doubles.
        /// </summary>
        private static double Fill(Excel.Worksheet ws, int row, int col) => (double)ws.Cells[row, col].Interior.Color;
        /// <summary>
        /// -4142 is the ColorIndex Excel reports for a cell with no fill; an explicit white fill
        /// does not match it.
        /// </summary>
        private static bool NoFill(Excel.Worksheet ws, int row, int col) => (int)ws.Cells[row, col].Interior.ColorIndex == -4142;

        [Fact]
        public void HighlightPaintsTheSelectedRowAndRestoresThePreviousOne()
        {
            using (var s = new Session())
            {
                // B2 gets its own yellow fill so the test can see whether leaving a row puts the
                // earlier fill back rather than clearing it.
                s.Start(s.Build("list", null, wb => Session.Rows(wb, "DS", Table).Cell(2, 2).Style.Fill.BackgroundColor = XLColor.Yellow));
                var ws = s.Sheet("DS");
                double pink = ColorTranslator.ToOle(Color.FromArgb(248, 150, 171));

                s.AddIn.ToggleHighlight();
                Assert.Equal("Highlight (BẬT)", s.Ribbon.btnToggleHighlight.Label);

                ws.Range["C2"].Select();
                // Selecting a single cell paints the whole table row, covering B2's yellow too.
                for (int c = 1; c <= 4; c++) Assert.Equal(pink, Fill(ws, 2, c));

                ws.Range["B3"].Select();
                // Moving to row 3 restores row 2 cell by cell: B2 gets its yellow back, while A2
                // and D2 return to no fill.
                Assert.Equal(ColorTranslator.ToOle(Color.Yellow), Fill(ws, 2, 2));
                Assert.True(NoFill(ws, 2, 1) && NoFill(ws, 2, 4));
                Assert.Equal(pink, Fill(ws, 3, 4));

                ws.Range["A3:B4"].Select();
                // With a selection spanning two rows, D3 loses its paint even though the active
                // cell is still in row 3.
                Assert.True(NoFill(ws, 3, 4));

                ws.Range["A5"].Select();
                // Turning the highlight off while row 5 is painted restores that row as well.
                s.AddIn.ToggleHighlight();
                Assert.Equal("Highlight (TẮT)", s.Ribbon.btnToggleHighlight.Label);
                Assert.True(NoFill(ws, 5, 1) && NoFill(ws, 5, 4));
            }
        }

        [Fact]
        public void ZebraStripesTheBodyRowsAndRefusesAProtectedSheet()
        {
            using (var s = new Session())
            {
                // Protect("x") locks the sheet with a password; this copy is only opened after the
                // stripes have been checked on the unlocked one.
                string locked = s.Build("locked", null, wb => Session.Rows(wb, "DS", Table).Protect("x"));
                s.Start(locked, s.Build("list", null, wb => Session.Rows(wb, "DS", Table)));
                var ws = s.Sheet("DS");

                s.AddIn.FormatZebraRows();

                double gray = ColorTranslator.ToOle(Color.FromArgb(230, 230, 230)), white = ColorTranslator.ToOle(Color.White);
                // Row 1 is the header and gets no stripe; body rows alternate gray, white, gray
                // starting at row 2.
                Assert.True(NoFill(ws, 1, 1));
                for (int c = 1; c <= 4; c++)
                {
                    Assert.Equal(gray, Fill(ws, 2, c));
                    Assert.Equal(white, Fill(ws, 3, c));
                    Assert.Equal(gray, Fill(ws, 4, c));
                }
                // White is an explicit fill here, which NoFill tells apart from no fill at all.
                Assert.False(NoFill(ws, 3, 1));
                // Column 5 lies outside the table, so stripes stop at the last used column.
                Assert.True(NoFill(ws, 2, 5));
                Assert.Equal(2, s.Dialogs.Seen.Count);

                s.Open(locked);
                s.AddIn.FormatZebraRows();
                Assert.Contains("Sheet đang bảo vệ", s.Dialogs.Last);
                // The refusal leaves the body rows unstriped.
                Assert.True(NoFill(s.Sheet("DS"), 2, 1));
            }
        }

        [Fact]
        public void BangGioCongReshapesTheExportAndRefusesAProtectedSheet()
        {
            using (var s = new Session())
            {
                // Four raw data rows sit below the header, with the department given only on row
                // 2. The reshape below turns them into two records.
                object[][] export =
                {
                    new object[] { "Phòng", "Mã", "Tên", "Ngày" },
                    new object[] { "SX", "001", null, null },
                    new object[] { null, null, null, 45292 },
                    new object[] { null, "002", "Nguyễn Văn An", 45293 },
                    new object[] { null, null, "Trần Thị Bình", null },
                };
                string locked = s.Build("locked", null, wb => Session.Rows(wb, "Data", export).Protect("x"));
                // The array is edited in place between builds, so each Build must have written its
                // rows before the next edit. For the blank-a2 copy, A2 is blanked and row 4 gets
                // the department; the next two assignments restore the original before the export
                // copy is built.
                export[1][0] = null;
                export[3][0] = "SX";
                string blankA2 = s.Build("blank-a2", null, wb => Session.Rows(wb, "Data", export));
                export[1][0] = "SX";
                export[3][0] = null;
                s.Start(locked, s.Build("export", null, wb => Session.Rows(wb, "Data", export)));
                var ws = s.Sheet("Data");

                s.AddIn.FormatBangGioCong();

                Assert.Equal("Thông báo: Đã định dạng bảng giờ công thành công.", s.Dialogs.Last);
                // Headers are renamed. Codes 001 and 002 are each paired with the name that sat
                // two export rows below them, SX is filled into A3, and C4 is left empty.
                Assert.Equal(new object[] { "Bộ phận", "DS", "Họ và tên" }, new[] { ws.Cells[1, 1].Value2, ws.Cells[1, 2].Value2, ws.Cells[1, 3].Value2 });
                Assert.Equal(new object[] { "SX", "001", "Nguyễn Văn An" }, new[] { ws.Cells[2, 1].Value2, ws.Cells[2, 2].Value2, ws.Cells[2, 3].Value2 });
                Assert.Equal(new object[] { "SX", "002", "Trần Thị Bình" }, new[] { ws.Cells[3, 1].Value2, ws.Cells[3, 2].Value2, ws.Cells[3, 3].Value2 });
                Assert.Null(ws.Cells[4, 3].Value2);
                Assert.True((bool)ws.Cells[1, 1].Font.Bold);
                Assert.True(ws.AutoFilterMode);
                // D2 takes a day/month/year number format.
                Assert.Equal("dd/mm/yyyy", ws.Cells[2, 4].NumberFormat);

                // A blank A2 stays blank: the header text is not filled down into the data.
                s.Open(blankA2);
                s.AddIn.FormatBangGioCong();
                Assert.Null(s.Sheet("Data").Cells[2, 1].Value2);
                // The SX written on export row 4 still ends up in A3 after the reshape.
                Assert.Equal("SX", s.Sheet("Data").Cells[3, 1].Value2);

                s.Open(locked);
                s.AddIn.FormatBangGioCong();
                Assert.Equal("Lỗi: Sheet đang bảo vệ nên không thể định dạng.", s.Dialogs.Last);
                // The protected copy is untouched: A1 keeps its export header.
                Assert.Equal("Phòng", s.Sheet("Data").Cells[1, 1].Value2);
            }
        }
    }
}
