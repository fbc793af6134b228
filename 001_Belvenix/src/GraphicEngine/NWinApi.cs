/*
 * The Win32 calls the add-in makes on Word's windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Belvenix.GraphicEngine
{
    public static class NWinApi
    {
        /// <summary>
        /// Field order follows the Win32 RECT; Right and Bottom are edges, so width is Right minus
        /// Left.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left, Top, Right, Bottom; }

        /// <summary>
        /// Returns the count of characters copied, or 0 on failure; CharSet.Auto binds the Unicode
        /// variant.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 BOOL is four bytes, hence the marshalling.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
    }
}
