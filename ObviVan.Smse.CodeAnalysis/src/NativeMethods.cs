using System;
using System.Runtime.InteropServices;

namespace ObviVan.Smse.CodeAnalysis
{
    /// <summary>
    /// The user32 window calls. Without user32 (Mono on Linux) each throws DllNotFoundException.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MoveWindowNative(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        public static IntPtr GetWindowByCaption(string caption)
        {
            return FindWindow(null, caption);
        }

        /// <summary>
        /// Brings the window to the front; the handle on success, zero otherwise.
        /// </summary>
        public static IntPtr ActivateWindow(IntPtr hwnd)
        {
            return SetForegroundWindow(hwnd) ? hwnd : IntPtr.Zero;
        }

        public static bool MoveWindow(IntPtr hwnd, int width, int height, int x, int y)
        {
            return MoveWindowNative(hwnd, x, y, width, height, true);
        }
    }
}
