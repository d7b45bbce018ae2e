/*
 * Ribbon button handlers for the add-in. Almost every handler first calls BlockIfDisabled, which
 * reads Globals.ThisAddIn.IsDisabled, and then passes the work to a ThisAddIn method inside a
 * try/catch that either swallows the exception or shows a message through UiHelper. A few handlers
 * do their work here: reading the active cell as an amount of money and copying its words to the
 * clipboard, showing today's pay cycle and week number, and finding the add-in version through
 * ClickOnce and then assembly attributes. UpdateHighlightButtonStatus and UpdateSignatureBadge are
 * public so other code can refresh the ribbon's state after the load event.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using System.Reflection;
using cyrovo.Services;
using cyrovo.Forms;
using cyrovo.Helpers;

namespace cyrovo
{
    public partial class Ribbon1
    {
        // small harness to respect Disable state:
        private bool BlockIfDisabled()
        {
            // Any failure while reading the add-in or its flag falls through to false, so the
            // click goes ahead rather than being blocked.
            try
            {
                var app = Globals.ThisAddIn;
                if (app == null) return false; // can't check, allow
                if (app.IsDisabled)
                {
                    // Returns true with no message, so a blocked click does nothing visible.
                    return true;
                }
            }
            catch
            {
                // ignore
            }
            return false;
        }
        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
            // Optional: ultra-light check before any heavy inits
            try
            {
                // Runs before UpdateHighlightButtonStatus so a disabled add-in calls DisableAll
                // and skips the rest of ribbon setup.
                var app = Globals.ThisAddIn;
                if (app != null && app.IsDisabled)
                {
                    // A failure in DisableAll is ignored, and the early return still happens.
                    try { app.DisableAll(); } catch { }
                    return;
                }
            }
            catch { }

            // Continue with existing ribbon init
            UpdateHighlightButtonStatus();
        }

        private void btnToggleHighlight_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            // Handlers from here down to btnSeparateName call ThisAddIn with no try/catch of their
            // own, so exceptions from those calls are not caught in this class.
            Globals.ThisAddIn.ToggleHighlight();
        }

        private void btnTongHop_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.RunTongHop();
        }

        private void btnCopyNgayCongCongNhat_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.CopyNgayCong_CongNhat();
        }

        private void btnCopyNgayCongCongNhan_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.CopyNgayCong_CongNhan();
        }

        private void btnMergeFlSc_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.MergeFlScSheets();
        }

        private void btnRemoveDiacritics_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.RemoveVietnameseDiacritics();
        }

        private void btnSeparateName_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            Globals.ThisAddIn.SeparateHoTen();
        }

        // ĐỌC SỐ TIỀN VND → TEXT CHỮ
        private void btnReadVnd_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                var excelApp = Globals.ThisAddIn.Application;
                var activeCell = excelApp?.ActiveCell;
                if (activeCell == null) return;

                // Value2 is read before the display-text check, but it is only used after that
                // check passes.
                var value = activeCell.Value2;
                try
                {
                    // Text is the cell's displayed string. A value starting with "#" (for example
                    // "#N/A") stops the read here. Excel returns an error cell's Value2 as an
                    // integer code, and the int case below would otherwise treat that code as an
                    // amount.
                    var rawText = activeCell.Text as string;
                    if (!string.IsNullOrWhiteSpace(rawText) && rawText.TrimStart().StartsWith("#"))
                    {
                        UiHelper.ShowError("Ô hiện tại chứa lỗi Excel nên không thể đọc số tiền.", "Lỗi dữ liệu");
                        return;
                    }
                }
                catch
                {
                }

                // An empty cell gives a null Value2 and ends with a warning, not an error.
                if (value == null)
                {
                    UiHelper.ShowWarning("Ô hiện tại không có giá trị để đọc.", "Không có dữ liệu");
                    return;
                }

                decimal amount;

                bool parsed = true;
                // Excel normally returns numbers and dates as double, so the double case is the
                // usual path. The other numeric cases cover boxed values of those types, and
                // anything else, such as text, goes to the string parse below.
                switch (value)
                {
                    case double d:
                        // A double outside decimal's range (about ±7.9e28), or NaN, makes this
                        // cast throw; the outer catch then shows the generic error dialog.
                        amount = (decimal)d;
                        break;
                    case int i:
                        amount = i;
                        break;
                    case long l:
                        amount = l;
                        break;
                    case float f:
                        amount = (decimal)f;
                        break;
                    default:
                        {
                            // A text cell such as "  1,234,567 " reaches this point and becomes
                            // 1234567 after the comma strip and the Trim.
                            var text = value.ToString();
                            if (string.IsNullOrWhiteSpace(text))
                            {
                                UiHelper.ShowWarning("Ô hiện tại không có giá trị để đọc.", "Không có dữ liệu");
                                return;
                            }

                            // Commas are stripped as grouping separators before parsing, so
                            // "1,234,567" becomes 1234567, unless the comma is the current
                            // culture's decimal separator ("1,5" in Vietnamese). TryParse then
                            // applies the current culture's rules.
                            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ",")
                                text = text.Replace(",", string.Empty);
                            text = text.Trim();
                            // TryParse uses the current culture, so "abc" or "12x" leaves parsed
                            // false and ends with the invalid-amount error instead of an
                            // exception.
                            if (!decimal.TryParse(text, out amount))
                                parsed = false;
                            break;
                        }
                }

                if (!parsed)
                {
                    UiHelper.ShowError("Giá trị trong ô hiện tại không phải là số tiền hợp lệ.", "Lỗi dữ liệu");
                    return;
                }

                // No dialog is shown on success. The words go only to the clipboard, and an empty
                // or whitespace result copies nothing and says nothing.
                var words = ExcelMetadataHelper.ReadVND(amount);
                if (!string.IsNullOrWhiteSpace(words))
                {
                    // Clipboard failures are swallowed, so the user gets no sign that the copy did
                    // not happen.
                    try { Clipboard.SetText(words); } catch { }
                }
            }
            catch
            {
                UiHelper.ShowError("Đã xảy ra lỗi khi đọc số tiền.", "Lỗi");
            }
        }

        // CHU KỲ LƯƠNG HÔM NAY (PAY CYCLE BẮT ĐẦU THỨ 7)
        private void btnTodayPayCycle_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // Date drops the time of day, so the same calendar date gives the same cycle and
                // week whatever the hour.
                var today = DateTime.Now.Date;
                var payCycle = cyrovo.Helpers.ExcelMetadataHelper.GetPayCycle(today);
                // With CalendarWeekRule.FirstDay and Sunday as the first day, week 1 is the week
                // containing 1 January, however short. If 1 January is a Wednesday, then 1–3
                // January are week 1 and Sunday 4 January starts week 2. This number is worked out
                // separately from the pay cycle above.
                var weekOfYear = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                    today,
                    System.Globalization.CalendarWeekRule.FirstDay,
                    DayOfWeek.Sunday);

                UiHelper.ShowInfo(
                    $"Hôm nay ngày {today:dd/MM/yyyy}\n\nThuộc chu kỳ lương thứ {payCycle}\nTuần thứ {weekOfYear}",
                    "Chu kỳ lương");
            }
            catch
            {
                // Any exception from GetPayCycle or the calendar ends here with a warning, not an
                // error dialog.
                UiHelper.ShowWarning("Không thể xác định chu kỳ lương hôm nay.", "Lỗi");
            }
        }

        // events + helper
        private void btnAddonInfo_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                string version = GetAddonVersion();
                // A null owner is passed here; the form decides how to handle it.
                cyrovo.Forms.VersionInfoForm.ShowVersionInfo(null, version);
            }
            catch { /* suppressed */ }
        }
        private void btnChangelog_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                string version = GetAddonVersion();
                // The changelog text is loaded for the same version string that is shown, so both
                // come from one GetAddonVersion call.
                string changelog = cyrovo.Forms.ChangelogForm.LoadChangelogContent(version);
                cyrovo.Forms.ChangelogForm.Show(version, changelog);
            }
            catch { /* suppressed */ }
        }
        private void btnInstallUdf_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // A false return and a thrown exception are reported differently: false gives a
                // warning with the things to check, and an exception gives its message in an error
                // dialog.
                bool ok = Globals.ThisAddIn.ReinstallUdfBridge();
                if (ok)
                {
                    UiHelper.ShowInfo("Đã cài lại UDF Bridge thành công.\nBạn có thể dùng công thức =ReadVND(A1).\nNếu chưa thấy hoạt động hãy khởi động lại Excel.\n\nNhớ đảm bảo: Enable Macros + Trust access VBOM.", "UDF Bridge");
                }
                else
                {
                    UiHelper.ShowWarning("Cài lại thất bại.\nKiểm tra: Enable Macros, Trust access VBOM, không có Antivirus/Policy chặn VBA.\nCó thể dùng tạm: =Application.COMAddIns(\"cyrovo\").Object.ReadVND(A1)", "UDF Bridge");
                }
            }
            catch (Exception ex)
            {
                UiHelper.ShowError("Lỗi khi cài lại bridge: " + ex.Message, "UDF Bridge");
            }
        }

        private void btnUdfToValues_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // Only exceptions produce a message here; any other result feedback is left to
                // ConvertUdfFormulasToValues.
                Globals.ThisAddIn.ConvertUdfFormulasToValues();
            }
            catch (Exception ex)
            {
                UiHelper.ShowError("Lỗi: " + ex.Message, "UDF → Giá trị");
            }
        }
        
        // SHOW UDF USAGE INSTRUCTIONS
        private void ShowUdfUsageInstructions()
        {
            // The dialog text lists three ways to reach the add-in's functions from a workbook,
            // and only a Yes answer leads on to the wrapper code.
            var result = UiHelper.ShowYesNo(
                "🔧 HƯỚNG DẪN UDF FUNCTIONS (VSTO ADD-IN)\n\n" +
                "⚠\uFE0F Cyrovo là VSTO Add-in, cần approach đặc biệt!\n\n" +
                "GIẢI PHÁP HOẠT ĐỘNG:\n" +
                "1\uFE0F⃣ RIBBON BUTTONS (Khuyến nghị)\n" +
                "   → Chọn ô → Click \"Đọc VND\" → Copy kết quả\n" +
                "   → Hoạt động 100%, không cần cấu hình\n\n" +
                "2\uFE0F⃣ VBA WRAPPER\n" +
                "   → Alt+F11 → Insert Module → Paste wrapper code\n\n" +
                "3\uFE0F⃣ EXCEL FORMULAS\n" +
                "   → =Application.COMAddIns(\"cyrovo\").Object.ReadVND(123)\n\n" +
                "Click YES để xem VBA wrapper code\n" +
                "Click NO để đóng dialog",
                "Hướng dẫn UDF Functions (VSTO)");
            
            if (result == DialogResult.Yes)
            {
                // Show VBA wrapper code
                ShowVbaWrapperCode();
            }
        }
        
        // SHOW VBA WRAPPER CODE
        private void ShowVbaWrapperCode()
        {
            // In the VBA shown to the user, each function calls the add-in through
            // COMAddIns("cyrovo").Object. On any error, ReadVND returns an error text and
            // GetPayCycle returns 1, so a cell never shows a VBA error value.
            string vbaCode = "VBA WRAPPER CODE (Alt+F11 → Insert → Module):\n\n" +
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
                "LƯU Ý: Cần bật COM Automation trước khi dùng!";
            
            // The code is shown in an information dialog only and is not inserted into the
            // workbook.
            UiHelper.ShowInfo(vbaCode, "VBA Wrapper Code");
        }
        
        //======================= Ribbon Methods ===================
        // GET ADDON VERSION
        private string GetAddonVersion()
        {
            // Ưu tiên: ClickOnce Deployment Version (nếu add-in được phân phối qua ClickOnce)
            try
            {
                // The ClickOnce version is tried first because it exists only for a
                // network-deployed add-in. When it returns null or blank, the assembly attributes
                // are tried in this order: informational version, file version, then assembly
                // version.
                var clickOnce = TryGetClickOnceVersion();
                if (!string.IsNullOrWhiteSpace(clickOnce))
                    return clickOnce;
            }
            catch
            {
                // ignore
            }

            // Fallback: version của assembly đang chạy
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            try
            {
                // Each attribute lookup has its own try, so a failure at one step still lets the
                // next fallback run.
                var infoVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (!string.IsNullOrWhiteSpace(infoVersion?.InformationalVersion))
                    return infoVersion.InformationalVersion;
            }
            catch
            {
                // ignore
            }

            try
            {
                var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                if (!string.IsNullOrWhiteSpace(fileVersion?.Version))
                    return fileVersion.Version;
            }
            catch
            {
                // ignore
            }

            try
            {
                var asmVersion = assembly.GetName().Version;
                if (asmVersion != null)
                    return asmVersion.ToString();
            }
            catch
            {
                // ignore
            }

            // Reached only when every source is missing, blank or throws.
            return "Unknown";
        }

        /// <summary>
        /// If installed/running via ClickOnce, returns the deployment's current version.
        /// Uses reflection to avoid hard dependency on System.Deployment.
        /// </summary>
        private string TryGetClickOnceVersion()
        {
            try
            {
                // The fully qualified name is tried first, then the partial name. With
                // throwOnError false, a missing System.Deployment gives null here instead of an
                // exception.
                var deploymentType = Type.GetType("System.Deployment.Application.ApplicationDeployment, System.Deployment, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", throwOnError: false)
                               ?? Type.GetType("System.Deployment.Application.ApplicationDeployment, System.Deployment", throwOnError: false);

                if (deploymentType == null)
                    return null;

                var isNetworkDeployedProp = deploymentType.GetProperty("IsNetworkDeployed", BindingFlags.Public | BindingFlags.Static);
                if (isNetworkDeployedProp == null)
                    return null;

                bool isNetworkDeployed;
                try
                {
                    // IsNetworkDeployed is checked before CurrentDeployment is read, because
                    // CurrentDeployment throws when the add-in was not started through a ClickOnce
                    // deployment.
                    isNetworkDeployed = (bool)isNetworkDeployedProp.GetValue(null);
                }
                catch
                {
                    return null;
                }

                if (!isNetworkDeployed)
                    return null;

                var currentDeploymentProp = deploymentType.GetProperty("CurrentDeployment", BindingFlags.Public | BindingFlags.Static);
                if (currentDeploymentProp == null)
                    return null;

                var current = currentDeploymentProp.GetValue(null);
                if (current == null)
                    return null;

                var currentVersionProp = current.GetType().GetProperty("CurrentVersion", BindingFlags.Public | BindingFlags.Instance);
                // A missing CurrentVersion property, or a value that is not a Version, gives null
                // through the null-conditional chain rather than an exception.
                var v = currentVersionProp?.GetValue(current) as Version;
                return v?.ToString();
            }
            catch
            {
                return null;
            }
        }
        // PUBLIC → allow other class put at Part of Ribbon UI.
        public void UpdateHighlightButtonStatus()
        {
            try
            {
                // Exceptions are swallowed so that Ribbon1_Load and outside callers never fail
                // because of this refresh.
                cyrovo.Helpers.RibbonHelper.UpdateHighlightButtonStatus(false);
            }
            catch { }
        }

        private void btnZebraFormat_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // Any exception from zebra formatting is dropped with no message to the user.
                Globals.ThisAddIn.FormatZebraRows();
            }
            catch { }
        }

        private void btnFormatBangGioCong_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // Any exception here, whatever its cause, shows the same "in development" notice.
                Globals.ThisAddIn.FormatBangGioCong();
            }
            catch
            {
                UiHelper.ShowWarning("Chức năng đang được phát triển.", "Thông báo");
            }
        }

        // ==================== DIGITAL SIGNATURE EVENTS ====================
        private void btnSignDocument_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                Globals.ThisAddIn.SignActiveWorkbook();
            }
            catch { }
        }

        private void btnVerifySignature_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // showDetailedInfo: true asks for the detailed result, because the user started
                // this check from the button.
                Globals.ThisAddIn.VerifyActiveWorkbookSignature(showDetailedInfo: true);
            }
            catch { }
        }

        private void btnSignatureBadge_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                Globals.ThisAddIn.ShowSignatureInfo();
            }
            catch { }
        }

        /// <summary>
        /// Update signature badge button based on status
        /// </summary>
        public void UpdateSignatureBadge(Services.SignatureStatus status)
        {
            try
            {
                // Only the button's image, label and tooltip change here; the status itself is not
                // stored in this class.
                switch (status)
                {
                    case Services.SignatureStatus.Valid:
                        btnSignatureBadge.Image = Properties.Resources.valid;
                        btnSignatureBadge.Label = "Chữ ký hợp lệ";
                        btnSignatureBadge.SuperTip = "Tài liệu có chữ ký số hợp lệ.\nNội dung chưa bị thay đổi kể từ khi ký.";
                        break;

                    case Services.SignatureStatus.Invalid:
                        btnSignatureBadge.Image = Properties.Resources.invalid;
                        btnSignatureBadge.Label = "Chữ ký không hợp lệ";
                        btnSignatureBadge.SuperTip = "Chữ ký số không hợp lệ!\nNội dung có thể đã bị thay đổi sau khi ký.";
                        break;

                    case Services.SignatureStatus.None:
                    // SignatureStatus.None and any value not listed above share this branch and
                    // show the unsigned badge.
                    default:
                        btnSignatureBadge.Image = Properties.Resources.none;
                        btnSignatureBadge.Label = "Chưa ký số";
                        btnSignatureBadge.SuperTip = "Tài liệu chưa được ký số.\nClick 'Ký tài liệu' để thêm chữ ký.";
                        break;
                }
            }
            catch { }
        }

        private void btnInstallCert_Click(object sender, RibbonControlEventArgs e)
        {
            if (BlockIfDisabled()) return;
            try
            {
                // As with the other signature buttons, exceptions from certificate creation are
                // swallowed here, so any user feedback has to come from InstallCertificate itself.
                Globals.ThisAddIn.InstallCertificate();
            }
            catch { }
        }
    }
}
