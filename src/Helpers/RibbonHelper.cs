/*
 * Changes labels, enabled state and tooltips of buttons on the Ribbon1 ribbon reached through
 * Globals.Ribbons. Each public method does nothing when that ribbon is null and wraps its work in
 * a catch that swallows every exception, so a failed update leaves the button unchanged and never
 * reaches the caller. UpdateButtonLabel and SetButtonEnabled find their target through
 * GetButtonByName, which maps a case-insensitive name or alias to one of seven button fields using
 * dynamic binding.
 */
using System;
using Microsoft.Office.Tools.Ribbon;

namespace cyrovo.Helpers
{
    /// <summary>
    /// Helper class for updating Ribbon UI elements dynamically
    /// </summary>
    public static class RibbonHelper
    {
        /// <summary>
        /// Update highlight button status label.
        /// </summary>
        public static void UpdateHighlightButtonStatus(bool isEnabled)
        {
            try
            {
                Ribbon1 ribbon = Globals.Ribbons.Ribbon1;
                if (ribbon != null && ribbon.btnToggleHighlight != null)
                {
                    // The label becomes "Highlight (" plus one of two fixed status words chosen by
                    // isEnabled, then ")".
                    string statusStr = isEnabled ? "BẬT" : "TẮT";
                    ribbon.btnToggleHighlight.Label = $"Highlight ({statusStr})";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Update button label dynamically
        /// </summary>
        /// <param name="buttonName">Name of the button (e.g., "Highlight", "TongHop")</param>
        /// <param name="label">New label text</param>
        public static void UpdateButtonLabel(string buttonName, string label)
        {
            try
            {
                Ribbon1 ribbon = Globals.Ribbons.Ribbon1;
                if (ribbon == null) return;

                // Through dynamic, a member missing on the ribbon fails only at run time, and that
                // binder exception lands in the catch below.
                dynamic button = GetButtonByName(ribbon, buttonName);
                if (button != null)
                {
                    button.Label = label;
                }
            }
            catch
            {
                // Silently fail - not critical
            }
        }

        /// <summary>
        /// Update button enabled state
        /// </summary>
        /// <param name="buttonName">Name of the button</param>
        /// <param name="enabled">True to enable, False to disable</param>
        public static void SetButtonEnabled(string buttonName, bool enabled)
        {
            try
            {
                Ribbon1 ribbon = Globals.Ribbons.Ribbon1;
                if (ribbon == null) return;

                dynamic button = GetButtonByName(ribbon, buttonName);
                // An unrecognised name yields null, so the call changes nothing.
                if (button != null)
                {
                    button.Enabled = enabled;
                }
            }
            catch
            {
                // Silently fail - not critical
            }
        }

        /// <summary>
        /// Lowercases the name and compares it with fixed aliases, so "Highlight", "HIGHLIGHT" and
        /// "btnToggleHighlight" all return the same button; an unknown name returns null. A null
        /// name throws on ToLower, and the caller's catch absorbs it.
        /// </summary>
        private static dynamic GetButtonByName(dynamic ribbon, string buttonName)
        {
            string btnNameLower = buttonName.ToLower();
            if (btnNameLower == "highlight" || btnNameLower == "btntogglehighlight")
            {
                return ribbon.btnToggleHighlight;
            }
            
            if (btnNameLower == "tonghop" || btnNameLower == "btntonghop")
            {
                return ribbon.btnTongHop;
            }
            
            if (btnNameLower == "copyngaycongcongnhat" || btnNameLower == "btncopyngaycongcongn hat" || btnNameLower == "btncopyngaycongcongnhat")
            {
                return ribbon.btnCopyNgayCongCongNhat;
            }
            
            if (btnNameLower == "copyngaycongcongnhan" || btnNameLower == "btncopyngaycongcongnhan")
            {
                return ribbon.btnCopyNgayCongCongNhan;
            }

            // This button also answers to a third alias besides its plain and field-style names.
            if (btnNameLower == "mergeflsc" || btnNameLower == "btnmergeflsc" || btnNameLower == "gopsheetflsc")
            {
                return ribbon.btnMergeFlSc;
            }

            if (btnNameLower == "removediacritics" || btnNameLower == "btnremovediacritics")
            {
                return ribbon.btnRemoveDiacritics;
            }

            if (btnNameLower == "separatename" || btnNameLower == "btnseparatename")
            {
                return ribbon.btnSeparateName;
            }

            return null;
        }

        /// <summary>
        /// Update Copy Ngay Cong buttons status and tooltip dynamically
        /// </summary>
        /// <param name="fileType">Current file type (bangccn, csltl, chotluongcn, lcntn)</param>
        public static void UpdateCopyNgayCongButtonsStatus(string fileType)
        {
            try
            {
                Ribbon1 ribbon = Globals.Ribbons.Ribbon1;
                if (ribbon == null) return;

                // Matching is exact and case-sensitive: "bangccn" or "chotluongcn" enables only
                // the first button, "csltl" or "lcntn" only the second, and any other value, null
                // included, disables both.
                bool isBangccn = fileType == "bangccn" || fileType == "chotluongcn";
                bool isChotSanLuong = fileType == "csltl" || fileType == "lcntn";

                // Copy Ngay Cong → Cong nhat
                if (ribbon.btnCopyNgayCongCongNhat != null)
                {
                    ribbon.btnCopyNgayCongCongNhat.Enabled = isBangccn;
                    // Both tooltips are fixed strings, set again on every call whatever the file
                    // type.
                    ribbon.btnCopyNgayCongCongNhat.SuperTip = "Sao chép dữ liệu ngày công từ file bảng chấm công ngày vào file bảng chấm công tổng hợp.";
                }

                // Copy Ngay Cong → Cong nhan
                if (ribbon.btnCopyNgayCongCongNhan != null)
                {
                    ribbon.btnCopyNgayCongCongNhan.Enabled = isChotSanLuong;
                    ribbon.btnCopyNgayCongCongNhan.SuperTip = "Sao chép dữ liệu lương ca từ file chốt sản lượng tính lương vào file lương công nhân theo ngày.";
                }
            }
            catch
            {
                // Silently fail
            }
        }
    }
}
