// Stand-in for Excel's Interior, Font, Borders and FormatConditions (Microsoft.Office.Interop.Excel).
// Colours are Excel's OLE values (0xBBGGRR); a read gives the top-left cell's format, and Color
// comes back as a double, as in Excel.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal static class OleColor
    {
        internal static XLColor ToXL(object ole)
        {
            int v = Convert.ToInt32(ole);
            return XLColor.FromArgb(v & 0xFF, (v >> 8) & 0xFF, (v >> 16) & 0xFF);
        }

        internal static double FromXL(XLColor color, double none)
        {
            if (color == null || !color.HasValue || color.ColorType != XLColorType.Color) return none;
            System.Drawing.Color c = color.Color;
            return c.R | (c.G << 8) | (c.B << 16);
        }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range) { this.range = range; }

        private bool NoFill => range.TopLeftStyle.Fill.PatternType == XLFillPatternValues.None;

        public dynamic Color
        {
            // A theme or indexed fill colour reads as white (16777215) here, because only plain
            // colours are converted; Excel returns the colour's RGB value.
            get => NoFill ? 16777215d : OleColor.FromXL(range.TopLeftStyle.Fill.BackgroundColor, 16777215d);
            set
            {
                range.Style.Fill.PatternType = XLFillPatternValues.Solid;
                range.Style.Fill.BackgroundColor = OleColor.ToXL(value);
            }
        }

        /// <summary>xlColorIndexNone (-4142) for a cell with no fill, else 1 (no palette is kept); setting -4142 removes the fill.</summary>
        public dynamic ColorIndex
        {
            get => NoFill ? (int)XlColorIndex.xlColorIndexNone : 1;
            set { if (Convert.ToInt32(value) == (int)XlColorIndex.xlColorIndexNone) range.Style.Fill.PatternType = XLFillPatternValues.None; }
        }

        public dynamic Pattern
        {
            get => NoFill ? (int)XlPattern.xlPatternNone : (int)XlPattern.xlPatternSolid;
            set => range.Style.Fill.PatternType = Convert.ToInt32(value) == (int)XlPattern.xlPatternNone ? XLFillPatternValues.None : XLFillPatternValues.Solid;
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range) { this.range = range; }

        private IXLFont Set => range.Style.Font;
        private IXLFont Get => range.TopLeftStyle.Font;

        public dynamic Bold { get => Get.Bold; set => Set.Bold = Convert.ToBoolean(value); }
        public dynamic Italic { get => Get.Italic; set => Set.Italic = Convert.ToBoolean(value); }
        public dynamic Underline
        {
            // Reads give a bool, and any nonzero number set gives a single underline,
            // xlUnderlineStyleNone (-4142) included; Excel reads and takes XlUnderlineStyle
            // numbers, such as 2 for single.
            get => Get.Underline != XLFontUnderlineValues.None;
            set => Set.Underline = Convert.ToBoolean(value) ? XLFontUnderlineValues.Single : XLFontUnderlineValues.None;
        }
        public dynamic Size { get => Get.FontSize; set => Set.FontSize = Convert.ToDouble(value); }
        public dynamic Name { get => Get.FontName; set => Set.FontName = (string)value; }
        /// <summary>
        /// A theme font colour reads as 0 (black) here; Excel returns its RGB value.
        /// </summary>
        public dynamic Color { get => OleColor.FromXL(Get.FontColor, 0d); set => Set.FontColor = OleColor.ToXL(value); }

        /// <summary>Only xlColorIndexAutomatic is taken: the font goes back to its theme colour.</summary>
        public dynamic ColorIndex
        {
            // Reads always give xlColorIndexAutomatic, whatever the colour; Excel gives the
            // nearest palette index.
            get => (int)XlColorIndex.xlColorIndexAutomatic;
            set { if (Convert.ToInt32(value) == (int)XlColorIndex.xlColorIndexAutomatic) Set.FontColor = XLColor.FromTheme(XLThemeColor.Text1); }
        }
    }

    /// <summary>All the borders of the range, inside ones included.</summary>
    public class Borders
    {
        private readonly Range range;
        private XLBorderStyleValues style = XLBorderStyleValues.Thin;

        internal Borders(Range range) { this.range = range; }

        public dynamic LineStyle
        {
            get => range.TopLeftStyle.Border.TopBorder == XLBorderStyleValues.None ? (int)XlLineStyle.xlLineStyleNone : (int)XlLineStyle.xlContinuous;
            set => Apply(Convert.ToInt32(value) == (int)XlLineStyle.xlLineStyleNone ? XLBorderStyleValues.None : style);
        }

        public dynamic Weight
        {
            // Reads always give xlThin; Excel gives the weight that is set.
            get => (int)XlBorderWeight.xlThin;
            set
            {
                switch ((XlBorderWeight)Convert.ToInt32(value))
                {
                    case XlBorderWeight.xlHairline: style = XLBorderStyleValues.Hair; break;
                    case XlBorderWeight.xlMedium: style = XLBorderStyleValues.Medium; break;
                    case XlBorderWeight.xlThick: style = XLBorderStyleValues.Thick; break;
                    default: style = XLBorderStyleValues.Thin; break;
                }
                Apply(style);
            }
        }

        private void Apply(XLBorderStyleValues value)
        {
            range.Style.Border.OutsideBorder = value;
            range.Style.Border.InsideBorder = value;
        }
    }

    /// <summary>The sheet's conditional formats that overlap the range.</summary>
    public class FormatConditions
    {
        private readonly Range range;
        private readonly IXLWorksheet ws;

        internal FormatConditions(Range range, IXLWorksheet ws)
        {
            this.range = range;
            this.ws = ws;
        }

        private IXLConditionalFormat[] Items => ws.ConditionalFormats.Where(f => f.Ranges.Any(range.Overlaps)).ToArray();

        public int Count => Items.Length;
        public FormatCondition this[int index] => new FormatCondition(ws, Items[index - 1]);

        public void Delete()
        {
            foreach (IXLConditionalFormat format in Items) ws.ConditionalFormats.Remove(f => f == format);
        }
    }

    public class FormatCondition
    {
        private readonly IXLWorksheet ws;
        private readonly IXLConditionalFormat format;

        internal FormatCondition(IXLWorksheet ws, IXLConditionalFormat format)
        {
            this.ws = ws;
            this.format = format;
        }

        public string Formula1 => format.Values.Count > 0 ? "=" + format.Values[1].Value : null;

        public void Delete() => ws.ConditionalFormats.Remove(f => f == format);
    }
}
