/*
 * Turns an existing native window into a child of another window by overwriting its style bits,
 * clearing its extended style and then reparenting it.
 */
using System;

namespace Lorvalor.Platform.Sandwich.Utils
{
    public static class SandwichCreator
    {
        public static void MakeChild(IntPtr childHandle, IntPtr parentHandle, bool setVisible)
        {
            const int WS_CHILD = 0x40000000;
            const int WS_CLIPSIBLINGS = 0x04000000;

            // The style is replaced outright, not merged, so any style bits the child had before
            // are dropped.
            var newStyle = WS_CHILD | 0x0000000D | (setVisible ? /* visibility = */ 0x10000000: 0) | WS_CLIPSIBLINGS;
            NativeMethods.SetWindowLong(childHandle, NativeMethods.GWL_STYLE, newStyle);
            NativeMethods.SetWindowLong(childHandle, NativeMethods.GWL_EXSTYLE, 0);
            NativeMethods.SetParent(childHandle, parentHandle);
        }
    }
}
