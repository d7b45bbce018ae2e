using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using cyrovo.Helpers;
using cyrovo.Services;
using cyrovo.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace cyrovo
{
    public partial class ThisAddIn
    {
        private const string UdfModuleName = "CyroVoUdf";

        /// <summary>
        /// The VBA wrappers that make =ReadVND(), =GetPayCycle() and =TimeDiff() reach the add-in's
        /// automation object, in the form of Ribbon1's wrapper text.
        /// </summary>
        private const string UdfBridgeCode =
            "Public Function ReadVND(number As Variant) As String\n" +
            "    On Error GoTo ErrorHandler\n" +
            "    Dim addIn As Object\n" +
            "    Set addIn = Application.COMAddIns(\"cyrovo\").Object\n" +
            "    ReadVND = addIn.ReadVND(number)\n" +
            "    Exit Function\n" +
            "ErrorHandler:\n" +
            "    ReadVND = \"#LỖI: \" & Err.Description\n" +
            "End Function\n\n" +
            "Public Function GetPayCycle(dateValue As Variant) As Integer\n" +
            "    On Error GoTo ErrorHandler\n" +
            "    Dim addIn As Object\n" +
            "    Set addIn = Application.COMAddIns(\"cyrovo\").Object\n" +
            "    GetPayCycle = addIn.GetPayCycle(dateValue)\n" +
            "    Exit Function\n" +
            "ErrorHandler:\n" +
            "    GetPayCycle = 1\n" +
            "End Function\n\n" +
            "Public Function TimeDiff(t1 As Variant, t2 As Variant, Optional subtractHours As Double = 0) As Double\n" +
            "    On Error GoTo ErrorHandler\n" +
            "    Dim addIn As Object\n" +
            "    Set addIn = Application.COMAddIns(\"cyrovo\").Object\n" +
            "    TimeDiff = addIn.TimeDiff(t1, t2, subtractHours)\n" +
            "    Exit Function\n" +
            "ErrorHandler:\n" +
            "    TimeDiff = 0\n" +
            "End Function\n";

        private static readonly Regex UdfCall = new Regex(@"\b(ReadVND|GetPayCycle|TimeDiff)\s*\(", RegexOptions.IgnoreCase);

        private HighlightService highlightService;
        private HotkeyService hotkeyService;
        private readonly DigitalSignatureService signatureService = new DigitalSignatureService();

        /// <summary>
        /// True from the expiry date on: the ribbon then loads with every command disabled.
        /// </summary>
        public bool IsDisabled => DateTime.Now >= ExpiryInfo.ExpiryDate;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            highlightService = new HighlightService();
            highlightService.OnHighlightToggled += RibbonHelper.UpdateHighlightButtonStatus;
            Application.SheetSelectionChange += highlightService.HandleSelectionChange;
            Application.WorkbookActivate += Application_WorkbookActivate;

            hotkeyService = new HotkeyService();
            hotkeyService.OnCtrlShiftHPressed += ToggleHighlight;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            try { highlightService?.DisableAndRestore(true); } catch { }
            hotkeyService?.Dispose();
            hotkeyService = null;
        }

        private void Application_WorkbookActivate(Excel.Workbook wb)
        {
            if (IsDisabled)
            {
                RibbonHelper.UpdateCopyNgayCongButtonsStatus(null);
                return;
            }
            RibbonHelper.UpdateCopyNgayCongButtonsStatus(ExcelMetadataHelper.GetWorkbookExcelType(wb));
            VerifyActiveWorkbookSignature(false);
        }

        /// <summary>
        /// Disables every ribbon button, restores the highlighted row silently and stops the hotkey.
        /// </summary>
        public void DisableAll()
        {
            foreach (var tab in Globals.Ribbons.Ribbon1.Tabs)
                foreach (var group in tab.Groups)
                    foreach (var control in group.Items)
                        control.Enabled = false;
            try { highlightService?.DisableAndRestore(true); } catch { }
            hotkeyService?.Dispose();
            hotkeyService = null;
        }

        public void ToggleHighlight() => highlightService.ToggleHighlight();

        public void RunTongHop() => new SummaryService().RunTongHop(Application);

        public void CopyNgayCong_CongNhat() => new CongNhatService().CopyNgayCong(Application);

        public void CopyNgayCong_CongNhan() =>
            new CongNhanService().ExecuteNewModule(Application, ExcelMetadataHelper.GetActiveWorkbookExcelType(Application));

        public void MergeFlScSheets() => new MergeFlScService().Merge(Application);

        public void RemoveVietnameseDiacritics() => new TextProcessingService().RemoveVietnameseDiacritics(Application);

        public void SeparateHoTen() => new NameSeparationService().SeparateHoTen(Application);

        public void FormatZebraRows() => new ZebraRowsService().Apply(Application);

        public void FormatBangGioCong() => new BangGioCongFormatService().Format(Application);

        // ==================== DIGITAL SIGNATURE ====================
        public void SignActiveWorkbook()
        {
            Excel.Workbook wb = Application.ActiveWorkbook;
            if (wb == null)
            {
                UiHelper.ShowWarning("Không có tài liệu nào đang mở để ký.", "Ký tài liệu");
                return;
            }
            if (signatureService.IsWorkbookReadOnly(wb))
            {
                UiHelper.ShowWarning("Tài liệu đang ở chế độ chỉ đọc nên không thể ký.", "Ký tài liệu");
                return;
            }
            if (signatureService.HasSignature(wb) &&
                UiHelper.ShowYesNo("Tài liệu đã có chữ ký số.\nBạn có muốn ký lại không?", "Ký tài liệu") != DialogResult.Yes)
                return;

            // SignWorkbook shows its own error messages.
            if (!signatureService.SignWorkbook(wb)) return;

            Globals.Ribbons.Ribbon1.UpdateSignatureBadge(SignatureStatus.Valid);
            UiHelper.ShowInfo("Đã ký số tài liệu thành công.\nHãy lưu tài liệu để giữ chữ ký.", "Ký tài liệu");
        }

        public SignatureStatus VerifyActiveWorkbookSignature(bool showDetailedInfo)
        {
            SignatureStatus status = signatureService.VerifyWorkbook(Application.ActiveWorkbook);
            Globals.Ribbons.Ribbon1.UpdateSignatureBadge(status);
            if (!showDetailedInfo) return status;

            switch (status)
            {
                case SignatureStatus.Valid:
                    UiHelper.ShowInfo("Chữ ký số hợp lệ.\nNội dung chưa bị thay đổi kể từ khi ký.", "Xác thực chữ ký");
                    break;
                case SignatureStatus.Invalid:
                    UiHelper.ShowWarning("Chữ ký số không hợp lệ!\nNội dung có thể đã bị thay đổi sau khi ký.", "Xác thực chữ ký");
                    break;
                case SignatureStatus.None:
                    UiHelper.ShowInfo("Tài liệu chưa được ký số.", "Xác thực chữ ký");
                    break;
                default:
                    UiHelper.ShowError("Không thể xác thực chữ ký của tài liệu.", "Xác thực chữ ký");
                    break;
            }
            return status;
        }

        public void ShowSignatureInfo()
        {
            var info = signatureService.GetSignatureInfo(Application.ActiveWorkbook);
            if (info == null)
            {
                UiHelper.ShowInfo("Tài liệu chưa được ký số.", "Thông tin chữ ký");
                return;
            }

            SignatureStatus status = VerifyActiveWorkbookSignature(false);
            string statusText = status == SignatureStatus.Valid ? "Hợp lệ"
                : status == SignatureStatus.Invalid ? "Không hợp lệ"
                : status == SignatureStatus.None ? "Chưa ký" : "Lỗi";
            UiHelper.ShowInfo(
                $"Người ký: {info.SignedBy}\n" +
                $"Máy: {info.MachineName}\n" +
                $"Thời gian ký: {info.SignedAtUtc.ToLocalTime():dd/MM/yyyy HH:mm:ss}\n" +
                $"Chứng chỉ: {info.CertificateSubject}\n" +
                $"Thumbprint: {info.CertificateThumbprint}\n" +
                $"Phiên bản add-in: {info.AddinVersion}\n" +
                $"Trạng thái: {statusText}",
                "Thông tin chữ ký");
        }

        public void InstallCertificate() => CertificateInstaller.InstallCertificate();

        // ==================== WORKSHEET FUNCTIONS ====================
        protected override object RequestComAddInAutomationService() => new AddInUtilities();

        /// <summary>
        /// Replaces, or adds, the standard module holding the UDF wrappers. False when the VBA
        /// project cannot be reached (Trust access to the VBA project off).
        /// </summary>
        public bool ReinstallUdfBridge()
        {
            Excel.Workbook wb = Application.ActiveWorkbook;
            if (wb == null) return false;

            Microsoft.Vbe.Interop.VBProject project;
            try { project = wb.VBProject; } catch { return false; }
            if (project == null) return false;

            foreach (Microsoft.Vbe.Interop.VBComponent component in project.VBComponents)
            {
                if (component.Name == UdfModuleName) project.VBComponents.Remove(component);
            }
            var module = project.VBComponents.Add(Microsoft.Vbe.Interop.vbext_ComponentType.vbext_ct_StdModule);
            module.Name = UdfModuleName;
            module.CodeModule.AddFromString(UdfBridgeCode);
            return true;
        }

        /// <summary>
        /// Keeps the current value of every cell whose formula calls ReadVND, GetPayCycle or
        /// TimeDiff, in every worksheet of the active workbook.
        /// </summary>
        public void ConvertUdfFormulasToValues()
        {
            Excel.Workbook wb = Application.ActiveWorkbook;
            if (wb == null)
            {
                UiHelper.ShowWarning("Không có workbook nào đang mở.", "UDF → Giá trị");
                return;
            }

            int converted = 0;
            foreach (Excel.Worksheet ws in wb.Worksheets)
            {
                Excel.Range used = ws.UsedRange;
                foreach (Excel.Range cell in used.Cells)
                {
                    if (cell.HasFormula is true && UdfCall.IsMatch(cell.Formula as string ?? string.Empty))
                    {
                        cell.Value2 = cell.Value2;
                        converted++;
                    }
                }
            }

            if (converted > 0)
                UiHelper.ShowInfo($"Đã chuyển {converted} ô dùng UDF thành giá trị.", "UDF → Giá trị");
            else
                UiHelper.ShowInfo("Không tìm thấy ô nào dùng UDF (ReadVND, GetPayCycle, TimeDiff).", "UDF → Giá trị");
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        protected override Microsoft.Office.Tools.Ribbon.IRibbonExtension[] CreateRibbonObjects()
        {
            return new Microsoft.Office.Tools.Ribbon.IRibbonExtension[] { new Ribbon1() };
        }

        #endregion
    }
}
