/*
 * Exercises the add-in's Vietnamese text tools on real sheets, and the pure helpers in
 * ExcelMetadataHelper. It covers removing diacritics, splitting a full name into family and given
 * parts, reading money amounts as words, the Saturday-based pay cycle and time differences.
 */
using System;
using ClosedXML.Excel;
using cyrovo.Helpers;
using Xunit;

namespace cyrovo.Tests
{
    public class TextTests
    {
        /// <summary>
        /// Row 3 has leading, trailing and doubled spaces; row 4 has a one-word name and a number
        /// in column B.
        /// </summary>
        private static readonly object[][] Names =
        {
            new object[] { "Họ tên", "Phòng" },
            new object[] { "Nguyễn Văn An", "Sản xuất" },
            new object[] { "  Trần   Thị Bích  Đào ", "Kế toán" },
            new object[] { "Lê", 42 },
        };

        [Fact]
        public void RemoveDiacriticsStripsTheSelectionAndRefusesHiddenRows()
        {
            using (var s = new Session())
            {
                // Hides row 3 of the copy that is opened last, for the hidden-row refusal.
                string hidden = s.Build("an", null, wb => Session.Rows(wb, "DS", Names).Row(3).Hide());
                s.Start(hidden, s.Build("ds", null, wb => Session.Rows(wb, "DS", Names).Cell(2, 3).FormulaA1 = "LEN(A2)"));
                var ws = s.Sheet("DS");
                // Nine cells are selected, and five of them hold text: A2, B2, A3, B3 and A4. The
                // formula in C2, the number in B4 and the empty C3 and C4 are not counted.
                ws.Range["A2:C4"].Select();

                s.AddIn.RemoveVietnameseDiacritics();

                Assert.Equal("Thông báo: Đã bỏ dấu tiếng Việt cho 5 ô.", s.Dialogs.Last);
                Assert.Equal("Nguyen Van An", ws.Cells[2, 1].Value2);
                // Spacing is kept exactly; only the marks are removed.
                Assert.Equal("  Tran   Thi Bich  Dao ", ws.Cells[3, 1].Value2);
                Assert.Equal("Ke toan", ws.Cells[3, 2].Value2);
                Assert.Equal(42d, ws.Cells[4, 2].Value2);
                Assert.Equal("Họ tên", ws.Cells[1, 1].Value2);
                Assert.Equal("=LEN(A2)", ws.Cells[2, 3].Formula);

                s.Open(hidden);
                s.Sheet("DS").Range["A2:A4"].Select();
                s.AddIn.RemoveVietnameseDiacritics();
                Assert.StartsWith("Phát hiện dòng ẩn:", s.Dialogs.Last);
                Assert.Equal("Nguyễn Văn An", s.Sheet("DS").Cells[2, 1].Value2);
            }
        }

        [Fact]
        public void SeparateHoTenAddsHoAndTenColumnsAndRefusesAProtectedSheet()
        {
            using (var s = new Session())
            {
                string locked = s.Build("khoa", null, wb => Session.Rows(wb, "DS", Names).Protect("x"));
                s.Start(locked, s.Build("ds", null, wb => Session.Rows(wb, "DS", Names)));
                var ws = s.Sheet("DS");
                ws.Range["A1:A4"].Select();

                s.AddIn.SeparateHoTen();

                // Three name cells are split, and the header cell A1 is not counted. Two columns
                // are inserted right of A, pushing Phòng to column D.
                Assert.Equal("Thông báo: Đã tách họ và tên cho 3 ô.\nThêm 2 cột mới: 'Họ' và 'Tên'.", s.Dialogs.Last);
                Assert.Equal(new object[] { "Họ", "Tên", "Phòng" }, new[] { ws.Cells[1, 2].Value2, ws.Cells[1, 3].Value2, ws.Cells[1, 4].Value2 });
                Assert.Equal(new object[] { "Nguyễn Văn", "An" }, new[] { ws.Cells[2, 2].Value2, ws.Cells[2, 3].Value2 });
                // Runs of spaces are collapsed, and the last word becomes Tên.
                Assert.Equal(new object[] { "Trần Thị Bích", "Đào" }, new[] { ws.Cells[3, 2].Value2, ws.Cells[3, 3].Value2 });
                // A one-word name gives an empty Họ.
                Assert.Equal(new object[] { "", "Lê", 42d }, new[] { ws.Cells[4, 2].Value2, ws.Cells[4, 3].Value2, ws.Cells[4, 4].Value2 });
                // Screen updating and events are back on after the run.
                Assert.True(s.Excel.ScreenUpdating && s.Excel.EnableEvents);

                s.Open(locked);
                s.Sheet("DS").Range["A1:A4"].Select();
                s.AddIn.SeparateHoTen();
                Assert.StartsWith("Sheet bị bảo vệ:", s.Dialogs.Last);
                // No columns were inserted on the protected copy.
                Assert.Equal("Phòng", s.Sheet("DS").Cells[1, 2].Value2);
            }
        }

        [Theory]
        [InlineData(0, "Không đồng")]
        [InlineData(15, "Mười lăm đồng")]
        [InlineData(21, "Hai mươi mốt đồng")]
        [InlineData(105, "Một trăm linh năm đồng")]
        [InlineData(1005, "Một nghìn không trăm linh năm đồng")]
        [InlineData(1000000, "Một triệu đồng")]
        [InlineData(2000115000, "Hai tỷ một trăm mười lăm nghìn đồng")]
        [InlineData(-2511.5, "Âm hai nghìn năm trăm mười hai đồng")]
        public void ReadVndReadsAmountsInVietnameseWords(double amount, string words)
        {
            // The cases cover zero, 15 read with lăm, 21 with mốt, 105 and 1005 with linh, and an
            // empty million group that is skipped. They also cover -2511.5, read as 2512 with the
            // Âm prefix.
            Assert.Equal(words, ExcelMetadataHelper.ReadVND((decimal)amount));
        }

        [Fact]
        public void PayCycleStartsOnSaturdayAndBelongsToTheSaturdaysYear()
        {
            // The day before the year's first Saturday still belongs to cycle 52. That Saturday
            // through the next Friday is cycle 1, and the following Saturday opens cycle 2.
            Assert.Equal(52, ExcelMetadataHelper.GetPayCycle(new DateTime(2026, 1, 2)));
            Assert.Equal(1, ExcelMetadataHelper.GetPayCycle(new DateTime(2026, 1, 3)));
            Assert.Equal(1, ExcelMetadataHelper.GetPayCycle(new DateTime(2026, 1, 9)));
            Assert.Equal(2, ExcelMetadataHelper.GetPayCycle(new DateTime(2026, 1, 10)));
        }

        [Fact]
        public void TimeDiffWrapsPastMidnightReadsSaChAndFloorsToTheHalfHour()
        {
            // 22:00 to 06:00 wraps past midnight: 24 − 22 + 6 = 8 hours.
            Assert.Equal(8.0, ExcelMetadataHelper.TimeDiff("22:00", "06:00"));
            // 10:00 CH is read as 22:00; the 8 hours less the third argument of 1 give 7.
            Assert.Equal(7.0, ExcelMetadataHelper.TimeDiff("10:00 CH", "6:00 SA", 1));
            // 12:15 SA is 00:15, and 3 h 35 min floors to 3.5.
            Assert.Equal(3.5, ExcelMetadataHelper.TimeDiff("12:15 SA", "03:50 SA"));
            // A day fraction of 8/24 is 08:00, and 15.20 with a dot reads as 15:20; 7 h 20 min
            // floors to 7.
            Assert.Equal(7.0, ExcelMetadataHelper.TimeDiff(8.0 / 24, "15.20"));
        }
    }
}
