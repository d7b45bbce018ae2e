using System.Drawing;
using System.Windows.Forms;
using cyrovo.Forms;

namespace cyrovo.Helpers
{
    /// <summary>
    /// The add-in's messages, through SimpleMessageForm, and its small progress window.
    /// </summary>
    internal static class UiHelper
    {
        public static void ShowInfo(string message, string title) =>
            Show(message, title, SimpleMessageForm.DialogIcon.Information, SimpleMessageForm.DialogButtons.OK);

        public static void ShowWarning(string message, string title) =>
            Show(message, title, SimpleMessageForm.DialogIcon.Warning, SimpleMessageForm.DialogButtons.OK);

        public static void ShowError(string message, string title) =>
            Show(message, title, SimpleMessageForm.DialogIcon.Error, SimpleMessageForm.DialogButtons.OK);

        public static DialogResult ShowYesNo(string message, string title) =>
            Show(message, title, SimpleMessageForm.DialogIcon.Question, SimpleMessageForm.DialogButtons.YesNo);

        public static DialogResult ShowWarningYesNo(string message, string title) =>
            Show(message, title, SimpleMessageForm.DialogIcon.Warning, SimpleMessageForm.DialogButtons.YesNo);

        private static DialogResult Show(string message, string title, SimpleMessageForm.DialogIcon icon, SimpleMessageForm.DialogButtons buttons)
        {
            using (var form = new SimpleMessageForm(message, title, icon, buttons))
            {
                return form.ShowDialog();
            }
        }

        /// <summary>
        /// Shows a small modeless window with the message and returns it for CloseProgress.
        /// </summary>
        public static Form ShowProgress(string message)
        {
            var form = new Form
            {
                Text = "Đang xử lý...",
                Size = new Size(320, 100),
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false
            };
            form.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            form.Show();
            form.Refresh();
            return form;
        }

        public static void CloseProgress(Form form)
        {
            if (form == null) return;
            try
            {
                form.Close();
                form.Dispose();
            }
            catch { }
        }
    }
}
