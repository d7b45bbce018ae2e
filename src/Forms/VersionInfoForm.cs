using System;
using System.Drawing;
using System.Windows.Forms;

namespace cyrovo.Forms
{
    /// <summary>
    /// A small modal window with the add-in's name, version, build date and expiry date.
    /// </summary>
    internal class VersionInfoForm : Form
    {
        private readonly Label _infoLabel;

        public VersionInfoForm(string version)
        {
            Text = "Thông tin Add-in";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = SystemFonts.MessageBoxFont;
            Padding = new Padding(12);
            Size = new Size(380, 220);

            _infoLabel = new Label
            {
                Dock = DockStyle.Fill,
                Text = "CyroVo\n\n" +
                       $"Phiên bản: {version}\n" +
                       $"Ngày build: {BuildInfo.BuildDate:dd/MM/yyyy}\n" +
                       $"Ngày hết hạn: {ExpiryInfo.ExpiryDate:dd/MM/yyyy}"
            };

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            var buttonsPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 42 };
            buttonsPanel.Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = okButton;

            Controls.Add(_infoLabel);
            Controls.Add(buttonsPanel);
        }

        /// <summary>
        /// Shows the window modally; the owner may be null.
        /// </summary>
        public static void ShowVersionInfo(IWin32Window owner, string version)
        {
            using (var form = new VersionInfoForm(version))
            {
                form.ShowDialog(owner);
            }
        }
    }
}
