/*
 * Splits one selected column of full names into two new columns inserted directly to its right,
 * holding the family part and the given part, and writes them in one bulk assignment.
 * SeparateHoTen checks the selection and sheet state, trims very tall selections to the sheet's
 * used rows, then suspends screen updating, events and recalculation around ProcessNameSeparation.
 * That method reads the column into a zero-based array, counts filled cells, inserts the two
 * columns, writes labels and split names, then copies the source column's formats. Splitting each
 * name is delegated to TextProcessingService. Problems are reported through UiHelper message
 * boxes, not thrown to the caller.
 */
using cyrovo.Helpers;
using cyrovo.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;

namespace cyrovo.Services
{
    /// <summary>
    /// Service tách họ và tên từ một cột
    /// </summary>
    public class NameSeparationService
    {
        /// <summary>
        /// Created once per service instance and used by WriteSeparatedNames for each non-empty
        /// name cell.
        /// </summary>
        private readonly TextProcessingService textProcessingService;

        public NameSeparationService()
        {
            textProcessingService = new TextProcessingService();
        }

        /// <summary>
        /// Tách họ và tên thành 2 cột, thêm bên phải
        /// </summary>
        public void SeparateHoTen(Microsoft.Office.Interop.Excel.Application application)
        {
            try
            {
                // The `as` cast yields null when the current selection is not a cell range, such
                // as a chart or shape, and that case is reported below.
                Microsoft.Office.Interop.Excel.Range selectedRange = application.Selection as Microsoft.Office.Interop.Excel.Range;

                if (selectedRange == null)
                {
                    UiHelper.ShowInfo("Vui lòng chọn vùng chứa họ và tên cần tách.", "Thông báo");
                    return;
                }

                // Only the first column's values are read and only one pair of columns is
                // inserted, so a wider selection is refused before anything changes.
                if (selectedRange.Columns.Count > 1)
                {
                    UiHelper.ShowInfo("Vui lòng chọn chỉ một cột chứa họ và tên.", "Thông báo");
                    return;
                }

                Microsoft.Office.Interop.Excel.Worksheet worksheet = selectedRange.Worksheet;

                // All of these checks return before any column is inserted, so a refused run
                // leaves the sheet untouched.
                if (ExcelMetadataHelper.IsSheetProtected(worksheet))
                {
                    UiHelper.ShowWarning("Sheet đang được bảo vệ. Vui lòng bỏ bảo vệ (Unprotect) trước khi tách họ tên.", "Sheet bị bảo vệ");
                    return;
                }

                if (ExcelMetadataHelper.SelectionHasHiddenRows(selectedRange))
                {
                    UiHelper.ShowWarning("Vùng chọn chứa dòng bị ẩn. Vui lòng bỏ ẩn (Unhide) tất cả các dòng trước khi tách họ tên.", "Phát hiện dòng ẩn");
                    return;
                }

                // Captured before insertion; the new columns go to the right of it, so this index
                // still points at the source column afterwards.
                int selectedColumn = selectedRange.Column;

                // Tối ưu hóa xử lý cho cột lớn
                Microsoft.Office.Interop.Excel.Range workingRange = GetOptimizedRange(selectedRange, worksheet);
                // A null range means the message has already been shown, so the method returns
                // without changing application settings.
                if (workingRange == null) return;

                // Screen updates, events and recalculation are suspended for the bulk insert and
                // write. The finally block turns them back on, with the user's calculation mode,
                // even if processing throws.
                XlCalculation originalCalculation = application.Calculation;
                application.ScreenUpdating = false;
                application.EnableEvents = false;
                application.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual;

                try
                {
                    var (processedCells, skippedEmptyCells, isFullColumnSelected) = 
                        ProcessNameSeparation(workingRange, worksheet, selectedColumn);
                    
                    ShowCompletionMessage(processedCells, skippedEmptyCells, isFullColumnSelected);
                }
                finally
                {
                    application.Calculation = originalCalculation;
                    application.EnableEvents = true;
                    application.ScreenUpdating = true;
                }
            }
            catch (Exception ex)
            {
                UiHelper.ShowError($"Lỗi khi tách họ và tên: {ex.Message}", "Lỗi");
            }
        }

        /// <summary>
        /// Tối ưu hóa range cho cột lớn
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range GetOptimizedRange(Microsoft.Office.Interop.Excel.Range selectedRange, Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            // Only selections over 50000 rows are trimmed. Selecting a whole column such as B
            // gives over a million rows, so it is cut to column B within the used rows. If
            // UsedRange is A3:F120, the result is B3:B120.
            bool isLargeColumn = selectedRange.Rows.Count > 50000;
            if (!isLargeColumn) return selectedRange;

            // Cột lớn - chỉ xử lý UsedRange và cột cụ thể
            Microsoft.Office.Interop.Excel.Range usedRange = worksheet.UsedRange;
            if (usedRange == null)
            {
                UiHelper.ShowInfo("Không có dữ liệu trong sheet để xử lý.", "Thông báo");
                return null;
            }

            int startRow = usedRange.Row;
            // The end row is the used range's first row plus its row count minus one. For a used
            // range starting at row 3 with 118 rows, 3 + 118 - 1 = 120.
            int endRow = usedRange.Row + usedRange.Rows.Count - 1;

            return worksheet.Range[worksheet.Cells[startRow, selectedRange.Column], 
                                 worksheet.Cells[endRow, selectedRange.Column]];
        }

        /// <summary>
        /// Xử lý tách họ và tên cho range
        /// </summary>
        private (int processedCells, int skippedEmptyCells, bool isFullColumnSelected) ProcessNameSeparation(
            Microsoft.Office.Interop.Excel.Range workingRange, Microsoft.Office.Interop.Excel.Worksheet worksheet, int selectedColumn)
        {
            int startRow = workingRange.Row;
            int totalRows = workingRange.Rows.Count;
            // This tests the already trimmed range. A whole-column selection counts as full only
            // if the sheet's used rows still exceed 50000, and only then does the completion
            // message report skipped empty cells.
            bool isFullColumnSelected = totalRows > 50000;

            // Values are read from Excel in one call and kept in memory. All later steps,
            // including header detection, work on this array and not on the sheet.
            var (sourceData, processedCells, skippedEmptyCells) = ReadAndProcessData(workingRange, totalRows);

            if (!InsertColumnsAndWriteData(worksheet, selectedColumn, sourceData, startRow, totalRows))
            {
                // The insert step has already shown its own warning or error, so zero counts are
                // returned.
                return (0, 0, isFullColumnSelected);
            }

            // A header row was counted above but is not a separated name.
            if (DetectHeader(sourceData, startRow)) processedCells--;

            // Formatting runs after the values are written. It only pastes formats, so the written
            // names stay in place.
            ApplyFormattingToNewColumns(worksheet, selectedColumn, startRow, totalRows);

            return (processedCells, skippedEmptyCells, isFullColumnSelected);
        }

        /// <summary>
        /// Đọc và xử lý dữ liệu từ range
        /// </summary>
        private (object[,] sourceData, int processedCells, int skippedEmptyCells) ReadAndProcessData(
            Microsoft.Office.Interop.Excel.Range workingRange, int totalRows)
        {
            // Always an n-by-1 array with zero-based indexes, whatever shape Value2 returned.
            object[,] sourceData = ReadRangeData(workingRange, totalRows);
            
            int processedCells = 0;
            int skippedEmptyCells = 0;

            for (int i = 0; i < totalRows; i++)
            {
                // The test uses ToString, so a numeric or boolean cell also counts as processed.
                object value = sourceData[i, 0];
                // Null and whitespace-only cells count as skipped, and every other cell counts as
                // processed. A header cell in the first row is counted here and taken off by
                // ProcessNameSeparation.
                if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    processedCells++;
                }
                else
                {
                    skippedEmptyCells++;
                }
            }

            return (sourceData, processedCells, skippedEmptyCells);
        }

        /// <summary>
        /// Đọc dữ liệu từ range
        /// </summary>
        private object[,] ReadRangeData(Microsoft.Office.Interop.Excel.Range workingRange, int totalRows)
        {
            // Value2 on a single cell returns the bare value, not an array, so it is wrapped here
            // into a one-by-one array.
            if (totalRows == 1)
            {
                object cellValue = workingRange.Value2;
                return new object[,] { { cellValue } };
            }

            object readData = workingRange.Value2;
            // For several cells Value2 returns a one-based two-dimensional array. Column 1 is
            // copied into a zero-based array, so rangeData[1,1] becomes sourceData[0,0].
            object[,] rangeData = readData as object[,];
            
            if (rangeData != null)
            {
                int arrayRows = rangeData.GetLength(0);
                object[,] sourceData = new object[arrayRows, 1];
                for (int i = 0; i < arrayRows; i++)
                    sourceData[i, 0] = rangeData[i + 1, 1];
                return sourceData;
            }
            else
            {
                // Any other shape Value2 might return is kept as a single one-row value rather
                // than dropped.
                return new object[,] { { readData } };
            }
        }

        /// <summary>
        /// Chèn cột mới và ghi dữ liệu
        /// </summary>
        private bool InsertColumnsAndWriteData(Microsoft.Office.Interop.Excel.Worksheet worksheet, 
            int selectedColumn, object[,] sourceData, int startRow, int totalRows)
        {
            if (selectedColumn >= 16383) // Cần 2 cột trống phía sau, Excel tối đa 16384 cột (XFD)
            {
                UiHelper.ShowWarning("Không thể chèn thêm cột (cột được chọn quá gần cuối bảng tính).", "Giới hạn Excel");
                return false;
            }

            bool insertedAny = false;
            try
            {
                // Both columns are inserted in one call using letter notation. For selectedColumn
                // 2 this inserts "C:D", and everything from the old column C shifts two places
                // right.
                Microsoft.Office.Interop.Excel.Range insertedRange = worksheet.Columns[$"{GetColumnLetter(selectedColumn + 1)}:{GetColumnLetter(selectedColumn + 2)}"];
                insertedRange.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftToRight, 
                    Microsoft.Office.Interop.Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                insertedAny = true;
            }
            catch
            {
                // If the two-column insert throws, the columns are inserted one at a time. The
                // first goes at selectedColumn + 1, then the second at selectedColumn + 2, so
                // together they still open two empty columns beside the source.
                try 
                {
                    Microsoft.Office.Interop.Excel.Range col1 = worksheet.Columns[selectedColumn + 1];
                    col1.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftToRight, 
                        Microsoft.Office.Interop.Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                        
                    Microsoft.Office.Interop.Excel.Range col2 = worksheet.Columns[selectedColumn + 2];
                    col2.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftToRight, 
                        Microsoft.Office.Interop.Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                    insertedAny = true;
                }
                catch (Exception ex)
                {
                    // Only a failure of this second attempt aborts the run. The message adds the
                    // exception text to the likely causes.
                    UiHelper.ShowError($"Không thể chèn cột mới. Có thể sheet đang bảo vệ hoặc có bảng (ListObject) cản trở.\nChi tiết: {ex.Message}", "Không chèn được cột");
                    return false;
                }
            }

            if (!insertedAny) return false;

            bool hasHeader = DetectHeader(sourceData, startRow);

            // When a header is detected, the labels go in the header row and WriteSeparatedNames
            // starts one row lower, so the labels stay.
            if (hasHeader || startRow == 1)
            {
                worksheet.Cells[startRow, selectedColumn + 1].Value2 = "Họ";
                worksheet.Cells[startRow, selectedColumn + 2].Value2 = "Tên";
            }

            WriteSeparatedNames(worksheet, sourceData, selectedColumn, startRow, totalRows, hasHeader);
            return true;
        }

        /// <summary>
        /// Converts a 1-based column number to letters, treating each letter as a digit from 1 to
        /// 26. For 28, (28-1)%26 = 1 gives 'B' and (28-1)/26 = 1 remains, then 0 gives 'A', so the
        /// result is "AB". Numbers below 1 give an empty string.
        /// </summary>
        private string GetColumnLetter(int col)
        {
            if (col < 1) return string.Empty;
            string letter = String.Empty;
            while (col > 0)
            {
                int rem = (col - 1) % 26;
                letter = ((char)('A' + rem)) + letter;
                col = (col - 1) / 26;
            }
            return letter;
        }

        /// <summary>
        /// Phát hiện header
        /// </summary>
        private bool DetectHeader(object[,] sourceData, int startRow)
        {
            // A header is looked for only when the data starts at sheet row 1 and its first value
            // is not null.
            if (startRow != 1 || sourceData.Length == 0 || sourceData[0, 0] == null)
                return false;

            // "họ" and "tên" count only as whole words, since a name such as "Lê Văn Thọ" holds "họ".
            string headerText = sourceData[0, 0].ToString().ToLower();
            // Splitting on single spaces only means a tab or another separator joins words and
            // stops the whole-word match. The "name" and "full" checks are substring matches, so
            // "Full Name" or "Fullname" counts as a header.
            string[] words = headerText.Split(' ');
            return words.Contains("họ") || words.Contains("tên") ||
                   headerText.Contains("name") || headerText.Contains("full") ||
                   headerText.Contains("họ tên");
        }

        /// <summary>
        /// Ghi dữ liệu đã tách vào các cột
        /// </summary>
        private void WriteSeparatedNames(Microsoft.Office.Interop.Excel.Worksheet worksheet, object[,] sourceData, 
            int selectedColumn, int startRow, int totalRows, bool hasHeader)
        {
            // Skips array index 0 when it is the header, so output row i minus this offset lines
            // up with source row i.
            int dataStartIndex = hasHeader ? 1 : 0;
            int dataCount = totalRows - dataStartIndex;

            if (dataCount <= 0) return;

            // Sized to every data row. Null or blank source cells leave their two entries null, so
            // the bulk write clears those cells and the following rows stay aligned with their
            // sources.
            object[,] separatedData = new object[dataCount, 2];

            for (int i = dataStartIndex; i < totalRows; i++)
            {
                object cellValue = sourceData[i, 0];
                if (cellValue == null) continue;

                string fullName = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(fullName)) continue;

                // The name is trimmed before splitting, so leading or trailing spaces do not
                // create empty name parts.
                NameParts nameParts = textProcessingService.SeparateVietnameseName(fullName.Trim());
                int outputIndex = i - dataStartIndex;
                separatedData[outputIndex, 0] = nameParts.Ho;
                separatedData[outputIndex, 1] = nameParts.Ten;
            }

            // For startRow 1, totalRows 10 and a header, output covers rows 2 to 10, which is 9
            // rows, matching dataCount 9 and the array's first dimension.
            int outputStartRow = startRow + dataStartIndex;
            int outputEndRow = startRow + totalRows - 1;
            
            Microsoft.Office.Interop.Excel.Range outputRange = 
                worksheet.Range[worksheet.Cells[outputStartRow, selectedColumn + 1], 
                              worksheet.Cells[outputEndRow, selectedColumn + 2]];

            // One assignment of the whole array to the two-column range writes every row in a
            // single interop call instead of one call per cell.
            outputRange.Value2 = separatedData;
        }

        /// <summary>
        /// Áp dụng định dạng cho cột mới
        /// </summary>
        private void ApplyFormattingToNewColumns(Microsoft.Office.Interop.Excel.Worksheet worksheet, 
            int selectedColumn, int startRow, int totalRows)
        {
            try
            {
                // Row-1 cells of the two new columns, used only to reach their whole columns for
                // AutoFit.
                Microsoft.Office.Interop.Excel.Range newColumnsHandle = worksheet.Range[worksheet.Cells[1, selectedColumn + 1], 
                                                                                   worksheet.Cells[1, selectedColumn + 2]];

                // Copy formatting từ cột được chọn sang các cột mới
                try
                {
                    Microsoft.Office.Interop.Excel.Range sourceColumn = worksheet.Columns[selectedColumn];
                    // Copy goes through the Excel clipboard. Only formats are pasted, to each
                    // whole new column, so values written earlier are kept. A failure here is
                    // ignored and the run still counts as done.
                    sourceColumn.Copy();
                    
                    worksheet.Columns[selectedColumn + 1].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteFormats);
                    worksheet.Columns[selectedColumn + 2].PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteFormats);
                }
                catch
                {
                    // Bỏ qua nếu không copy được formatting
                }

                // Auto-fit column width
                try
                {
                    // AutoFit runs after values and formats are in place, so widths reflect the
                    // pasted font and the written names.
                    newColumnsHandle.EntireColumn.AutoFit();
                }
                catch { }

                try
                {
                    worksheet.Application.CutCopyMode = Microsoft.Office.Interop.Excel.XlCutCopyMode.xlCopy;
                }
                catch { }
            }
            catch
            {
                // Skip formatting nếu có lỗi - không ảnh hưởng đến chức năng chính
            }
        }

        /// <summary>
        /// Copy formatting từ range nguồn sang range đích
        /// </summary>
        private void CopyFormatting(Microsoft.Office.Interop.Excel.Range source, Microsoft.Office.Interop.Excel.Range target)
        {
            try
            {
                source.Copy();
                target.PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteFormats, 
                    Microsoft.Office.Interop.Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            }
            catch
            {
                // Fallback: Copy manual formatting nếu PasteSpecial không hoạt động
                try
                {
                    // When PasteSpecial throws, only this fixed set of font, fill and alignment
                    // properties is copied one by one. Borders and number formats are not carried
                    // over.
                    target.Font.Name = source.Font.Name;
                    target.Font.Size = source.Font.Size;
                    target.Font.Bold = source.Font.Bold;
                    target.Font.Italic = source.Font.Italic;
                    target.Font.Color = source.Font.Color;
                    target.Interior.Color = source.Interior.Color;
                    target.HorizontalAlignment = source.HorizontalAlignment;
                    target.VerticalAlignment = source.VerticalAlignment;
                }
                catch
                {
                    // Bỏ qua nếu không thể copy định dạng
                }
            }
        }

        /// <summary>
        /// Hiển thị thông báo hoàn thành
        /// </summary>
        private void ShowCompletionMessage(int processedCells, int skippedEmptyCells, bool isFullColumnSelected)
        {
            // Any non-zero count gives the success text with the number of cells. Zero, including
            // the count returned after a failed insert, gives the no-data text.
            string message = processedCells > 0 
                ? $"Đã tách họ và tên cho {processedCells} ô.\nThêm 2 cột mới: 'Họ' và 'Tên'."
                : "Không có dữ liệu họ tên nào để tách.";

            // The skipped-cell note appears only for trimmed ranges still over 50000 rows. Smaller
            // runs never show it, even when they contain blank cells.
            if (isFullColumnSelected && skippedEmptyCells > 0)
                message += $"\n(Đã bỏ qua {skippedEmptyCells} ô trống)";

            UiHelper.ShowInfo(message, "Thông báo");
        }
    }
}
