/*
 * Declares user32 entry points for other code to call, and offers RefreshSettings, which
 * broadcasts a settings-change message to all top-level windows.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WinDebloat.Helpers
{
    public static class User32Helper
    {
        private const string TAG = "User32Helper";

        [DllImport("user32", EntryPoint = "FindWindow")]
        public extern static IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        public extern static int GetWindowText(System.IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, String lParam);

        /// <summary>
        /// The broadcast uses SendNotifyMessage because it returns without waiting for windows on
        /// other threads to handle the message, unlike SendMessage.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendNotifyMessage", CharSet = CharSet.Auto)]
        private extern static IntPtr SendNotifyMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        /// <summary>
        /// 0xffff is the broadcast window handle, and WM_WININICHANGE and WM_SETTINGCHANGE are the
        /// same message number, 0x1A.
        /// </summary>
        public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        public static uint WM_WININICHANGE = 0x1A;

        public static uint WM_SETTINGCHANGE = 0x001A;

        /// <summary>
        /// Tells every top-level window that settings changed, so running programs pick them up.
        /// </summary>
        public static void RefreshSettings()
        {
            Log.d(TAG, "RefreshSettings()");
            // A null lParam means no section name is sent with the change.
            SendNotifyMessage(HWND_BROADCAST, WM_SETTINGCHANGE, IntPtr.Zero, null);
        }
    }
}
