/*
 * Checks the add-in's worksheet functions three ways: by calling the COM add-in's automation
 * object directly, by reinstalling the VBA bridge module twice, and by turning cells that call
 * those functions into their saved values. Each test builds a workbook, starts it in a Session,
 * drives the add-in and checks cells, code or the last dialog text.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Vbe.Interop;
using Xunit;

namespace cyrovo.Tests
{
    public class UdfTests
    {
        [Fact]
        public void AutomationObjectComputesTheWorksheetFunctionsFromExcelArguments()
        {
            using (var s = new Session())
            {
                s.Start(s.Build("a", null, wb => wb.AddWorksheet("A")));
                dynamic udf = s.Excel.COMAddIns.Item("cyrovo").Object;

                Assert.Equal("Một nghìn không trăm linh năm đồng", udf.ReadVND(1005d));
                Assert.Equal("Hai triệu đồng", udf.ReadVND("2,000,000"));
                // Dates arrive as OLE Automation serial numbers, the form Excel passes, so the
                // DateTime is converted with ToOADate first.
                Assert.Equal(1, udf.GetPayCycle(new System.DateTime(2026, 1, 3).ToOADate()));
                // Times are fractions of a day: 22/24 is 22:00 and 0.25 is 06:00, so the span
                // across midnight is 8 hours.
                Assert.Equal(8.0, udf.TimeDiff(22.0 / 24, 0.25, 0d));
                // Text that is not a number must throw ArgumentException rather than return a
                // string.
                Assert.Throws<System.ArgumentException>(() => udf.ReadVND("abc"));
            }
        }

        [Fact]
        public void ReinstallUdfBridgeLeavesOneModuleWithTheThreeWrappers()
        {
            using (var s = new Session())
            {
                s.Start(s.Build("a", null, wb => wb.AddWorksheet("A")));

                Assert.True(s.AddIn.ReinstallUdfBridge());
                // The second call checks that reinstalling does not stack modules or duplicate the
                // wrappers.
                Assert.True(s.AddIn.ReinstallUdfBridge());

                // Single throws unless the project holds exactly one component.
                var module = s.Book.VBProject.VBComponents.Cast<VBComponent>().Single();
                string code = module.CodeModule.Lines(1, module.CodeModule.CountOfLines);
                foreach (string wrapper in new[] { "Function ReadVND(", "Function GetPayCycle(", "Function TimeDiff(" })
                    Assert.Single(code.Split('\n'), line => line.Contains("Public " + wrapper));
                // The wrappers must forward to the automation object found under the add-in's
                // name.
                Assert.Contains("Application.COMAddIns(\"cyrovo\").Object", code);
            }
        }

        [Fact]
        public void ConvertUdfFormulasToValuesKeepsTheirValuesAndOtherFormulas()
        {
            using (var s = new Session())
            {
                string path = s.Build("udf", null, wb =>
                {
                    var ws = Session.Rows(wb, "A", new object[] { 5, 6 });
                    ws.Cell(2, 1).FormulaA1 = "ReadVND(A1)";
                    ws.Cell(2, 2).FormulaA1 = "SUM(A1:B1)";
                    wb.AddWorksheet("B").Cell(1, 1).FormulaA1 = "TimeDiff(\"22:00\",\"06:00\")";
                });
                // Excel saves each formula with its last value.
                using (var doc = SpreadsheetDocument.Open(path, true))
                {
                    // Values are paired with cells by index: the ReadVND cell gets text, while the
                    // SUM and TimeDiff cells get numbers.
                    var cells = doc.WorkbookPart.WorksheetParts.SelectMany(p => p.Worksheet.Descendants<Cell>()).Where(c => c.CellFormula != null).ToList();
                    string[] values = { "Năm đồng", "11", "8" };
                    for (int i = 0; i < cells.Count; i++)
                    {
                        bool text = i == 0;
                        cells[i].DataType = text ? CellValues.String : CellValues.Number;
                        cells[i].CellValue = new CellValue(values[i]);
                    }
                }
                s.Start(path);

                s.AddIn.ConvertUdfFormulasToValues();

                // Two cells are converted, the ReadVND and TimeDiff cells, while SUM stays a
                // formula.
                Assert.Equal("UDF → Giá trị: Đã chuyển 2 ô dùng UDF thành giá trị.", s.Dialogs.Last);
                var a = s.Sheet("A");
                Assert.Equal(false, a.Cells[2, 1].HasFormula);
                Assert.Equal("Năm đồng", a.Cells[2, 1].Value2);
                Assert.Equal("=SUM(A1:B1)", a.Cells[2, 2].Formula);
                Assert.Equal(8d, s.Sheet("B").Cells[1, 1].Value2);

                // With no function calls left, a second run reports that none were found.
                s.AddIn.ConvertUdfFormulasToValues();
                Assert.StartsWith("UDF → Giá trị: Không tìm thấy", s.Dialogs.Last);
            }
        }
    }
}
