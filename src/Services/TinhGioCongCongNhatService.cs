/*
 * Holds a Calculate method taking the Excel application; its body is empty.
 */
using Excel = Microsoft.Office.Interop.Excel;


namespace cyrovo.Services
{
    public class TinhGioCongCongNhatService
    {
        public void Calculate(Excel.Application app)
        {
        }

        
    }
}
