using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using ExcelApp = Microsoft.Office.Interop.Excel.Application;
using cyrovo.Models;
using cyrovo.Helpers;
using System.Text.RegularExpressions;

namespace cyrovo.Services
{
    /// <summary>
    /// Service xử lý văn bản (bỏ dấu, tách tên)
    /// </summary>
    public class TextProcessingService
    {
        // Vietnamese character mapping arrays (14 entries, lower/upper case per base letter)
        private static readonly string[] vietnameseChars = new[]
        {
            "aàáạảãâầấậẩẫăằắặẳẵ", "AÀÁẠẢÃÂẦẤẬẨẪĂẰẮẶẲẴ",
            "dđ", "DĐ",
            "eèéẹẻẽêềếệểễ", "EÈÉẸẺẼÊỀẾỆỂỄ",
            "iìíịỉĩ", "IÌÍỊỈĨ",
            "oòóọỏõôồốộổỗơờớợởỡ", "OÒÓỌỎÕÔỒỐỘỔỖƠỜỚỢỞỠ",
            "uùúụủũưừứựửữ", "UÙÚỤỦŨƯỪỨỰỬỮ",
            "yỳýỵỷỹ", "YỲÝỴỶỸ"
        };
        /// <summary>
        /// Index i here pairs with index i of vietnameseChars, so both arrays must keep the same
        /// order and length; each entry's first character is what every variant of that letter maps
        /// to.
        /// </summary>
        private static readonly string[] replacements = new[]
        {
            "a", "A",
            "d", "D",
            "e", "E",
            "i", "I",
            "o", "O",
            "u", "U",
            "y", "Y"
        };

        // Dictionary-based lookup for O(1) character replacement
        private static readonly Dictionary<char, char> charMap = BuildCharMap();

        private static Dictionary<char, char> BuildCharMap()
        {
            var map = new Dictionary<char, char>(256);
            for (int i = 0; i < vietnameseChars.Length; i++)
            {
                // An index without a matching replacement, or an empty one, maps its letters to a
                // space, so a longer vietnameseChars would silently turn letters into spaces.
                char replacement = (i < replacements.Length && replacements[i].Length > 0) 
                    ? replacements[i][0] 
                    : ' ';
                foreach (char c in vietnameseChars[i])
                {
                    // First mapping wins: a character listed twice keeps the replacement from its
                    // earlier group.
                    if (!map.ContainsKey(c))
                        map[c] = replacement;
                }
            }
            return map;
        }

        /// <summary>
        /// Bỏ dấu tiếng Việt trong vùng chọn
        /// </summary>
        public void RemoveVietnameseDiacritics(ExcelApp application)
        {
            try
            {
                var selectedRange = application.Selection as Range;
                if (selectedRange == null)
                {
                    UiHelper.ShowInfo("Vui lòng chọn vùng cần bỏ dấu tiếng Việt.", "Thông báo");
                    return;
                }

                // Hidden or filtered rows are refused because the whole-range write below would
                // also overwrite cells the user cannot see.
                if (ExcelMetadataHelper.SelectionHasHiddenRows(selectedRange))
                {
                    UiHelper.ShowWarning(
                        "Vùng chọn chứa dòng bị ẩn hoặc đang được lọc. Vui lòng bỏ ẩn (Unhide) và gỡ lọc trước khi bỏ dấu.",
                        "Phát hiện dòng ẩn");
                    return;
                }

                if (ExcelMetadataHelper.IsSheetProtected(selectedRange.Worksheet))
                {
                    UiHelper.ShowWarning(
                        "Sheet đang được bảo vệ. Vui lòng Unprotect trước khi bỏ dấu.",
                        "Sheet bị bảo vệ");
                    return;
                }

                // Save the current settings first so the finally block can put them back even if
                // processing throws.
                bool originalScreenUpdating = application.ScreenUpdating;
                bool originalEnableEvents = application.EnableEvents;
                XlCalculation originalCalculation = application.Calculation;

                try
                {
                    application.ScreenUpdating = false;
                    application.EnableEvents = false;
                    // Turning off repainting, events and recalculation keeps the single large
                    // write from triggering a redraw, event handlers or a recalculation before it
                    // finishes.
                    application.Calculation = XlCalculation.xlCalculationManual;

                    int processedCount = ProcessRangeRemoveDiacritics(selectedRange);

                    string message = processedCount > 0
                        ? $"Đã bỏ dấu tiếng Việt cho {processedCount} ô."
                        : "Không có ô nào cần bỏ dấu.";

                    UiHelper.ShowInfo(message, "Thông báo");
                }
                finally
                {
                    // Restored before the catch below shows any error, so Excel is never left in
                    // manual calculation or with events off.
                    application.Calculation = originalCalculation;
                    application.EnableEvents = originalEnableEvents;
                    application.ScreenUpdating = originalScreenUpdating;
                }
            }
            catch (Exception ex)
            {
                UiHelper.ShowError($"Lỗi khi bỏ dấu tiếng Việt: {ex.Message}", "Lỗi");
            }
        }

        /// <summary>
        /// Xử lý range để bỏ dấu - xử lý theo mảng
        /// </summary>
        private int ProcessRangeRemoveDiacritics(Range range)
        {
            if (range == null)
                return 0;

            int processedCount = 0;
            object rangeValue = range.Value2;
            
            if (rangeValue == null)
                return 0;

            // Check if it's a 2D array (multiple cells)
            object[,] values = rangeValue as object[,];
            // Value2 is a 1-based object[,] for multi-cell ranges, which is why the loops below
            // run from 1 to the length inclusive.
            if (values != null)
            {
                // Formula cells go back as their formulas, since the array is written whole.
                object[,] formulas = range.Formula as object[,];
                int rows = values.GetLength(0);
                int cols = values.GetLength(1);
                bool hasChanges = false;

                // Process entire 2D array in memory
                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= cols; j++)
                    {
                        var cellValue = values[i, j];
                        if (formulas?[i, j] is string formula && formula.StartsWith("="))
                        {
                            values[i, j] = formula;
                            continue;
                        }
                        if (cellValue == null)
                            continue;

                        // Numbers, dates (as doubles) and booleans are not strings and are left
                        // untouched.
                        string text = cellValue as string;
                        if (text != null)
                        {
                            string newText = RemoveDiacriticsFromTextFast(text);
                            // Reference equality works because RemoveDiacriticsFromTextFast
                            // returns the very same instance when nothing changed; a fresh string
                            // always means at least one letter was replaced.
                            if (!ReferenceEquals(newText, text))
                            {
                                values[i, j] = newText;
                                processedCount++;
                                hasChanges = true;
                            }
                        }
                    }
                }

                // Write entire array back at once (single Excel operation)
                if (hasChanges)
                {
                    // Writing the array back replaces every cell in the range: constants with their
                    // Value2, formula cells with their formula text, which Excel enters as formulas.
                    range.Value2 = values;
                }
            }
            else
            {
                // Single cell (not an array)
                string value = rangeValue as string;
                if (value != null && !(range.HasFormula is true))
                {
                    string newValue = RemoveDiacriticsFromTextFast(value);
                    if (!ReferenceEquals(newValue, value))
                    {
                        range.Value2 = newValue;
                        processedCount++;
                    }
                }
            }

            return processedCount;
        }

        /// <summary>
        /// Bỏ dấu tiếng Việt trong văn bản (public wrapper)
        /// </summary>
        public string RemoveDiacriticsFromText(string text)
        {
            return RemoveDiacriticsFromTextFast(text);
        }

        /// <summary>
        /// Bỏ dấu tiếng Việt - O(n) với Dictionary lookup
        /// </summary>
        private string RemoveDiacriticsFromTextFast(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            bool hasChanges = false;
            char[] chars = text.ToCharArray();

            // Single pass O(n) with O(1) dictionary lookup
            for (int i = 0; i < chars.Length; i++)
            {
                // Characters absent from the map, including digits, punctuation and other scripts,
                // pass through unchanged.
                if (charMap.TryGetValue(chars[i], out char replacement))
                {
                    // Base letters map to themselves (for example 'a' to 'a'), so they are skipped
                    // here and never count as a change.
                    if (replacement != chars[i])
                    {
                        chars[i] = replacement;
                        hasChanges = true;
                    }
                }
            }

            // Only allocate new string if changes were made
            return hasChanges ? new string(chars) : text;
        }

        /// <summary>
        /// Tách tên Việt thành họ/đệm và tên
        /// </summary>
        public NameParts SeparateVietnameseName(string fullName)
        {
            // Null, empty or blank input yields an empty NameParts, not null.
            if (string.IsNullOrWhiteSpace(fullName))
                return new NameParts();

            // Normalize spaces
            string normalized = Regex.Replace(fullName.Trim(), @"\s+", " ");

            // Split into words
            string[] words = normalized.Split(' ');

            if (words.Length == 1)
            {
                // Only one word, consider it as "Ten"
                return new NameParts("", words[0]);
            }
            else if (words.Length == 2)
            {
                // Two words: Ho + Ten
                return new NameParts(words[0], words[1]);
            }
            else
            {
                // Three or more words: last word is Ten, rest is Ho/Dem
                string ten = words[words.Length - 1];
                // For "Nguyen Van Thanh An" this gives "Nguyen Van Thanh" and the given name "An".
                string hoDem = string.Join(" ", words.Take(words.Length - 1));
                
                return new NameParts(hoDem, ten);
            }
        }
    }
}
