/*
 * Calling the only method just displays a modal notice that names CongNhanService, instead of
 * doing any work.
 */
using System;
using System.Windows.Forms;
using ExcelApp = Microsoft.Office.Interop.Excel.Application;

namespace cyrovo.Services
{
    [Obsolete("This class has been renamed to CongNhanService")]
    public class NewCopyNgayCongService
    {
        public void ExecuteNewModule(ExcelApp application, string currentFileType)
        {
            // Show blocks until the user clicks OK, and then the method returns.
            MessageBox.Show(
                $"Lớp này đã được đổi tên thành CongNhanService",
                "Thông báo",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}
