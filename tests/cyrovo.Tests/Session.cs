using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using cyrovo;
using cyrovo.Helpers;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo.Tests
{
    /// <summary>
    /// One test's Excel: input workbooks built with ClosedXML in a temporary folder, opened in the
    /// Excel stand-in, and the add-in loaded through the stand-in host as the example loads it.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        /// <summary>
        /// Reads the private constant on ExcelMetadataHelper by reflection, so built files carry
        /// the same type property name that helper uses.
        /// </summary>
        public static readonly string TypeProperty = (string)typeof(ExcelMetadataHelper)
            .GetField("ExcelTypePropertyName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// A new GUID per session keeps sessions from sharing files; Dispose deletes the whole
        /// folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cyrovo-" + Guid.NewGuid().ToString("N"));
        public readonly Excel.Application Excel = new Excel.Application();
        public readonly Dialogs Dialogs = new Dialogs();
        public AddInHost Host;

        public Session() { Directory.CreateDirectory(Folder); }

        /// <summary>
        /// Throws NullReferenceException until Start has set Host.
        /// </summary>
        public ThisAddIn AddIn => (ThisAddIn)Host.AddIn;
        public Ribbon1 Ribbon => Globals.Ribbons.Ribbon1;
        /// <summary>
        /// After Start(a, b) this is b, because each Open leaves the opened workbook active.
        /// </summary>
        public Excel.Workbook Book => Excel.ActiveWorkbook;
        public Excel.Worksheet Sheet(string name) => (Excel.Worksheet)Book.Worksheets[name];

        /// <summary>Builds a workbook file (typed when type is given) and returns its path.</summary>
        public string Build(string name, string type, Action<XLWorkbook> build, string folder = null)
        {
            string path = Path.Combine(folder ?? Folder, name + ".xlsx");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var wb = new XLWorkbook())
            {
                // With a null type no property is written, which gives an untyped workbook.
                if (type != null) wb.CustomProperties.Add(TypeProperty, type);
                build(wb);
                // Formulas are not evaluated on save.
                wb.SaveAs(path, new SaveOptions { EvaluateFormulasBeforeSaving = false });
            }
            return path;
        }

        public Excel.Workbook Open(string path) => Excel.Workbooks.Open(path);

        /// <summary>Opens the files (the last one active) and loads the add-in.</summary>
        public Session Start(params string[] paths) => Start(true, paths);

        public Session Start(bool ribbonLoad, params string[] paths)
        {
            // Paths open in the given order, so the last one is active when the add-in loads.
            foreach (string path in paths) Open(path);
            Host = AddInHost.Load(typeof(ThisAddIn).Assembly, Excel, ribbonLoad);
            return this;
        }

        /// <summary>
        /// The type is stored as a sheet-scoped name holding a quoted string formula: type "X"
        /// gives ="X".
        /// </summary>
        public static void SheetType(IXLWorksheet ws, string type) => ws.DefinedNames.Add("sheet_type", $"=\"{type}\"");

        public static IXLWorksheet Rows(IXLWorkbook wb, string sheet, params object[][] rows)
        {
            IXLWorksheet ws = wb.AddWorksheet(sheet);
            // Entry [r][c] goes to 1-based cell (r+1, c+1); null entries leave the cell empty, so
            // rows may be ragged or sparse.
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != null) ws.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            return ws;
        }

        public void Dispose()
        {
            // Host is null when Start was never called.
            Host?.Shutdown();
            Dialogs.Dispose();
            // The list is copied first because closing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
            // Deletion errors, such as a file still open, are ignored.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }

    /// <summary>
    /// Answers the modal dialogs as they open: it records what each says, answers message boxes
    /// (Yes/No from the queue, Yes when it is empty), presses OK in colour and folder dialogs,
    /// and closes any other dialog, failing the test rather than hanging.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private static readonly FieldInfo MessageText = typeof(Forms.SimpleMessageForm).GetField("_text", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// A Windows Forms timer ticks through the message loop, so it keeps firing while a modal
        /// dialog's own loop runs.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };
        /// <summary>
        /// Remembers answered forms so a form still closing is not answered again on the next tick.
        /// </summary>
        private readonly HashSet<Form> handled = new HashSet<Form>();

        public readonly List<string> Seen = new List<string>();
        public readonly Queue<DialogResult> YesNo = new Queue<DialogResult>();

        public Dialogs()
        {
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        public string Last => Seen.LastOrDefault();

        private void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !handled.Contains(f)).ToList())
            {
                handled.Add(form);
                if (form is Forms.SimpleMessageForm)
                {
                    Seen.Add(form.Text + ": " + MessageText.GetValue(form));
                    // A message box counts as Yes/No when any button returns Yes. With YesNo
                    // holding [No], the first such box gets No and every later one gets Yes; other
                    // message boxes get OK.
                    bool yesNo = ButtonsOf(form).Any(b => b.DialogResult == DialogResult.Yes);
                    form.DialogResult = yesNo ? (YesNo.Count > 0 ? YesNo.Dequeue() : DialogResult.Yes) : DialogResult.OK;
                }
                else if (form.GetType().Namespace != typeof(Forms.SimpleMessageForm).Namespace && ButtonsOf(form).Any(b => b.Text == "OK"))
                {
                    // Mono's ColorDialog and FolderBrowserDialog: the folder tree's root is the
                    // Desktop folder (XDG_DESKTOP_DIR).
                    Seen.Add(form.GetType().Name + ": " + form.Text);
                    // Selects the first root node so the folder dialog has a selection when OK is
                    // pressed.
                    TreeView tree = ControlsOf(form).OfType<TreeView>().FirstOrDefault();
                    if (tree != null && tree.Nodes.Count > 0) tree.SelectedNode = tree.Nodes[0];
                    ButtonsOf(form).First(b => b.Text == "OK").PerformClick();
                }
                else
                {
                    // Records the title and every non-empty control text, joined with " | ".
                    Seen.Add(form.Text + ": " + string.Join(" | ", ControlsOf(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
                    form.DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Depth-first: each control comes before its children.
        /// </summary>
        private static IEnumerable<Control> ControlsOf(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(ControlsOf(c)));

        private static IEnumerable<Button> ButtonsOf(Form form) => ControlsOf(form).OfType<Button>();

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
