/*
 * Reads type tags stored in Excel files, inspects sheets, selections and used columns, and
 * converts values: whole amounts into Vietnamese number words, and times into fractions of a day
 * and hour differences. A workbook's type is a custom document property, and a sheet's type is a
 * sheet-scoped defined name whose formula is a quoted string. ReadVND splits an amount with
 * SplitIntoGroups and reads each group with ReadThreeDigits. TimeDiff turns both inputs into day
 * fractions through ToFractionOfDay and TryToFractionOfDay. Most Excel calls are wrapped so that
 * failures come back as null, false, 0 or 0.0 rather than as exceptions. The only shared state is
 * read-only lookup tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo.Helpers
{
    internal static class ExcelMetadataHelper
    {
        /// <summary>
        /// Name of the custom document property that GetWorkbookExcelType matches with a
        /// case-sensitive comparison.
        /// </summary>
        private const string ExcelTypePropertyName = "draverio_excel_type";
        /// <summary>
        /// Name matched, case-insensitively and after any "Sheet!" prefix is removed, against each
        /// defined name in a worksheet's Names collection.
        /// </summary>
        private const string SheetTypeName = "sheet_type";

        /// <summary>
        /// Word for each single digit, used by ReadThreeDigits for hundreds, tens and units.
        /// </summary>
        internal static readonly Dictionary<int, string> DigitWords =
            new Dictionary<int, string>
            {
                { 0, "không" }, { 1, "một" }, { 2, "hai" }, { 3, "ba" }, { 4, "bốn" },
                { 5, "năm" }, { 6, "sáu" }, { 7, "bảy" }, { 8, "tám" }, { 9, "chín" }
            };

        /// <summary>
        /// Indexed by a three-digit group's position counted from the right. Index 0 is empty so
        /// the units group gets no scale word, and index 4 covers the fifth group. Groups beyond
        /// index 4 get no scale word at all.
        /// </summary>
        internal static readonly string[] ScaleNames =
            { "", "nghìn", "triệu", "tỷ", "nghìn tỷ" };

        /// <summary>
        /// Splits the absolute value into base-1000 groups, most significant first; for example
        /// 1234567 gives [1, 234, 567]. Zero gives the single group [0], and the sign is dropped.
        /// </summary>
        private static List<int> SplitIntoGroups(long number)
        {
            var groups = new List<int>();
            long n = Math.Abs(number);
            if (n == 0L)
            {
                groups.Add(0);
                return groups;
            }

            while (n > 0L)
            {
                groups.Add((int)(n % 1000L));
                n /= 1000L;
            }

            // The loop collects groups from least significant upward, so reversing puts the
            // highest group first, which is the order ReadVND reads them.
            groups.Reverse();
            return groups;
        }

        private static string ReadThreeDigits(int number)
        {
            return ReadThreeDigits(number, false);
        }

        /// <summary>
        /// Reads 0–999 as words. forceHundreds makes a group below 100 say "không trăm", so that
        /// the group is still read as three digits when a higher group comes before it. For
        /// example, 5 gives "không trăm linh năm" when forced, and "năm" when not.
        /// </summary>
        private static string ReadThreeDigits(int number, bool forceHundreds)
        {
            // Values outside one group are returned as plain digits rather than words.
            if (number < 0 || number > 999) return number.ToString();
            if (number == 0) return forceHundreds ? "không" : string.Empty;

            int h = number / 100;
            int t = (number / 10) % 10;
            int u = number % 10;
            var parts = new List<string>(5);

            if (h > 0)
            {
                parts.Add(DigitWords[h]);
                parts.Add("trăm");
            }
            else if (forceHundreds)
            {
                parts.Add("không");
                parts.Add("trăm");
            }

            if (t == 0)
            {
                // "linh" bridges an empty tens place only when a hundreds word was written and a
                // unit follows. For example, 105 gives "một trăm linh năm", and 100 gives just
                // "một trăm".
                if ((h > 0 || forceHundreds) && u != 0)
                {
                    parts.Add("linh");
                }
            }
            else if (t == 1)
            {
                parts.Add("mười");
            }
            else
            {
                parts.Add(DigitWords[t]);
                parts.Add("mươi");
            }

            if (u != 0)
            {
                string unitWord;
                if (u == 1)
                {
                    // A unit of 1 becomes "mốt" only after a tens of 2 or more. So 21 gives "hai
                    // mươi mốt", while 11 stays "mười một".
                    unitWord = (t >= 2) ? "mốt" : DigitWords[1];
                }
                else if (u == 5)
                {
                    // A unit of 5 becomes "lăm" after any non-zero tens, so 15 gives "mười lăm"
                    // and 25 gives "hai mươi lăm".
                    unitWord = (t >= 1) ? "lăm" : DigitWords[5];
                }
                else
                {
                    unitWord = DigitWords[u];
                }
                parts.Add(unitWord);
            }

            return string.Join(" ", parts).Trim();
        }

        /// <summary>
        /// Returns null when there is no application, and also when reading ActiveWorkbook or its
        /// property throws.
        /// </summary>
        public static string GetActiveWorkbookExcelType(Excel.Application app)
        {
            if (app == null)
            {
                return null;
            }

            try
            {
                return GetWorkbookExcelType(app.ActiveWorkbook);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The workbook of this file when the user already has it open, else null. A search that
        /// opens files to read their type uses it as it is, and must not close it.
        /// </summary>
        public static Excel.Workbook FindOpenWorkbook(Excel.Application app, string path)
        {
            foreach (Excel.Workbook wb in app.Workbooks)
            {
                // The match is on the full path and ignores case, so the caller must pass the path
                // in the same full form that Excel reports.
                if (string.Equals(wb.FullName, path, StringComparison.OrdinalIgnoreCase)) return wb;
            }
            return null;
        }

        /// <summary>
        /// Walks the custom document properties and returns the value of the first one named
        /// ExcelTypePropertyName as a string. Returns null if there is no such property, if its
        /// value is null, or if a COM error occurs.
        /// </summary>
        public static string GetWorkbookExcelType(Excel.Workbook workbook)
        {
            if (workbook == null)
            {
                return null;
            }

            try
            {
                var properties = (IEnumerable)workbook.CustomDocumentProperties;
                foreach (var item in properties)
                {
                    if (item is Microsoft.Office.Core.DocumentProperty p &&
                        p.Name == ExcelTypePropertyName)
                    {
                        return p.Value?.ToString();
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Returns the first worksheet, in workbook order, whose sheet-type name matches
        /// expectedType. A sheet that throws while being checked is skipped rather than ending the
        /// search.
        /// </summary>
        public static Excel.Worksheet FindSheetByType(Excel.Workbook workbook, string expectedType)
        {
            if (workbook == null || string.IsNullOrWhiteSpace(expectedType))
            {
                return null;
            }

            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                try
                {
                    if (SheetHasType(sheet, expectedType))
                    {
                        return sheet;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return null;
        }

        /// <summary>
        /// True when any defined name on the sheet ends in SheetTypeName and, after
        /// NormalizeNameValue, its formula text equals expectedType ignoring case. An error on one
        /// name only skips that name.
        /// </summary>
        public static bool SheetHasType(Excel.Worksheet sheet, string expectedType)
        {
            if (sheet == null || string.IsNullOrWhiteSpace(expectedType))
            {
                return false;
            }

            try
            {
                foreach (Excel.Name name in sheet.Names)
                {
                    try
                    {
                        string nameValue = name.Name ?? string.Empty;
                        // Sheet-scoped names can come back with a "Sheet!" prefix, so only the
                        // text after the first '!' is compared.
                        string scopedName = nameValue.Contains("!")
                            ? nameValue.Substring(nameValue.IndexOf('!') + 1)
                            : nameValue;

                        if (!scopedName.Equals(SheetTypeName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // RefersTo is read only when it is a string. Any other value, or a blank
                        // one, means the name is not treated as a type tag.
                        string refersTo = name.RefersTo as string;
                        if (string.IsNullOrWhiteSpace(refersTo))
                        {
                            continue;
                        }

                        string normalized = NormalizeNameValue(refersTo);
                        if (normalized.Equals(expectedType, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Same search as SheetHasType, but it returns the first matching name's normalized value
        /// instead of comparing it. Returns null when the sheet has no such name.
        /// </summary>
        public static string GetSheetType(Excel.Worksheet sheet)
        {
            if (sheet == null)
            {
                return null;
            }

            try
            {
                foreach (Excel.Name name in sheet.Names)
                {
                    try
                    {
                        string nameValue = name.Name ?? string.Empty;
                        string scopedName = nameValue.Contains("!")
                            ? nameValue.Substring(nameValue.IndexOf('!') + 1)
                            : nameValue;

                        if (!scopedName.Equals(SheetTypeName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        string refersTo = name.RefersTo as string;
                        if (string.IsNullOrWhiteSpace(refersTo))
                        {
                            continue;
                        }

                        return NormalizeNameValue(refersTo);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// True if any one of the three protection flags is set. A COM error reads as unprotected.
        /// </summary>
        public static bool IsSheetProtected(Excel.Worksheet sheet)
        {
            if (sheet == null)
            {
                return false;
            }

            try
            {
                return sheet.ProtectContents || sheet.ProtectScenarios || sheet.ProtectDrawingObjects;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the range's row count with the row count of its visible cells. When hidden rows
        /// split the visible cells into several areas, Rows.Count reads only the first area, which
        /// is still smaller than the total.
        /// </summary>
        public static bool SelectionHasHiddenRows(Excel.Range range)
        {
            if (range == null)
            {
                return false;
            }

            try
            {
                int totalRows = range.Rows.Count;
                int visibleRows = totalRows;

                try
                {
                    var visible = range.SpecialCells(Excel.XlCellType.xlCellTypeVisible);
                    visibleRows = visible.Rows.Count;
                }
                catch
                {
                    // SpecialCells throws when no visible cells exist, so every row counts as
                    // hidden and the result is true whenever the range has rows.
                    visibleRows = 0;
                }

                return visibleRows < totalRows;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Numbers weeks by Saturdays. The date is moved back to the Saturday on or before it, and
        /// the count starts at 1 on the first Saturday of that Saturday's year.
        /// </summary>
        public static int GetPayCycle(DateTime date)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, so this gives the days back to
            // Saturday: Saturday goes back 0 days, Sunday 1 day and Friday 6 days.
            int daysUntilSaturday = ((int)date.DayOfWeek + 1) % 7;
            DateTime saturday = date.Date.AddDays(-daysUntilSaturday);

            var jan1 = new DateTime(saturday.Year, 1, 1);
            // Days from 1 January forward to its first Saturday, for example 0 if it is a Saturday
            // or 6 if it is a Sunday.
            int saturdayOffset = (6 - (int)jan1.DayOfWeek + 7) % 7;
            DateTime firstSaturday = jan1.AddDays(saturdayOffset);

            if (saturday < firstSaturday)
            {
                return 1;
            }

            // Whole weeks since the first Saturday, plus one. The first Saturday gives 1 and the
            // Saturday after it gives 2. Days before a year's first Saturday fall into the last
            // week of the previous year.
            int weeks = (int)((saturday - firstSaturday).TotalDays / 7) + 1;
            return weeks < 1 ? 1 : weeks;
        }

        /// <summary>
        /// Rounds to a whole number (a midpoint goes away from zero), reads it group by group with
        /// scale words, and then capitalises it and appends "đồng". An amount too large for a long
        /// becomes 0, which gives "Không đồng".
        /// </summary>
        public static string ReadVND(decimal number)
        {
            long n;
            try { n = (long)Math.Round(number, MidpointRounding.AwayFromZero); } catch { n = 0L; }
            if (n == 0L) return "Không đồng";

            bool negative = n < 0L;
            List<int> groups = SplitIntoGroups(n);
            int total = groups.Count;
            var parts = new List<string>(total * 2);

            for (int i = 0; i < total; i++)
            {
                int value = groups[i];
                int scaleIndex = total - i - 1;
                // Zero groups are skipped along with their scale word; 1,000,000 gives "một
                // triệu", not "một triệu không nghìn".
                if (value == 0) continue;

                // Groups after the first that are below 100 are read with a forced "không trăm".
                // For example, 1,005,000 gives "Một triệu không trăm linh năm nghìn đồng".
                bool isLowerGroup = (i > 0 && value < 100);
                string readThree = ReadThreeDigits(value, isLowerGroup);
                string scaleName = (scaleIndex < ScaleNames.Length) ? ScaleNames[scaleIndex] : string.Empty;

                if (!string.IsNullOrEmpty(scaleName))
                {
                    parts.Add(readThree + " " + scaleName);
                }
                else
                {
                    parts.Add(readThree);
                }
            }

            if (parts.Count == 0) return "Không đồng";

            string result = string.Join(" ", parts);
            result = Regex.Replace(result, "\\s+", " ").Trim();

            // The sign word is added before capitalising, so a negative amount starts with "Âm".
            if (negative) result = "âm " + result;
            if (result.Length > 0) result = char.ToUpper(result[0]) + result.Substring(1);
            result += " đồng";
            return result;
        }

        private static string Normalize(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            string s = Regex.Replace(text.Trim(), "\\s+", " ");
            if (s.Length == 0) return string.Empty;
            return char.ToUpper(s[0]) + (s.Length > 1 ? s.Substring(1) : string.Empty);
        }

        /// <summary>
        /// Strips a leading '=' and surrounding double quotes from a name's formula text, so that
        /// ="abc" gives abc.
        /// </summary>
        private static string NormalizeNameValue(string refersTo)
        {
            string trimmed = refersTo?.Trim() ?? string.Empty;
            if (trimmed.StartsWith("="))
            {
                trimmed = trimmed.Substring(1).Trim();
            }

            trimmed = trimmed.Trim(new[] { '"' }).Trim();
            return trimmed;
        }

        /// <summary>
        /// Hours from t1 to t2, wrapped across midnight, minus subtractHours, rounded down to a
        /// half hour. Unreadable inputs count as midnight, and any other failure returns 0.0.
        /// </summary>
        public static double TimeDiff(object t1, object t2, double subtractHours = 0.0)
        {
            try
            {
                double s1 = ToFractionOfDay(t1);
                double s2 = ToFractionOfDay(t2);

                double diffFraction = s2 - s1;
                // Keeps only the fractional part, so an end time earlier than the start counts
                // into the next day. For 22:00 to 06:00, the difference −0.667 becomes 0.333,
                // which is 8 hours.
                diffFraction -= Math.Floor(diffFraction);

                double diffHours = diffFraction * 24.0 - subtractHours;
                // The tiny epsilon stops floating-point error such as 7.9999999 from flooring a
                // full half hour away. For example, 8h20m minus 1 hour is 7.33 hours, which floors
                // to 7.0. The result can be negative when subtractHours exceeds the difference.
                double floored = Math.Floor((diffHours + 1e-9) * 2.0) / 2.0;
                return Math.Round(floored, 1, MidpointRounding.AwayFromZero);
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Converts a cell value to a fraction of a day in [0, 1), returning false when no form
        /// fits. Numbers keep only their fractional part, with negative values wrapped into the
        /// range, so an int or long always gives 0. DateTime values keep their time of day, and
        /// TimeSpan values are taken modulo one day.
        /// </summary>
        internal static bool TryToFractionOfDay(object value, out double fraction)
        {
            fraction = 0d;
            DateTime dt;
            TimeSpan ts;
            if (value == null) return false;

            try
            {
                if (value is double d) { double x = d % 1.0; if (x < 0) x += 1.0; fraction = x; return true; }
                if (value is float f) { double x = f % 1.0; if (x < 0) x += 1.0; fraction = x; return true; }
                if (value is int i) { double x = i % 1.0; if (x < 0) x += 1.0; fraction = x; return true; }
                if (value is long l) { double x = l % 1.0; if (x < 0) x += 1.0; fraction = x; return true; }
                if (value is DateTime dtVal) { fraction = dtVal.TimeOfDay.TotalSeconds / 86400.0; return true; }
                if (value is TimeSpan tsVal)
                {
                    double x = tsVal.TotalSeconds % 86400.0; if (x < 0) x += 86400.0;
                    fraction = x / 86400.0; return true;
                }

                string s = value.ToString();
                if (string.IsNullOrWhiteSpace(s)) return false;
                s = s.Trim();

                string su = s.ToUpperInvariant();
                // A value containing or ending in "SA" or "CH" is read as 12-hour time, and "CH"
                // adds 12 to hours below 12. For example, "1:15 CH" gives 13:15 and "12:30 SA"
                // gives 0:30. If the text does not validate, it falls through to general parsing.
                if (su.Contains(" SA") || su.EndsWith("SA") || su.Contains(" CH") || su.EndsWith("CH"))
                {
                    bool isPM = su.Contains(" CH") || su.EndsWith("CH");
                    string core = Regex.Replace(su, "\\s*(SA|CH)\\s*", string.Empty).Trim();
                    if (Regex.IsMatch(core, "^\\d{1,2}:\\d{2}(:\\d{2})?$"))
                    {
                        var p = core.Split(':');
                        if (int.TryParse(p[0], out var hh) && int.TryParse(p[1], out var mm))
                        {
                            int ss = 0; if (p.Length > 2) int.TryParse(p[2], out ss);
                            if (hh >= 0 && hh <= 23 && mm >= 0 && mm <= 59 && ss >= 0 && ss <= 59)
                            {
                                if (isPM && hh < 12) hh += 12;
                                if (!isPM && hh == 12) hh = 0;
                                var ts2 = new TimeSpan(hh, mm, ss);
                                double secs2 = ts2.TotalSeconds % 86400.0; if (secs2 < 0) secs2 += 86400.0;
                                fraction = secs2 / 86400.0;
                                return true;
                            }
                        }
                    }
                }

                // A single dot with no colon is treated as a separator, so "7.30" is read as 7:30.
                if (s.IndexOf(':') < 0 && s.CountOfChar('.') == 1) s = s.Replace('.', ':');

                // TimeSpan parsing is tried first, so "7:30" is read as 7h30m. A bare digit string
                // such as "8" is read as whole days and therefore gives a fraction of 0.
                if (TimeSpan.TryParse(s, CultureInfo.CurrentCulture, out ts) || TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out ts))
                {
                    double secs = ts.TotalSeconds % 86400.0; if (secs < 0) secs += 86400.0;
                    fraction = secs / 86400.0; return true;
                }
                if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt) || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    fraction = dt.TimeOfDay.TotalSeconds / 86400.0; return true;
                }

                string[] formats = new[] { "HH:mm", "H:mm", "HH:mm:ss", "H:mm:ss" };
                // Exact hour formats are the last attempt, in invariant culture first and then in
                // the current culture.
                if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) || DateTime.TryParseExact(s, formats, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
                {
                    fraction = dt.TimeOfDay.TotalSeconds / 86400.0; return true;
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Returns 0.0 for null or for a value that cannot be read, so such inputs look the same as
        /// midnight to TimeDiff.
        /// </summary>
        private static double ToFractionOfDay(object value)
        {
            if (value == null) return 0.0;
            try { if (TryToFractionOfDay(value, out double frac)) return frac; } catch { }
            return 0.0;
        }

        /// <summary>
        /// Counts occurrences of the character; a null or empty string gives 0.
        /// </summary>
        private static int CountOfChar(this string s, char ch)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            int c = 0; for (int i = 0; i < s.Length; i++) if (s[i] == ch) c++; return c;
        }

        public static bool TryGetRowContentSpan(Excel.Worksheet sheet, int row, out int firstCol, out int lastCol)
        {
            firstCol = 0; lastCol = 0;
            // Excel row numbers start at 1, so row 0 or a negative row fails at once.
            if (sheet == null || row <= 0) return false;
            try
            {
                Excel.Range rng = (Excel.Range)sheet.Rows[row];
                object missing = System.Type.Missing;
                // "*" with xlFormulas matches any cell that holds a value or formula. Find starts
                // after the After cell: xlNext from the range's last cell wraps to its first one,
                // and xlPrevious with no After wraps from the first cell to the last, giving the
                // leftmost and rightmost used columns.
                Excel.Range first = rng.Find(
                    What: "*",
                    After: rng.Cells[rng.Rows.Count, rng.Columns.Count],
                    LookIn: Excel.XlFindLookIn.xlFormulas,
                    LookAt: missing,
                    SearchOrder: Excel.XlSearchOrder.xlByColumns,
                    SearchDirection: Excel.XlSearchDirection.xlNext,
                    MatchCase: false,
                    MatchByte: missing,
                    SearchFormat: missing);
                // Find returns null when the row holds no value or formula, and the method then
                // reports no span.
                if (first == null) return false;

                Excel.Range last = rng.Find(
                    What: "*",
                    After: missing,
                    LookIn: Excel.XlFindLookIn.xlFormulas,
                    LookAt: missing,
                    SearchOrder: Excel.XlSearchOrder.xlByColumns,
                    SearchDirection: Excel.XlSearchDirection.xlPrevious,
                    MatchCase: false,
                    MatchByte: missing,
                    SearchFormat: missing);
                if (last == null) return false;

                firstCol = first.Column; lastCol = last.Column;
                if (firstCol <= 0 || lastCol <= 0) return false;
                // Swapping the values keeps firstCol no greater than lastCol before the method
                // returns.
                if (lastCol < firstCol) { int t = firstCol; firstCol = lastCol; lastCol = t; }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same two searches as TryGetRowContentSpan, run over every cell of the sheet, giving the
        /// leftmost and rightmost columns that hold a value or formula in any row.
        /// </summary>
        public static bool TryGetSheetContentSpan(Excel.Worksheet sheet, out int firstCol, out int lastCol)
        {
            firstCol = 0; lastCol = 0;
            if (sheet == null) return false;
            try
            {
                Excel.Range all = sheet.Cells;
                object missing = System.Type.Missing;
                // Starting after the last cell, xlNext wraps to A1, so column A is searched first.
                Excel.Range first = all.Find(
                    What: "*",
                    After: all.Cells[all.Rows.Count, all.Columns.Count],
                    LookIn: Excel.XlFindLookIn.xlFormulas,
                    LookAt: missing,
                    SearchOrder: Excel.XlSearchOrder.xlByColumns,
                    SearchDirection: Excel.XlSearchDirection.xlNext,
                    MatchCase: false,
                    MatchByte: missing,
                    SearchFormat: missing);
                if (first == null) return false;

                // With no After cell, xlPrevious wraps from A1 to the sheet's last cell and
                // searches column by column backwards, so the first hit lies in the rightmost used
                // column.
                Excel.Range last = all.Find(
                    What: "*",
                    After: missing,
                    LookIn: Excel.XlFindLookIn.xlFormulas,
                    LookAt: missing,
                    SearchOrder: Excel.XlSearchOrder.xlByColumns,
                    SearchDirection: Excel.XlSearchDirection.xlPrevious,
                    MatchCase: false,
                    MatchByte: missing,
                    SearchFormat: missing);
                if (last == null) return false;

                firstCol = first.Column; lastCol = last.Column;
                if (firstCol <= 0 || lastCol <= 0) return false;
                if (lastCol < firstCol) { int t = firstCol; firstCol = lastCol; lastCol = t; }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
