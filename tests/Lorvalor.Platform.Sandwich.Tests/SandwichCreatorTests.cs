/*
 * Checks that SandwichCreator.MakeChild puts a popup tool window under the given parent, sets
 * child styles, clears its extended style, and sets WS_VISIBLE only when its last argument is
 * true.
 */
using System;
using Lorvalor.Platform.Sandwich.Utils;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    public class SandwichCreatorTests
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_VISIBLE = 0x10000000;

        [Fact]
        public void MakeChildMakesTheWindowAChildWithChildStylesVisibleOnlyWhenAsked()
        {
            var parent = User32.CreateWindow(IntPtr.Zero);
            // Visibility starts opposite to what is asked, so the WS_VISIBLE bit asserted below
            // can come only from MakeChild's argument.
            var hidden = User32.CreateWindow(IntPtr.Zero, style: User32.WS_POPUP | User32.WS_VISIBLE, exStyle: User32.WS_EX_TOOLWINDOW);
            var shown = User32.CreateWindow(IntPtr.Zero, style: User32.WS_POPUP, exStyle: User32.WS_EX_TOOLWINDOW);

            SandwichCreator.MakeChild(hidden, parent, false);
            SandwichCreator.MakeChild(shown, parent, true);

            Assert.Equal(parent, NativeMethods.GetParent(hidden));
            Assert.Equal(parent, NativeMethods.GetParent(shown));
            // The two expected styles differ only in WS_VISIBLE, and WS_POPUP is gone from both.
            Assert.Equal(WS_CHILD | WS_CLIPSIBLINGS | 0x0000000D, User32.GetWindowLong(hidden, NativeMethods.GWL_STYLE));
            Assert.Equal(WS_CHILD | WS_CLIPSIBLINGS | WS_VISIBLE | 0x0000000D, User32.GetWindowLong(shown, NativeMethods.GWL_STYLE));
            // Zero means WS_EX_TOOLWINDOW was removed as well.
            Assert.Equal(0, User32.GetWindowLong(hidden, NativeMethods.GWL_EXSTYLE));
            Assert.Equal(0, User32.GetWindowLong(shown, NativeMethods.GWL_EXSTYLE));
        }
    }
}
