/*
 * Checks the Ctrl+Shift+H hotkey end to end by sending real key events with the xdotool command
 * while a full-screen form titled Excel holds the keyboard. Between steps, Pump keeps the WinForms
 * message loop running so the add-in's key handling gets to run.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace cyrovo.Tests
{
    public class HotkeyTests
    {
        /// <summary>
        /// Calls Application.DoEvents every 10 ms until the time is up, so queued window messages
        /// are handled while the test waits.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs xdotool with the given arguments and blocks until it exits, so the keys have been
        /// sent before the next step.
        /// </summary>
        private static void Keys(string args)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                xdotool.WaitForExit();
        }

        [Fact]
        public void CtrlShiftHTogglesTheHighlightOncePerPress()
        {
            using (var s = new Session())
            // Excel's window, under the pointer, has the keyboard (there is no window manager).
            using (var excelWindow = new Form { Text = "Excel", StartPosition = FormStartPosition.Manual, Bounds = Screen.PrimaryScreen.Bounds })
            {
                // Startup without the ribbon's Load, whose expiry check stops the hotkey.
                s.Start(false, s.Build("a", null, wb => wb.AddWorksheet("A")));
                excelWindow.Show();
                excelWindow.Activate();
                Pump(300);

                // The keys stay down for a full second, long enough for key repeat. The label must
                // still read BẬT after release, so repeats do not toggle again.
                Keys("keydown ctrl+shift+h");
                Pump(500);
                Assert.Equal("Highlight (BẬT)", s.Ribbon.btnToggleHighlight.Label);
                Pump(500);
                Keys("keyup h shift ctrl");
                Pump(300);
                Assert.Equal("Highlight (BẬT)", s.Ribbon.btnToggleHighlight.Label);

                // A second, separate press toggles the highlight back off.
                Keys("keydown ctrl+shift+h");
                Pump(500);
                Keys("keyup h shift ctrl");
                Pump(300);
                Assert.Equal("Highlight (TẮT)", s.Ribbon.btnToggleHighlight.Label);
            }
        }
    }
}
