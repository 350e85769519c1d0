using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.Helpers.Keyboard
{
    /// <summary>
    /// The head-tracking hot key: the virtual-key code the head-tracking config's HotKey gives,
    /// registered for the window, recenters head tracking when pressed.
    /// </summary>
    public class RegisterHotKeyHelper
    {
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Application hot-key ids must lie in 0x0000–0xBFFF. The same id is used to unregister and
        /// to recognise WM_HOTKEY.
        /// </summary>
        private const int HotKeyId = 0x4854;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public void RegisterHotKey(IntPtr hWnd)
        {
            uint key = (uint)DriverInstance.getInstance().configManager.jsonHeadTrackingConfig.HotKey;
            // With no modifiers the bare key fires. This fails if the key is already registered
            // elsewhere.
            if (!RegisterHotKey(hWnd, HotKeyId, 0, key))
            {
                LogHelper.Warning($"Hot key 0x{key:X2} was not registered. Error {Marshal.GetLastWin32Error()}");
                return;
            }
            // The hook is added only once registration has succeeded.
            HwndSource.FromHwnd(hWnd)?.AddHook(WndProc);
        }

        public void UnregisterHotKey(IntPtr hWnd)
        {
            HwndSource.FromHwnd(hWnd)?.RemoveHook(WndProc);
            UnregisterHotKey(hWnd, HotKeyId);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For WM_HOTKEY, wParam holds the id given at registration.
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
            {
                DriverInstance.getInstance().HeadTrackingReset();
                // Marking the message handled keeps later hooks and the window from seeing it.
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
