/*
 * Declares the user32 functions, constants and structs that the platform uses to reparent,
 * restyle, place, size, show, enable and repaint native windows by handle. POINT and RECT use
 * sequential layout so that their fields line up with what ClientToScreen, GetClientRect and
 * GetWindowRect write through their out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvalor.Platform
{
    /// <summary>
    /// The user32 window functions that the platform calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Index of the window style bits for SetWindowLong; the tests read the same index back
        /// through GetWindowLong.
        /// </summary>
        public const int GWL_STYLE = -16;

        /// <summary>
        /// Index of the extended style bits, read the same way as GWL_STYLE.
        /// </summary>
        public const int GWL_EXSTYLE = -20;

        public const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Passed as hWndInsertAfter to SetWindowPos, it puts the window at the top of its
        /// siblings' stacking order.
        /// </summary>
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;

        /// <summary>
        /// Values are combined with |; for example IgnoreMove | IgnoreZOrder makes SetWindowPos
        /// change only the size, leaving position and stacking as they are.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            None = 0,
            IgnoreResize = 0x0001,
            IgnoreMove = 0x0002,
            IgnoreZOrder = 0x0004,
            DoNotActivate = 0x0010
        }

        /// <summary>
        /// Commands for the typed ShowWindow overload; any other command goes through the overload
        /// that takes an int.
        /// </summary>
        public enum WindowShowStyle
        {
            Hide = 0,
            Show = 5
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Derived from the edges, so Left 10 and Right 310 give 300, and an empty rect gives
            /// 0.
            /// </summary>
            public int Width => Right - Left;

            public int Height => Bottom - Top;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, out POINT lpPoint);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool enabled);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
    }
}
