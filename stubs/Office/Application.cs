// Stand-in for Excel's Application and Workbooks (Microsoft.Office.Interop.Excel). It keeps the
// open workbooks, the active one and the application settings, and raises the two events the
// add-in joins: SheetSelectionChange and WorkbookActivate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public dynamic Selection => ActiveWorkbook?.ActiveSheet?.Selection;
        public Range ActiveCell
        {
            get
            {
                // The active cell here is always the selection's top-left cell; in Excel it can be
                // any cell of the selection.
                Range selection = ActiveWorkbook?.ActiveSheet?.Selection;
                return selection?.Sheet.Cell(selection.Top, selection.Left);
            }
        }

        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public dynamic StatusBar { get; set; } = false;
        public XlCutCopyMode CutCopyMode { get; set; }
        internal Range Clipboard { get; set; }

        /// <summary>The automation objects of the loaded add-ins, by ProgId.</summary>
        public Core.COMAddIns COMAddIns { get; } = new Core.COMAddIns();

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        internal void Activate(Workbook workbook)
        {
            if (ActiveWorkbook == workbook) return;
            ActiveWorkbook = workbook;
            if (EnableEvents) WorkbookActivate?.Invoke(workbook);
        }

        internal void RaiseSelectionChange(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        private readonly List<Workbook> open = new List<Workbook>();

        internal Workbooks(Application app) { this.app = app; }

        /// <summary>Opens an .xlsx/.xlsm file and makes it active; a file already open is returned as it is.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Notify = null, object AddToMru = null)
        {
            string path = Path.GetFullPath(Filename);
            Workbook workbook = open.FirstOrDefault(w => string.Equals(w.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (workbook == null)
            {
                // UpdateLinks, Notify and AddToMru are not read, and ReadOnly counts only when it
                // is a bool; Excel acts on all four.
                workbook = new Workbook(app, path, ReadOnly is bool readOnly && readOnly);
                open.Add(workbook);
            }
            app.Activate(workbook);
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            open.Remove(workbook);
            if (app.ActiveWorkbook == workbook)
                app.ActiveWorkbook = open.LastOrDefault();
        }

        public IEnumerator GetEnumerator() => open.ToList().GetEnumerator();
    }
}
