using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo.Helpers
{
    /// <summary>
    /// The content hash that a signature covers.
    /// </summary>
    internal static class WorkbookHashHelper
    {
        /// <summary>
        /// SHA-256, as hex, over each worksheet's name and its used cells' formulas or values, in
        /// order. Custom XML parts (the signature itself) do not enter it. Null when it cannot be
        /// computed.
        /// </summary>
        public static string ComputeWorkbookHash(Excel.Workbook workbook)
        {
            if (workbook == null) return null;
            try
            {
                var content = new StringBuilder();
                foreach (Excel.Worksheet ws in workbook.Worksheets)
                {
                    content.Append("sheet:").Append(ws.Name).Append('\n');
                    Excel.Range used = ws.UsedRange;
                    object formulas = used.Formula;
                    if (!(formulas is object[,] cells))
                    {
                        cells = new object[1, 1];
                        cells[0, 0] = formulas;
                    }
                    int rowBase = cells.GetLowerBound(0), colBase = cells.GetLowerBound(1);
                    for (int r = 0; r < cells.GetLength(0); r++)
                    {
                        for (int c = 0; c < cells.GetLength(1); c++)
                        {
                            string text = Convert.ToString(cells[rowBase + r, colBase + c], CultureInfo.InvariantCulture);
                            if (string.IsNullOrEmpty(text)) continue;
                            content.Append(used.Row + r).Append(',').Append(used.Column + c).Append(':').Append(text).Append('\n');
                        }
                    }
                }

                using (var sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(content.ToString()));
                    return BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
