/*
 * Shows a small colored notification at the bottom right of the primary screen that fades in,
 * stays for a set time, fades out and closes itself. One 30 ms fade timer drives both fades, its
 * direction chosen by the sign of fadeStep: OnShown makes it positive and starts the fade-in,
 * whose end starts the close timer; that timer's single tick makes it negative and restarts the
 * fade timer, whose end closes the form. Clicking the panel or either label closes at once, and
 * closing disposes both timers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace cyrovo.Forms
{
    /// <summary>
    /// Toast notification form - small, non-intrusive notification at bottom right
    /// </summary>
    internal class ToastForm : Form
    {
        public enum ToastType
        {
            Success,
            Warning,
            Error,
            Info
        }

        private readonly Timer fadeTimer;
        private readonly Timer closeTimer;
        private readonly int displayDurationMs;
        /// <summary>
        /// Signed opacity change per tick: positive fades in, negative fades out; OnShown replaces
        /// this start value before the first tick.
        /// </summary>
        private double fadeStep = 0.05;

        /// <summary>
        /// durationMs becomes a Timer interval, so it must be at least 1; it counts time at full
        /// opacity, after the fade-in.
        /// </summary>
        public ToastForm(string message, ToastType type, int durationMs = 4000)
        {
            this.displayDurationMs = durationMs;

            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Size = new Size(320, 80);
            this.Opacity = 0;

            // Colors based on type
            this.BackColor = GetBackgroundColor(type);

            // Calculate bottom right position
            var screenBounds = Screen.PrimaryScreen.WorkingArea;
            // With a working area whose right edge is 1920 and bottom 1040, the toast lands at
            // (1580, 940).
            this.Location = new Point(
                screenBounds.Right - this.Width - 20,
                screenBounds.Bottom - this.Height - 20
            );

            // Create components
            var container = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(10),
                BackColor = Color.Transparent
            };

            // Fixed 50-pixel icon column; the message column takes all remaining width.
            container.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50));
            container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // Icon label
            var iconLabel = new Label
            {
                Text = GetIconText(type),
                Font = new Font("Segoe UI", 24, FontStyle.Bold),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent
            };

            // Message label
            var messageLabel = new Label
            {
                Text = message,
                Font = new Font("Segoe UI", 11, FontStyle.Regular),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent,
                AutoEllipsis = true
            };

            container.Controls.Add(iconLabel, 0, 0);
            // The label has AutoEllipsis, so a long message is cut with an ellipsis while the
            // toast stays 320 by 80.
            container.Controls.Add(messageLabel, 1, 0);
            this.Controls.Add(container);
            // Labels do not dispose the fonts given to them.
            this.Disposed += (s, e) => { iconLabel.Font.Dispose(); messageLabel.Font.Dispose(); };

            // Add click to dismiss
            container.Click += (s, e) => Close();
            // A click skips the fade-out, even while a timer is running; OnFormClosed then
            // disposes both timers.
            iconLabel.Click += (s, e) => Close();
            messageLabel.Click += (s, e) => Close();

            // Fade timer
            fadeTimer = new Timer { Interval = 30 };
            fadeTimer.Tick += FadeTimer_Tick;

            // Close timer
            closeTimer = new Timer { Interval = displayDurationMs };
            closeTimer.Tick += CloseTimer_Tick;
        }

        /// <summary>
        /// Info and any unlisted value fall through to blue.
        /// </summary>
        private Color GetBackgroundColor(ToastType type)
        {
            switch (type)
            {
                case ToastType.Success:
                    return Color.FromArgb(76, 175, 80);   // Green
                case ToastType.Warning:
                    return Color.FromArgb(255, 152, 0);   // Orange
                case ToastType.Error:
                    return Color.FromArgb(244, 67, 54);   // Red
                default:
                    return Color.FromArgb(33, 150, 243);  // Blue
            }
        }

        private string GetIconText(ToastType type)
        {
            switch (type)
            {
                case ToastType.Success:
                    return "✓";
                case ToastType.Warning:
                    return "!";
                case ToastType.Error:
                    return "✗";
                default:
                    return "i";
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The fade starts only once the form is on screen, and the positive step selects the
            // fade-in branch.
            fadeStep = 0.1;
            fadeTimer.Start();
        }

        private void FadeTimer_Tick(object sender, EventArgs e)
        {
            if (fadeStep > 0)
            {
                // Fade in
                if (Opacity < 0.95)
                {
                    // From 0 in steps of 0.1, about ten ticks (roughly 300 ms) pass before the
                    // 0.95 threshold snaps opacity to 1.
                    Opacity += fadeStep;
                }
                else
                {
                    Opacity = 1;
                    fadeTimer.Stop();
                    // Full opacity hands over to the display period.
                    closeTimer.Start();
                }
            }
            else
            {
                // Fade out
                if (Opacity > 0.05)
                {
                    // fadeStep is negative here, so this lowers opacity by 0.1 per tick until 0.05
                    // or less is reached.
                    Opacity += fadeStep;
                }
                else
                {
                    fadeTimer.Stop();
                    Close();
                }
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the close timer fire only once.
            closeTimer.Stop();
            fadeStep = -0.1;
            fadeTimer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            fadeTimer?.Dispose();
            closeTimer?.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Showing the toast does not take focus from the active window.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // NOACTIVATE keeps clicks from activating the toast, and TOOLWINDOW keeps it off
                // the taskbar and the Alt+Tab list.
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                cp.ExStyle |= 0x00000080; // WS_EX_TOOLWINDOW
                return cp;
            }
        }
    }
}
