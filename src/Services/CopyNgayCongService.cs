using System.Windows.Forms;

namespace cyrovo.Services
{
    /// <summary>
    /// [DEPRECATED] Lớp này đã được thay thế bởi CongNhatService.
    /// Giữ lại để tương thích ngược.
    /// </summary>
    [System.Obsolete("This class has been renamed to CongNhatService")]
    public class CopyNgayCongService
    {
        /// <summary>
        /// Kept only so existing callers still compile; it never touches the workbook and just
        /// shows a rename notice.
        /// </summary>
        public void CopyNgayCong(Microsoft.Office.Interop.Excel.Application application)
        {
            MessageBox.Show("Lớp này đã được đổi tên thành CongNhatService", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
