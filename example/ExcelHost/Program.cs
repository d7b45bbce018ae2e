// The start: ExcelHost <ribbon-button-name> <workbook.xlsx>... opens the workbooks (the last one
// active) in the Excel stand-in, loads the add-in as VSTO does, and clicks the named button if it
// is enabled, then saves the workbooks.
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ExcelHost <ribbon-button-name> <workbook.xlsx>...");
            return 2;
        }

        string missing = args.Skip(1).FirstOrDefault(path => !File.Exists(path));
        if (missing != null)
        {
            Console.Error.WriteLine($"File not found: {missing}");
            return 1;
        }

        var excel = new Excel.Application();
        var workbooks = args.Skip(1).Select(path => excel.Workbooks.Open(path)).ToList();
        AddInHost host = AddInHost.Load(typeof(cyrovo.ThisAddIn).Assembly, excel);

        var button = host.Button(args[0]);
        if (button == null)
        {
            Console.Error.WriteLine($"No ribbon button named {args[0]}.");
            host.Shutdown();
            return 1;
        }

        if (button.Enabled)
        {
            button.PerformClick();
            foreach (Excel.Workbook workbook in excel.Workbooks) workbook.Save();
            Console.WriteLine($"{args[0]} done; {workbooks.Count} workbook(s) saved.");
        }
        else
        {
            bool expired = ((cyrovo.ThisAddIn)host.AddIn).IsDisabled;
            Console.WriteLine($"{args[0]} is disabled" + (expired ? ": the add-in has expired." : "."));
        }

        host.Shutdown();
        return 0;
    }
}
