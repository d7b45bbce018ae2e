// Stand-in for Excel's Workbook and Sheets (Microsoft.Office.Interop.Excel): a workbook wraps a
// ClosedXML XLWorkbook read from its file. Custom XML parts, which ClosedXML does not keep, are
// read and written through DocumentFormat.OpenXml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly XLWorkbook Inner;
        private readonly Dictionary<IXLWorksheet, Worksheet> sheets = new Dictionary<IXLWorksheet, Worksheet>();
        private Worksheet activeSheet;

        internal Workbook(Application app, string path, bool readOnly)
        {
            Application = app;
            FullName = path;
            ReadOnly = readOnly;
            Inner = new XLWorkbook(path);
            using (var document = SpreadsheetDocument.Open(path, false))
            {
                foreach (CustomXmlPart part in document.WorkbookPart.CustomXmlParts)
                    using (var reader = new StreamReader(part.GetStream()))
                        CustomXMLParts.Add(reader.ReadToEnd());
            }
            Worksheets = new Sheets(this);
        }

        public Application Application { get; }
        public string FullName { get; }
        public string Name => Path.GetFileName(FullName);
        public bool ReadOnly { get; }
        public Sheets Worksheets { get; }
        public Core.CustomXMLParts CustomXMLParts { get; } = new Core.CustomXMLParts();
        public Vbe.Interop.VBProject VBProject { get; } = new Vbe.Interop.VBProject();

        /// <summary>The custom document properties, each as a DocumentProperty with Name and Value.</summary>
        public object CustomDocumentProperties =>
            Inner.CustomProperties.Select(p => new Core.DocumentProperty(p.Name, p.Value)).ToList();

        public Worksheet ActiveSheet
        {
            get => activeSheet ?? (Inner.Worksheets.Count > 0 ? Wrap(Inner.Worksheet(1)) : null);
            internal set => activeSheet = value;
        }

        public void Activate() => Application.Activate(this);

        /// <summary>Saves to the file it was opened from, custom XML parts included; cached formula values are kept.</summary>
        public void Save()
        {
            Inner.Save(new SaveOptions { EvaluateFormulasBeforeSaving = false });
            using (var document = SpreadsheetDocument.Open(FullName, true))
            {
                WorkbookPart part = document.WorkbookPart;
                part.DeleteParts(part.CustomXmlParts.ToList());
                foreach (Core.CustomXMLPart xml in CustomXMLParts)
                {
                    CustomXmlPart added = part.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    using (var writer = new StreamWriter(added.GetStream(FileMode.Create)))
                        writer.Write(xml.XML);
                }
            }
        }

        public void Close(object SaveChanges = null)
        {
            if (SaveChanges is bool save && save) Save();
            Application.Workbooks.Remove(this);
        }

        internal Worksheet Wrap(IXLWorksheet sheet)
        {
            if (!sheets.TryGetValue(sheet, out Worksheet wrapper))
                sheets[sheet] = wrapper = new Worksheet(this, sheet);
            return wrapper;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook book;

        internal Sheets(Workbook book) { this.book = book; }

        public int Count => book.Inner.Worksheets.Count;

        /// <summary>A sheet by its 1-based position or by its name; an unknown one throws, as in Excel.</summary>
        public object this[object index] =>
            book.Wrap(index is string name ? book.Inner.Worksheet(name) : book.Inner.Worksheet(Convert.ToInt32(index)));

        /// <summary>Adds a sheet after the given one (at the end without one) and makes it active.</summary>
        public object Add(object After = null)
        {
            int position = After is Worksheet after ? after.Inner.Position + 1 : Count + 1;
            int n = Count + 1;
            while (book.Inner.Worksheets.Contains("Sheet" + n)) n++;
            Worksheet sheet = book.Wrap(book.Inner.Worksheets.Add("Sheet" + n, position));
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator() => book.Inner.Worksheets.Select(book.Wrap).ToList().GetEnumerator();
    }
}
