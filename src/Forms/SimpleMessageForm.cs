/*
 * Shows a message dialog with an optional system icon, a wrapped message and either an OK button
 * or a Yes/No pair, and reports the choice through the buttons' DialogResult values. The
 * constructor builds a fixed layout: a 42-pixel button strip at the bottom, a 60-pixel icon column
 * on the left and a text panel filling the rest. The message is painted by hand in the text
 * panel's Paint handler, and once the form is shown OnShown measures that same text to choose the
 * dialog height; the width stays 520 pixels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace cyrovo.Forms
{
    internal class SimpleMessageForm : Form
    {
        /// <summary>
        /// Drawn by TextPanel_Paint and measured by OnShown; the constructor turns null into an
        /// empty string so neither has to check.
        /// </summary>
        private readonly string _text;
        private readonly DialogButtons _buttons;
        private Button _okButton;
        private Button _yesButton;
        private Button _noButton;
        private Panel _textPanel;
        private PictureBox _iconBox;

        /// <summary>
        /// Creates a simple message dialog to replace MessageBox.Show
        /// </summary>
        public SimpleMessageForm(string text, string caption, DialogIcon icon, DialogButtons buttons)
        {
            _text = text ?? string.Empty;
            _buttons = buttons;
            this.Text = caption ?? string.Empty;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Font = SystemFonts.MessageBoxFont;
            this.Padding = new Padding(12);

            // Default width; height will be adjusted after measuring text in OnShown
            this.Width = 520;
            // The width is not changed again, so the wrapping width measured in OnShown is this
            // 520 less the icon column and paddings.
            this.Height = 220;

            // Text panel with scroll if needed
            _textPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(6, 8, 8, 8)
            };
            // No child control holds the text, so this handler is the only place _text is shown.
            _textPanel.Paint += TextPanel_Paint;

            // Icon box on the left (if any)
            _iconBox = new PictureBox
            {
                Dock = DockStyle.Left,
                Width = 60,
                Height = 60,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Margin = new Padding(6, 8, 6, 8)
            };
            // With DialogIcon.None the image is null, but the docked box still reserves its
            // 60-pixel column.
            _iconBox.Image = GetIcon(icon);
            // PictureBox does not dispose its image, so the bitmap made for it goes with the form.
            Disposed += (s, e) => _iconBox.Image?.Dispose();

            // Buttons panel
            var buttonsPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0),
                Height = 42
            };

            if (buttons == DialogButtons.OK)
            {
                _okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
                buttonsPanel.Controls.Add(_okButton);
                AcceptButton = _okButton;
                // OK doubles as the cancel button, so pressing Esc also returns DialogResult.OK.
                CancelButton = _okButton;
            }
            else
            {
                _noButton = new Button { Text = "No", DialogResult = DialogResult.No, AutoSize = true };
                _yesButton = new Button { Text = "Yes", DialogResult = DialogResult.Yes, AutoSize = true };
                // Right-to-left flow puts the first control added at the right edge, so No sits
                // rightmost with Yes to its left.
                buttonsPanel.Controls.Add(_noButton);
                buttonsPanel.Controls.Add(_yesButton);
                AcceptButton = _yesButton;
                CancelButton = _noButton;
            }

            // Layout container
            var container = new Panel { Dock = DockStyle.Fill };
            // Docking is laid out from the last-added control back to the first, so the icon box
            // claims its left strip before the text panel fills what remains; reversing these adds
            // changes which control gets the space.
            container.Controls.Add(_textPanel);
            container.Controls.Add(_iconBox);

            // Add controls
            Controls.Add(container);
            // By the same rule the button strip, added last, takes the bottom first and the
            // container fills the area above it.
            Controls.Add(buttonsPanel);
        }

        #region Private Methods

        /// <summary>
        /// Each call builds a new bitmap of the matching system icon; None, or any unlisted value,
        /// returns null.
        /// </summary>
        private Image GetIcon(DialogIcon icon)
        {
            switch (icon)
            {
                case DialogIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                case DialogIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case DialogIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case DialogIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                default:
                    return null;
            }
        }

        private void TextPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            Rectangle rect = _textPanel.ClientRectangle;
            // The panel's Padding does not shrink ClientRectangle, so this 2-pixel inset is the
            // only margin DrawString sees.
            rect.Inflate(-2, -2);

            // LineLimit draws only lines that fit whole, so text taller than the panel is cut at a
            // line boundary instead of showing half a line.
            using (StringFormat fmt = new StringFormat(StringFormatFlags.LineLimit))
            {
                fmt.Alignment = StringAlignment.Near;
                fmt.LineAlignment = StringAlignment.Near;
                fmt.Trimming = StringTrimming.Word;
                // allow wrapping (do not use NoWrap)
                fmt.FormatFlags &= ~StringFormatFlags.NoWrap;

                e.Graphics.DrawString(_text, Font, SystemBrushes.ControlText, rect, fmt);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Measure required size for the text and set a reasonable dialog height.
            using (Graphics g = _textPanel.CreateGraphics())
            {
                // A 200-pixel floor guards a very narrow panel; a 430-pixel client width gives
                // 418.
                int maxWidth = Math.Max(200, _textPanel.ClientSize.Width - 12);
                SizeF size = g.MeasureString(_text, Font, maxWidth);

                int extraPadding = 120; // space for buttons and paddings
                // A measured height of 45.3 gives 46 + 120 = 166, which lies inside the bounds
                // below and is used as is.
                int desiredHeight = (int)Math.Ceiling(size.Height) + extraPadding;
                int minHeight = 150;
                int maxHeight = Screen.FromControl(this).WorkingArea.Height - 120;

                // A single 16-pixel line gives 136, raised to the 150 minimum; setting Height
                // keeps the top edge, so the dialog grows or shrinks downward from where it was
                // centered.
                this.Height = Math.Max(minHeight, Math.Min(maxHeight, desiredHeight));
            }
        }

        #endregion

        #region Public Enums

        public enum DialogIcon
        {
            None,
            Information,
            Warning,
            Error,
            Question
        }

        public enum DialogButtons
        {
            OK,
            YesNo
        }

        #endregion
    }
}
