using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    /// <summary>
    /// Makes and reads windows as a test would on Windows; off Windows, through the stand-in in
    /// stubs/.
    /// </summary>
    internal static class User32
    {
        private const uint GW_HWNDNEXT = 2;
        private const uint GW_CHILD = 5;

        public const uint WS_POPUP = 0x80000000;
        public const uint WS_VISIBLE = 0x10000000;
        public const uint WS_EX_TOOLWINDOW = 0x00000080;

        public static IntPtr CreateWindow(IntPtr parent, int width = 100, int height = 100, uint style = 0, uint exStyle = 0)
        {
            var handle = CreateWindowEx(exStyle, "STATIC", "", style, 0, 0, width, height, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            Assert.NotEqual(IntPtr.Zero, handle);
            return handle;
        }

        /// <summary>
        /// The parent's children from the top of the stack to the bottom.
        /// </summary>
        public static IntPtr[] Children(IntPtr parent)
        {
            var children = new List<IntPtr>();
            for (var child = GetWindow(parent, GW_CHILD); child != IntPtr.Zero; child = GetWindow(child, GW_HWNDNEXT))
                children.Add(child);
            return children.ToArray();
        }

        /// <summary>
        /// Waits up to two seconds for the stacking to settle, since ZOrderManager also re-applies
        /// it from a timer.
        /// </summary>
        public static void AssertStacked(IntPtr parent, params IntPtr[] expected)
        {
            SpinWait.SpinUntil(() => Children(parent).SequenceEqual(expected), 2000);
            Assert.Equal(expected, Children(parent));
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr handle, uint command);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowLong(IntPtr handle, int index);
    }
}
