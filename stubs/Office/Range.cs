// Stand-in for Excel's Range (Microsoft.Office.Interop.Excel): a block of cells of one worksheet,
// handed on to ClosedXML. A range made by Rows or Columns counts and indexes by row or by column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Range : IEnumerable
    {
        internal enum Axis { Cells, Rows, Columns }

        internal readonly Worksheet Sheet;
        internal readonly int Top, Left, Bottom, Right;
        private readonly Axis axis;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right, Axis axis = Axis.Cells)
        {
            Sheet = sheet;
            Top = top; Left = left; Bottom = bottom; Right = right;
            this.axis = axis;
        }

        private IXLWorksheet Ws => Sheet.Inner;
        private IXLRange XL => Ws.Range(Top, Left, Bottom, Right);
        private int RowCount => Bottom - Top + 1;
        private int ColumnCount => Right - Left + 1;
        private bool WholeColumns => Top == 1 && Bottom == Worksheet.MaxRows;
        private bool WholeRows => Left == 1 && Right == Worksheet.MaxColumns;

        public Worksheet Worksheet => Sheet;
        private Application Application => Sheet.Application;
        public int Row => Top;
        public int Column => Left;
        public Range Cells => new Range(Sheet, Top, Left, Bottom, Right);
        public Range Rows => new Range(Sheet, Top, Left, Bottom, Right, Axis.Rows);
        public Range Columns => new Range(Sheet, Top, Left, Bottom, Right, Axis.Columns);
        public Range EntireColumn => new Range(Sheet, 1, Left, Worksheet.MaxRows, Right, Axis.Columns);
        public int Count => axis == Axis.Rows ? RowCount : axis == Axis.Columns ? ColumnCount : RowCount * ColumnCount;

        /// <summary>
        /// Cells[r, c] relative to the range's corner; with one index, the r-th row of Rows, the
        /// c-th column of Columns ("B:C" or "3:5" by address), or the n-th cell row by row.
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (ColumnIndex != null && ColumnIndex != Type.Missing)
                {
                    int r = Top + Convert.ToInt32(RowIndex) - 1, c = Left + Convert.ToInt32(ColumnIndex) - 1;
                    return new Range(Sheet, r, c, r, c);
                }
                if (RowIndex is string address)
                {
                    string[] ends = address.Split(':');
                    if (axis == Axis.Columns)
                        return new Range(Sheet, Top, XLHelper.GetColumnNumberFromLetter(ends[0]), Bottom, XLHelper.GetColumnNumberFromLetter(ends[ends.Length - 1]), axis);
                    if (axis == Axis.Rows)
                        return new Range(Sheet, int.Parse(ends[0]), Left, int.Parse(ends[ends.Length - 1]), Right, axis);
                    return Sheet.Block(Ws.Range(address));
                }
                int i = Convert.ToInt32(RowIndex) - 1;
                switch (axis)
                {
                    case Axis.Rows: return new Range(Sheet, Top + i, Left, Top + i, Right, axis);
                    case Axis.Columns: return new Range(Sheet, Top, Left + i, Bottom, Left + i, axis);
                    default: return new Range(Sheet, Top + i / ColumnCount, Left + i % ColumnCount, Top + i / ColumnCount, Left + i % ColumnCount);
                }
            }
        }

        /// <summary>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External].</summary>
        public AddressIndexer Address => new AddressIndexer(this);

        public class AddressIndexer
        {
            private readonly Range range;

            internal AddressIndexer(Range range) { this.range = range; }

            public string this[object RowAbsolute, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null]
            {
                get
                {
                    // ReferenceStyle is not read, so xlR1C1 still gives an A1 address; Excel would
                    // give the R1C1 form.
                    bool rowAbs = !(RowAbsolute is bool r) || r, colAbs = !(ColumnAbsolute is bool c) || c;
                    string Cell(int row, int col) => (colAbs ? "$" : "") + XLHelper.GetColumnLetterFromNumber(col) + (rowAbs ? "$" : "") + row;
                    string text = Cell(range.Top, range.Left);
                    if (range.RowCount > 1 || range.ColumnCount > 1) text += ":" + Cell(range.Bottom, range.Right);
                    // Names go in without quotes; Excel quotes the book and sheet when a name
                    // holds spaces, as in '[Book 1.xlsx]My Sheet'!$A$1.
                    return External is bool e && e ? $"[{range.Sheet.Book.Name}]{range.Sheet.Name}!{text}" : text;
                }
            }
        }

        // ---- values ----

        /// <summary>One cell gives its value; more give a 1-based object[,]. Set takes either.</summary>
        public object Value2
        {
            get => Read(ReadValue);
            set => Write(value, (cell, v) => WriteValue(cell, v));
        }

        /// <summary>The formula ("=...") of a formula cell, else its value as text.</summary>
        public object Formula =>
            Read(cell => cell.HasFormula ? "=" + cell.FormulaA1 : Convert.ToString(ReadValue(cell), CultureInfo.InvariantCulture));

        /// <summary>True when every cell holds a formula, false when none does, null when mixed.</summary>
        public object HasFormula
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return Ws.Cell(Top, Left).HasFormula;
                int formulas = Ws.CellsUsed(c => c.HasFormula).Count(Contains);
                return formulas == 0 ? false : formulas == RowCount * ColumnCount ? (object)true : null;
            }
        }

        /// <summary>What the top-left cell displays; an error reads as Excel shows it ("#N/A").</summary>
        public object Text
        {
            get
            {
                IXLCell cell = Ws.Cell(Top, Left);
                XLCellValue value = cell.HasFormula ? cell.CachedValue : cell.Value;
                if (value.IsError) return ErrorText[(int)value.GetError()];
                // A formula result is not formatted by the cell's number format here; Excel
                // displays it formatted, as it does constants.
                return cell.HasFormula ? value.ToString(CultureInfo.CurrentCulture) : cell.GetFormattedString();
            }
        }

        private static readonly string[] ErrorText = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };
        private static readonly int[] ErrorCodes = { -2146826288, -2146826281, -2146826273, -2146826265, -2146826259, -2146826252, -2146826246 };

        private object Read(Func<IXLCell, object> read)
        {
            if (RowCount == 1 && ColumnCount == 1) return read(Ws.Cell(Top, Left));
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
            // Cells without content stay null, so Formula on a block gives null for an empty cell,
            // where Excel gives an empty string.
            foreach (IXLCell cell in Ws.CellsUsed(XLCellsUsedOptions.Contents).Where(Contains))
                values[cell.Address.RowNumber - Top + 1, cell.Address.ColumnNumber - Left + 1] = read(cell);
            return values;
        }

        private void Write(object value, Action<IXLCell, object> write)
        {
            if (value is Array array && array.Rank == 2)
            {
                int rows = Math.Min(RowCount, array.GetLength(0)), cols = Math.Min(ColumnCount, array.GetLength(1));
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                        write(Ws.Cell(Top + r, Left + c), array.GetValue(array.GetLowerBound(0) + r, array.GetLowerBound(1) + c));
                return;
            }
            for (int r = Top; r <= Bottom; r++)
                for (int c = Left; c <= Right; c++)
                    write(Ws.Cell(r, c), value);
        }

        /// <summary>Numbers and dates as double, text, bool, null when empty, an error as Excel's Int32 code.</summary>
        internal static object ReadValue(IXLCell cell)
        {
            XLCellValue v = cell.HasFormula ? cell.CachedValue : cell.Value;
            switch (v.Type)
            {
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Text: return v.GetText();
                case XLDataType.DateTime: return v.GetDateTime().ToOADate();
                case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
                case XLDataType.Error: return ErrorCodes[(int)v.GetError()];
                default: return null;
            }
        }

        private static void WriteValue(IXLCell cell, object value)
        {
            switch (value)
            {
                case null: cell.Value = Blank.Value; break;
                case string s when s.StartsWith("="): cell.FormulaA1 = s.Substring(1); break;
                case string s: cell.Value = s; break;
                case bool b: cell.Value = b; break;
                case DateTime d: cell.Value = d; break;
                case IConvertible n when !(n is char): cell.Value = n.ToDouble(CultureInfo.InvariantCulture); break;
                default: cell.Value = value.ToString(); break;
            }
        }

        private bool Contains(IXLCell cell) =>
            cell.Address.RowNumber >= Top && cell.Address.RowNumber <= Bottom && cell.Address.ColumnNumber >= Left && cell.Address.ColumnNumber <= Right;

        public IEnumerator GetEnumerator()
        {
            for (int r = Top; r <= Bottom; r++)
                for (int c = Left; c <= Right; c++)
                    yield return new Range(Sheet, r, c, r, c);
        }

        // ---- formats ----

        internal IXLStyle Style =>
            WholeColumns ? Ws.Columns(Left, Right).Style : WholeRows ? Ws.Rows(Top, Bottom).Style : XL.Style;

        internal IXLStyle TopLeftStyle => Ws.Cell(Top, Left).Style;

        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);
        public FormatConditions FormatConditions => new FormatConditions(this, Ws);

        public object NumberFormat
        {
            get => TopLeftStyle.NumberFormat.Format;
            set => Style.NumberFormat.Format = (string)value;
        }

        public object HorizontalAlignment
        {
            // Reads give ClosedXML's alignment value, not Excel's XlHAlign number (-4108 for
            // centre); VerticalAlignment reads the same way.
            get => TopLeftStyle.Alignment.Horizontal;
            set
            {
                switch ((XlHAlign)Convert.ToInt32(value))
                {
                    case XlHAlign.xlHAlignCenter: Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center; break;
                    case XlHAlign.xlHAlignLeft: Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left; break;
                    case XlHAlign.xlHAlignRight: Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right; break;
                    default: Style.Alignment.Horizontal = XLAlignmentHorizontalValues.General; break;
                }
            }
        }

        public object VerticalAlignment
        {
            get => TopLeftStyle.Alignment.Vertical;
            set
            {
                switch ((XlVAlign)Convert.ToInt32(value))
                {
                    case XlVAlign.xlVAlignTop: Style.Alignment.Vertical = XLAlignmentVerticalValues.Top; break;
                    case XlVAlign.xlVAlignCenter: Style.Alignment.Vertical = XLAlignmentVerticalValues.Center; break;
                    default: Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom; break;
                }
            }
        }

        public object RowHeight
        {
            get => Ws.Row(Top).Height;
            set => Ws.Rows(Top, Bottom).Height = Convert.ToDouble(value);
        }

        public object AutoFit()
        {
            if (axis == Axis.Rows) Ws.Rows(Top, Bottom).AdjustToContents();
            else if (WholeColumns) Ws.Columns(Left, Right).AdjustToContents();
            else Ws.Columns(Left, Right).AdjustToContents(Top, Bottom);
            return true;
        }

        // ---- editing ----

        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // Only whole rows or columns are inserted: a block shifted down gets whole rows above
            // it and any other block gets whole columns before it. CopyOrigin is not read; Excel
            // shifts only the block's own cells.
            if (WholeRows || (Shift != null && Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftDown && !WholeColumns))
                Ws.Row(Top).InsertRowsAbove(RowCount);
            else
                Ws.Column(Left).InsertColumnsBefore(ColumnCount);
            return true;
        }

        public object Delete(object Shift = null)
        {
            // Shift is not read, so a block that is not whole rows or columns always shifts cells
            // up; Excel shifts them left for xlShiftToLeft.
            if (WholeRows) Ws.Rows(Top, Bottom).Delete();
            else if (WholeColumns) Ws.Columns(Left, Right).Delete();
            else XL.Delete(XLShiftDeletedCells.ShiftCellsUp);
            return true;
        }

        public object ClearContents()
        {
            XL.Clear(XLClearOptions.Contents);
            return true;
        }

        public object Clear()
        {
            XL.Clear();
            return true;
        }

        /// <summary>
        /// Across is not read; Excel merges each row separately when it is true.
        /// </summary>
        public void Merge(object Across = null) => XL.Merge();

        public void UnMerge()
        {
            foreach (IXLRange merged in Ws.MergedRanges.Where(Overlaps).ToList()) merged.Unmerge();
        }

        /// <summary>True when the whole range lies in one merged area, false when nothing in it is merged, null when mixed.</summary>
        public object MergeCells
        {
            get
            {
                List<IXLRange> merged = Ws.MergedRanges.Where(Overlaps).ToList();
                if (merged.Count == 0) return false;
                return merged.Any(m => m.Contains(XL)) ? (object)true : null;
            }
        }

        internal bool Overlaps(IXLRange range) =>
            range.RangeAddress.FirstAddress.RowNumber <= Bottom && range.RangeAddress.LastAddress.RowNumber >= Top &&
            range.RangeAddress.FirstAddress.ColumnNumber <= Right && range.RangeAddress.LastAddress.ColumnNumber >= Left;

        public object Copy(object Destination = null)
        {
            // Destination is not read, and the system clipboard is left untouched; Excel copies
            // straight into a given Destination.
            Application.Clipboard = this;
            Application.CutCopyMode = XlCutCopyMode.xlCopy;
            return true;
        }

        /// <summary>Pastes the copied range; only formats (xlPasteFormats) are taken, cell by cell over the used rows.</summary>
        public object PasteSpecial(object Paste = null, object Operation = null)
        {
            // Paste and Operation are not read, so xlPasteAll also copies formats only; when
            // nothing was copied, Excel raises a COMException instead.
            Range source = Application.Clipboard;
            if (source == null) throw new InvalidOperationException("Nothing was copied.");
            int rows = Math.Min(Math.Min(source.RowCount, RowCount), Sheet.UsedRange.Bottom - Top + 1);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < source.ColumnCount; c++)
                    Ws.Cell(Top + r, Left + c).Style = source.Ws.Cell(source.Top + r, source.Left + c).Style;
            return true;
        }

        // ---- finding and selecting ----

        /// <summary>
        /// Find("*") as Excel does it: the next (or previous) non-empty cell after the After cell,
        /// by rows or by columns, wrapping round the range; the After cell is looked at last.
        /// </summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // What, LookIn, LookAt and MatchCase are not read, so any cell with content matches.
            // SearchOrder and SearchDirection count only as their enums: a plain 2 searches by
            // rows and forward here, unlike Excel.
            bool byColumns = SearchOrder is XlSearchOrder order && order == XlSearchOrder.xlByColumns;
            bool previous = SearchDirection is XlSearchDirection direction && direction == XlSearchDirection.xlPrevious;
            Range after = After as Range ?? new Range(Sheet, Top, Left, Top, Left);
            Func<int, int, (int, int)> key = (r, c) => byColumns ? (c, r) : (r, c);
            (int, int) start = key(after.Top, after.Left);
            List<(int, int)> found = Ws.CellsUsed(XLCellsUsedOptions.Contents).Where(Contains)
                .Select(c => key(c.Address.RowNumber, c.Address.ColumnNumber)).OrderBy(k => k).ToList();
            if (found.Count == 0) return null;
            (int, int) hit = previous
                ? found.LastOrDefault(k => k.CompareTo(start) < 0) is var p && p != default ? p : found.Last()
                : found.FirstOrDefault(k => k.CompareTo(start) > 0) is var n && n != default ? n : found.First();
            return byColumns ? new Range(Sheet, hit.Item2, hit.Item1, hit.Item2, hit.Item1) : new Range(Sheet, hit.Item1, hit.Item2, hit.Item1, hit.Item2);
        }

        /// <summary>xlCellTypeVisible: the first area of rows that are not hidden; throws when none is visible.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // Type is not read and hidden columns stay in; Excel honours both, returns every
            // visible area and raises a COMException when none is found.
            int first = Top;
            while (first <= Bottom && Ws.Row(first).IsHidden) first++;
            if (first > Bottom) throw new InvalidOperationException("No cells were found.");
            int last = first;
            while (last < Bottom && !Ws.Row(last + 1).IsHidden) last++;
            return new Range(Sheet, first, Left, last, Right);
        }

        public object Select()
        {
            Sheet.Select(this);
            return true;
        }

        /// <summary>With no field, toggles the AutoFilter; otherwise sets it on the range (a header row extends to the used rows).</summary>
        public object AutoFilter(object Field = null, object Criteria1 = null, object Operator = null, object Criteria2 = null, object VisibleDropDown = null)
        {
            // The criteria, Operator and VisibleDropDown are not read, so no rows are filtered;
            // Excel filters the Field column by them.
            if (Field == null && Ws.AutoFilter.IsEnabled)
            {
                Ws.AutoFilter.Clear();
                return true;
            }
            int bottom = RowCount == 1 ? Math.Max(Bottom, Sheet.UsedRange.Bottom) : Bottom;
            Ws.Range(Top, Left, bottom, Right).SetAutoFilter();
            return true;
        }
    }
}
