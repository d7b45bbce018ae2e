using System;
using System.Windows.Forms;

namespace cyrovo.Services
{
    /// <summary>
    /// Servicio global para manejo de teclas rápidas (Ctrl+Shift+H)
    /// </summary>
    public class HotkeyService : IDisposable
    {
        private Timer hotkeyTimer;
        private bool hotkeyExecuted = false;
        private bool disposed = false;

        // Evento que se dispara cuando se detecta Ctrl+Shift+H
        public event Action OnCtrlShiftHPressed;

        // API de Windows para detectar teclas globales
        [System.Runtime.InteropServices.DllImport("user32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern short GetAsyncKeyState(int vKey);

        public HotkeyService()
        {
            SetupHotkeyTimer();
        }

        private void SetupHotkeyTimer()
        {
            // A Windows Forms timer ticks on the creating thread's message loop.
            hotkeyTimer = new Timer();
            hotkeyTimer.Interval = 100; // Revisar cada 100ms para baja latencia
            hotkeyTimer.Tick += HotkeyTimer_Tick;
            hotkeyTimer.Start();
        }

        private void HotkeyTimer_Tick(object sender, EventArgs e)
        {
            // Exceptions thrown by subscribers are swallowed here too.
            try
            {
                // Verificar estado de teclas usando API de Windows
                bool ctrlPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                bool shiftPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                // The high bit (0x8000) of GetAsyncKeyState is set while H is held down at the
                // moment of the call.
                bool hPressed = (GetAsyncKeyState((int)Keys.H) & 0x8000) != 0;

                if (ctrlPressed && shiftPressed && hPressed)
                {
                    // This latch fires the event only once per press, even though the keys stay
                    // down across many 100 ms ticks.
                    if (!hotkeyExecuted)
                    {
                        hotkeyExecuted = true;
                        // Disparar evento para los suscriptores
                        OnCtrlShiftHPressed?.Invoke();
                    }
                }
                else if (!ctrlPressed || !shiftPressed || !hPressed)
                {
                    // Releasing any of the three keys re-arms the latch for the next press.
                    hotkeyExecuted = false;
                }
            }
            catch
            {
                // Ignorar errores de detección de teclas para evitar crashes
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calling Dispose again does nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    hotkeyTimer?.Stop();
                    hotkeyTimer?.Dispose();
                }
                disposed = true;
            }
        }
    }
}
