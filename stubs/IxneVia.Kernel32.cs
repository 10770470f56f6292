// Stand-in for the maker's Windows API wrappers IxneVia.Kernel32: no Windows here, so no other program's window is
// ever found and no window message is delivered.
using System;
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
    public static class Kernel32Wrapper
    {
        public static IntPtr FindWindow(string className, string windowName)
        {
            return IntPtr.Zero;
        }

        public static bool ReleaseCapture()
        {
            return false;
        }

        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, uint lParam)
        {
            return false;
        }
    }

    public static class User32
    {
        public static bool SendWindowsStringMessage(IntPtr hWnd, IntPtr wParam, string message)
        {
            return false;
        }
    }

    public static class NativeMethods
    {
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }
    }
}
