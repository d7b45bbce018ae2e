// Stand-in for Excel's Worksheet (Microsoft.Office.Interop.Excel) with its names, protection and
// AutoFilter, over a ClosedXML worksheet.
using System;
using System.Collections;
using System.Linq;
using ClosedXML.Excel;
using XlRange = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly Workbook Book;
        internal readonly IXLWorksheet Inner;
        internal XlRange Selection;

        internal Worksheet(Workbook book, IXLWorksheet inner)
        {
            Book = book;
            Inner = inner;
            Selection = Cell(1, 1);
        }

        public string Name { get => Inner.Name; set => Inner.Name = value; }
        public object Parent => Book;
        public Application Application => Book.Application;

        public XlRange Cells => new XlRange(this, 1, 1, MaxRows, MaxColumns);
        public XlRange Rows => new XlRange(this, 1, 1, MaxRows, MaxColumns, XlRange.Axis.Rows);
        public XlRange Columns => new XlRange(this, 1, 1, MaxRows, MaxColumns, XlRange.Axis.Columns);

        /// <summary>Range["A1"], Range["B8", "AI800"] or Range[cell1, cell2].</summary>
        public RangeIndexer Range => new RangeIndexer(this);

        /// <summary>The block from the first to the last cell holding a value, a formula or a format; A1 on an empty sheet.</summary>
        public XlRange UsedRange
        {
            get
            {
                IXLRange used = Inner.RangeUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats | XLCellsUsedOptions.MergedRanges);
                return used == null ? Cell(1, 1) : Block(used);
            }
        }

        /// <summary>The sheet-scoped names, each reading "Sheet!name" with its RefersTo formula.</summary>
        public IEnumerable Names => Inner.DefinedNames.Select(n => new DefinedName(Inner.Name + "!" + n.Name, n.RefersTo)).ToList();

        public bool ProtectContents => Inner.Protection.IsProtected;
        /// <summary>
        /// Both flags follow the one protected state here; in Excel, drawing objects and scenarios
        /// are protected separately, through Protect's own DrawingObjects and Scenarios arguments.
        /// </summary>
        public bool ProtectDrawingObjects => Inner.Protection.IsProtected;
        public bool ProtectScenarios => Inner.Protection.IsProtected;
        public Protection Protection => new Protection(Inner.Protection);

        /// <summary>
        /// Excel's Protect also takes DrawingObjects, Contents, Scenarios and UserInterfaceOnly
        /// after Password, and more Allow flags among these. Positional arguments therefore reach
        /// other parameters here, only named ones match, and the missing flags cannot be set.
        /// </summary>
        public void Protect(object Password = null, object AllowFormattingCells = null, object AllowFormattingRows = null, object AllowInsertingRows = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null)
        {
            IXLSheetProtection protection = Inner.Protect(Password as string);
            void Allow(object flag, XLSheetProtectionElements element)
            {
                if (flag is bool allowed && allowed) protection.AllowElement(element);
            }
            Allow(AllowFormattingCells, XLSheetProtectionElements.FormatCells);
            Allow(AllowFormattingRows, XLSheetProtectionElements.FormatRows);
            Allow(AllowInsertingRows, XLSheetProtectionElements.InsertRows);
            Allow(AllowDeletingRows, XLSheetProtectionElements.DeleteRows);
            Allow(AllowSorting, XLSheetProtectionElements.Sort);
            Allow(AllowFiltering, XLSheetProtectionElements.AutoFilter);
        }

        /// <summary>Lifts the protection; a wrong password throws, as in Excel.</summary>
        public void Unprotect(object Password = null)
        {
            if (Inner.Protection.IsProtected) Inner.Unprotect(Password as string);
        }

        public AutoFilter AutoFilter => Inner.AutoFilter.IsEnabled ? new AutoFilter(Inner.AutoFilter) : null;

        public bool AutoFilterMode
        {
            get => Inner.AutoFilter.IsEnabled;
            set { if (!value && Inner.AutoFilter.IsEnabled) Inner.AutoFilter.Clear(); }
        }

        public void Activate()
        {
            Book.ActiveSheet = this;
            Book.Activate();
        }

        internal XlRange Cell(int row, int column) => new XlRange(this, row, column, row, column);

        internal XlRange Block(IXLRangeBase range) => new XlRange(this,
            range.RangeAddress.FirstAddress.RowNumber, range.RangeAddress.FirstAddress.ColumnNumber,
            range.RangeAddress.LastAddress.RowNumber, range.RangeAddress.LastAddress.ColumnNumber);

        /// <summary>
        /// Activates the sheet first, whereas Excel's Range.Select fails on a sheet that is not
        /// active.
        /// </summary>
        internal void Select(XlRange range)
        {
            Activate();
            Selection = range;
            Application.RaiseSelectionChange(this, range);
        }
    }

    public class RangeIndexer
    {
        private readonly Worksheet sheet;

        internal RangeIndexer(Worksheet sheet) { this.sheet = sheet; }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range first = Resolve(Cell1);
                Range last = Cell2 == null || Cell2 == Type.Missing ? first : Resolve(Cell2);
                return new Range(sheet, Math.Min(first.Top, last.Top), Math.Min(first.Left, last.Left),
                    Math.Max(first.Bottom, last.Bottom), Math.Max(first.Right, last.Right));
            }
        }

        private Range Resolve(object cell) => cell as Range ?? sheet.Block(sheet.Inner.Range((string)cell));
    }

    public interface Name
    {
        string Name { get; }
        object RefersTo { get; }
    }

    internal class DefinedName : Name
    {
        internal DefinedName(string name, string refersTo)
        {
            Name = name;
            RefersTo = refersTo.StartsWith("=") ? refersTo : "=" + refersTo;
        }

        public string Name { get; }
        public object RefersTo { get; }
    }

    /// <summary>What a protected sheet still allows; the add-in reads these by reflection.</summary>
    public class Protection
    {
        private readonly IXLSheetProtection inner;

        internal Protection(IXLSheetProtection inner) { this.inner = inner; }

        /// <summary>
        /// Only three of Excel's Allow properties exist here; others that Excel has, such as
        /// AllowInsertingRows, are absent.
        /// </summary>
        public bool AllowFormattingCells => inner.AllowedElements.HasFlag(XLSheetProtectionElements.FormatCells);
        public bool AllowFormattingColumns => inner.AllowedElements.HasFlag(XLSheetProtectionElements.FormatColumns);
        public bool AllowFormattingRows => inner.AllowedElements.HasFlag(XLSheetProtectionElements.FormatRows);
    }

    public class AutoFilter
    {
        private readonly IXLAutoFilter inner;

        internal AutoFilter(IXLAutoFilter inner) { this.inner = inner; }

        public Filters Filters => new Filters(inner);
    }

    public class Filters
    {
        private readonly IXLAutoFilter inner;

        internal Filters(IXLAutoFilter inner) { this.inner = inner; }

        /// <summary>The filter of the i-th column of the filtered range; past the last column it throws.</summary>
        public Filter this[int index]
        {
            get
            {
                if (index < 1 || index > inner.Range.ColumnCount()) throw new ArgumentOutOfRangeException(nameof(index));
                return new Filter(inner.Column(index).FilterType != XLFilterType.None);
            }
        }
    }

    public class Filter
    {
        internal Filter(bool on) { On = on; }

        public bool On { get; }
    }
}
