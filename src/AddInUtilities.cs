using System;
using System.Globalization;
using System.Runtime.InteropServices;
using cyrovo.Helpers;

namespace cyrovo
{
    /// <summary>
    /// The worksheet functions, reached from VBA and formulas as
    /// Application.COMAddIns("cyrovo").Object.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddInUtilities
    {
        string ReadVND(object number);
        int GetPayCycle(object dateValue);
        double TimeDiff(object t1, object t2, double subtractHours = 0);
    }

    /// <summary>
    /// Converts Excel's arguments (numbers, OADate doubles, text) and hands them to
    /// ExcelMetadataHelper. An argument that cannot be read throws, which the VBA wrapper reports.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class AddInUtilities : IAddInUtilities
    {
        public string ReadVND(object number)
        {
            if (number == null || number is DBNull) return string.Empty;
            if (number is double d) return ExcelMetadataHelper.ReadVND((decimal)d);
            if (number is int || number is long || number is decimal || number is float)
                return ExcelMetadataHelper.ReadVND(Convert.ToDecimal(number));

            string text = number.ToString().Replace(",", string.Empty).Trim();
            if (text.Length == 0) return string.Empty;
            if (!decimal.TryParse(text, out decimal amount))
                throw new ArgumentException("Giá trị không phải là số tiền hợp lệ.");
            return ExcelMetadataHelper.ReadVND(amount);
        }

        public int GetPayCycle(object dateValue)
        {
            DateTime date;
            if (dateValue is DateTime dt) date = dt;
            else if (dateValue is double d) date = DateTime.FromOADate(d);
            else if (dateValue == null || !DateTime.TryParse(dateValue.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                throw new ArgumentException("Giá trị không phải là ngày hợp lệ.");
            return ExcelMetadataHelper.GetPayCycle(date.Date);
        }

        public double TimeDiff(object t1, object t2, double subtractHours = 0) => ExcelMetadataHelper.TimeDiff(t1, t2, subtractHours);
    }
}
