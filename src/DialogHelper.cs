/*
 * Shows a WPF window modally and keeps it off the taskbar. The dialog is owned by the foreground
 * window when that window is a WPF window of this process.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SetupLib
{
    internal static class DialogHelper
    {
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        static extern IntPtr GetForegroundWindow();
        private static Window GetWindowFromHwnd(IntPtr hwnd)
        {
            // FromHwnd returns null for a handle with no HwndSource here, so Owner becomes null
            // and the dialog is unowned.
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            return (Window)hwndSource?.RootVisual;
        }
        private static Window GetTopWindow()
        {
            IntPtr hWnd = GetForegroundWindow();
            return GetWindowFromHwnd(hWnd);
        }
        public static void ShowDialog(Window win)
        {
            win.Owner = GetTopWindow();
            win.ShowInTaskbar = false;
            win.ShowDialog();
        }
    }
}
